/*
 * Shows one patient's comments: a name header, two drop-down filters, the comment list or an
 * empty-state label, and a round add button. A view model built from the patient id is the binding
 * context, and every SetBinding path below resolves against it. Each filter button opens a popup
 * of radio rows, and the Id of the picked row goes to the view model's matching filter method. The
 * add button opens an edit page as a modal over this one. The finished layout is placed inside the
 * inherited ActivityIndicator, which becomes the page content.
 */
using System;

using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;
using NControl.Controls;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	public class PatientCommentsPage : BaseContentPage
	{
		/// <summary>
		/// Kept as a field so the click handlers call the same instance that serves as the binding
		/// context.
		/// </summary>
		PatientCommentsViewModel vm;
		public PatientCommentsPage(String patient_id, string patient_name)
		{
			Title = global::MineVik.MineVik.Resources.Strings.title_comments;

			vm = new PatientCommentsViewModel(patient_id);
			BindingContext = vm;

			SetupLayout(patient_name);
		}

		void SetupLayout(string name)
		{
			var patient_name = new Label
			{
				Text = name,
				FontSize = 18,
				Margin= 10,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start
			};

			var bpIns_button = new DropDownButton
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				TextColor = Color.White,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(10, 0, 10, 0)
			};
			// The button caption follows the view model's current choice, so it changes whenever
			// the filter changes.
			bpIns_button.SetBinding(DropDownButton.TextProperty, "BpInsSelection");
			bpIns_button.Clicked += (sender, e) =>
			{
				// A new popup is built on each click, so its ItemSelected handler is attached to a
				// fresh instance every time.
				var popup = new BaseListPopup
				{
					ItemTemplate = new DataTemplate(typeof(RadioCell))
				};
				popup.SetBinding(BaseListPopup.ItemsSourceProperty, "BpInsSource");
				popup.ItemSelected += (sender2, e2) =>
				{
					var item = e2.Content as SelectableIdItem;
					// Filtering is left to the view model; the popup is closed only after the
					// filter call returns.
					vm.FilterByBpInsPolicy(item.Id);
					PopupLayout.DismissLayout();
				};

				PopupLayout.ShowPopup(popup);
			};

			var patSpec_button = new DropDownButton
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				TextColor = Color.White,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(10, 10, 10, 0)
			};
			patSpec_button.SetBinding(DropDownButton.TextProperty, "PatSpecialtySelection");
			// This second filter shows only while the view model's MultiSpecVisible is true.
			patSpec_button.SetBinding(DropDownButton.IsVisibleProperty, "MultiSpecVisible");
			patSpec_button.Clicked += (sender, e) =>
			{
				var popup = new BaseListPopup
				{
					ItemTemplate = new DataTemplate(typeof(RadioCell))
				};
				popup.SetBinding(BaseListPopup.ItemsSourceProperty, "PatSpSource");
				popup.ItemSelected += (sender2, e2) =>
				{
					var item = e2.Content as SelectableIdItem;
					vm.FilterByPatSpecialty(item.Id);
					PopupLayout.DismissLayout();
				};

				PopupLayout.ShowPopup(popup);
			};

			var addFab = new ViewButton
			{
				WidthRequest = 60,
				HeightRequest = 60,
				Margin = new Thickness(0, 0, 30, 30),
				StrokeWidth = 0,
				ShapeType = ShapeType.Oval,
				Color = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				View = new SvgImage
				{ 
					SvgAssemblyType = typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader),
					SvgResource = typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".add.svg",
					ColorMapping = "#000000=#FFFFFF",
					HeightRequest = 35,
					WidthRequest = 35,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				}
			};
			addFab.Clicked += async (sender, e) =>
			{
				// Null is passed to the view model's selection method before the edit page is
				// built from the same view model, so no earlier selection is carried into it.
				vm.SelectedPatientCommentItem(null);
				EditPatientCommentPage page = await BuildPage<EditPatientCommentPage>(vm) as EditPatientCommentPage;
				await Navigation.PushModalAsync(page);
			};

			var comment_list = new ListView
			{
				ItemTemplate = new DataTemplate(typeof(PatientCommentCell)),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 10, 0, 0),
				Footer = "",
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true
			};
			comment_list.SetBinding(ListView.IsVisibleProperty, "HasComments");
			comment_list.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
			// Selection is used only to clear the row highlight. Setting SelectedItem to null
			// raises ItemSelected again with a null item, and the early return stops that second
			// call.
			comment_list.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
			{
				if (args.SelectedItem == null)
					return;
				comment_list.SelectedItem = null;
			};

			var no_comments = new Label
			{
				Text = global::MineVik.MineVik.Resources.Strings.lbl_no_comments,
				FontSize = 24,
				Opacity = .5,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The negating converter makes this label's visibility the opposite of the list's, so
			// only one of the two shows at a time.
			no_comments.SetBinding(Label.IsVisibleProperty, new Binding("HasComments", converter: new NegateBooleanConverter()));

			var container = new StackLayout
			{
				Spacing = 0,
				Children =
				{
					patient_name,
					bpIns_button,
					patSpec_button,
					comment_list,
					no_comments
				}
			};

			// Both children get the proportional rectangle (0,0,1,1) with all flags set, so each
			// fills the whole layout. The add button is added second, so it is drawn above the
			// list.
			var grid = new AbsoluteLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					{ container, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
					{ addFab, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
				}
			};

			// The grid goes inside the inherited ActivityIndicator, which then becomes the page
			// content, rather than being set as the content directly.
			ActivityIndicator.Content = grid;
			ActivityIndicator.IsClippedToBounds = true;
			Content = ActivityIndicator;
		}
	}
}
