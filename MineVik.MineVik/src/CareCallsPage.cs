/*
 * Builds the care-call screen from a filter card, a list of care calls and a "no results" label,
 * all bound to one CareCallsViewModel that the page creates as its BindingContext. Toast messages
 * raised by the filter are shown centred on the page. Tapping a call opens a
 * CareCallsSelectionPage; when that page raises ReturnToCareCallList, this page pops it and, if
 * the event carries true, runs the view model's refresh command. The back button puts a HomePage
 * at the bottom of the stack and pops down to it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;
using MineVik.DataModel.CareCalls;

namespace MineVik.MineVik
{
	public class CareCallsPage : BaseContentPage
	{
		public CareCallsPage()
		{
			Title = MineVik.Resources.Strings.title_carecalls;
			// Set before SetupLayout, because the filter card takes this same BindingContext and
			// the handlers cast it to CareCallsViewModel.
			BindingContext = new ViewModels.CareCallsViewModel();

			SetupToast();
			SetupLayout();
		}

		void SetupLayout()
		{
			CareCallsFilterCard filter = new CareCallsFilterCard(PopupLayout);
			filter.ToastMessage += (object sender, MobileShared.ContentEventArgs e) =>
			{
				string content = (string)e.Content;
				TextToast toast = new TextToast(content);
				// Centres the toast: on a 400-wide page with a 200-wide toast, x is (400 - 200) /
				// 2 = 100.
				ToastLayout.ShowToast(toast,
					xConstraint: Constraint.RelativeToParent(p => (Width - toast.Width) / 2),
					yConstraint: Constraint.RelativeToParent(p => (Height - toast.Height) / 2));
			};
			filter.BindingContext = BindingContext;

			ListView care_list = new ListView
			{
				Footer = "",
				VerticalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true
			};
			care_list.SetBinding(IsVisibleProperty, nameof(ViewModels.CareCallsViewModel.HasResults));
			care_list.SetBinding(ListView.ItemsSourceProperty, nameof(ViewModels.CareCallsViewModel.FilteredItemsSource));
			care_list.SetBinding(ListView.ItemTemplateProperty, nameof(ViewModels.CareCallsViewModel.FilteredItemTemplate));
			// Clearing SelectedItem fires this handler again with null, which the null check
			// skips; it also lets the same row be tapped twice in a row.
			care_list.ItemSelected += async (sender, e) =>
			{
				if (e.SelectedItem != null)
				{
					care_list.SelectedItem = null;
					CareCallsSelectionPage selection_page = await BuildPage<CareCallsSelectionPage>((CareCallInfo)e.SelectedItem);
					selection_page.ReturnToCareCallList += async (s, args) =>
					{
						await Navigation.PopAsync();
						// The return event's Content is cast to bool, and only true triggers a
						// reload of the list.
						if ((bool)args.Content)
						{
							((ViewModels.CareCallsViewModel)BindingContext).RefreshCareCallListCommand.Execute(args);
						}
					};
					await Navigation.PushAsyncSingle(selection_page, true);
				}
			};

			Label no_results_label = new Label
			{
				Text = MineVik.Resources.Strings.no_results,
				FontSize = 24,
				Opacity = 0.5,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Binding no_results_binding = new Binding(nameof(ViewModels.CareCallsViewModel.HasResults), BindingMode.OneWay, new NegateBooleanConverter());
			// Bound to the same HasResults flag as the list but negated, so only one of the list
			// and the label is visible at a time.
			no_results_label.SetBinding(IsVisibleProperty, no_results_binding);

			ActivityIndicator.Content = new StackLayout
			{
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.main_bg),
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{
					filter,
					care_list,
					no_results_label
				}
			};
			ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

			Content = ActivityIndicator;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			((ViewModels.CareCallsViewModel)BindingContext).OnDisappearing();
		}
		protected override bool OnBackButtonPressed()
		{
			// Inserting HomePage before the first page makes it the new root, so PopToRootAsync
			// ends on it; returning true stops the default back handling.
			Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
			//pop
			Navigation.PopToRootAsync();
			return true;
		}
	}
}
