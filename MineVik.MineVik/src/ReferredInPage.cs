/*
 * Lists the entities referred in for one entity and opens a profile when one is tapped. The list
 * and the empty-state label bind to two separate view model flags, HasReferrals and NoReferrals,
 * so the view model has to keep them opposite. A tapped RecentEntity is matched by EntityID in
 * RefEntityList, and the match's index tells the profile navigator where to start.
 */
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class ReferredInPage : BaseContentPage
	{
		ReferredInViewModel _vm;

		public ReferredInPage(string entity_id)
		{
			Title = Strings.title_referredin;
			_vm = new ReferredInViewModel(entity_id);
			BindingContext = _vm;

			SetupLayout();
		}

		void SetupLayout()
		{
			var peopleList = new ListView
			{
				HasUnevenRows = true,
				Footer = "",
				ItemTemplate = new DataTemplate(typeof(EntityCell))
			};
			peopleList.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
			peopleList.SetBinding(ListView.IsVisibleProperty, "HasReferrals");
			peopleList.ItemSelected += (sender, e) =>
			{
				var selected = (DataModel.Settings.RecentEntity)e.SelectedItem;
				if (selected != null)
				{
					// Figure out which listIndex in the bigger list is the same as selected
					var listIndex = _vm.RefEntityList.FindIndex(x => x.ID == selected.EntityID);

					// Use that to view the person profile
					ProfileNavigator.NavigateToEntity(Navigation, _vm.RefEntityList, listIndex, selected.EntityType);
					// Clearing the selection lets the same row be tapped again, and the null check
					// above skips the call that clearing causes.
					peopleList.SelectedItem = null;
				}
			};

			var noReferrals = new Label
			{
				Text = Strings.no_referrals_note,
				FontSize = 24,
				Opacity = 0.5,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			noReferrals.SetBinding(Label.IsVisibleProperty, "NoReferrals");

			ActivityIndicator.Content = new StackLayout
			{
                BackgroundColor = Color.FromHex(Colors.main_bg),
                VerticalOptions = LayoutOptions.Fill,
                Children = {
					peopleList, noReferrals
				}
			};
			Content = ActivityIndicator;
		}

		/// <summary>
		/// BindingContext is the same view model that the constructor stored in _vm, so the cast
		/// always succeeds unless BindingContext is replaced later.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			((ReferredInViewModel)BindingContext).OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			((ReferredInViewModel)BindingContext).OnDisappearing();
		}
	}
}
