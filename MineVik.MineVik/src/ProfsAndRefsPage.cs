/*
 * Shows the professionals and referrals tied to one entity as a grouped list and opens a profile
 * when a row is tapped. Rows come from the view model's ItemsSource and are grouped by their Key.
 * A tapped row's GroupType picks one of the view model's four entity lists, and its EntityID is
 * looked up there to get the starting index for the profile. Page appearance and disappearance are
 * passed on to the view model, which also reloads when a shown profile reports a changed default.
 */
using System;
using MineVik.DataModel;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Models;
using MineVik.DataModel.Core;

namespace MineVik.MineVik
{
	public class ProfsAndRefsPage : BaseContentPage
	{
		ProfessionalsAndReferralsViewModel _vm;

		public ProfsAndRefsPage(string entity_id)
		{
			Title = Strings.title_profsandrefs;
			_vm = new ProfessionalsAndReferralsViewModel(entity_id);
			BindingContext = _vm;

			SetupLayout();
		}

		void SetupLayout()
		{
			var list = new ListView
			{
				RowHeight = 60,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("Key"),
				GroupHeaderTemplate = new DataTemplate(typeof(PatientListHeaderTemplate)),
				ItemTemplate = new DataTemplate(typeof(PatientReferralDetailCell)),
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None
			};
			list.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
			list.ItemSelected += (sender, e) =>
			{
                // Clearing SelectedItem below raises this handler again with null, so the null
                // check makes that second call do nothing.
                var selected = (PatientReferralItem)e.SelectedItem;
				if (selected != null)
				{
                    int listIndex = 0;
                    // Each group has its own entity list, so the index must come from the list
                    // that matches the group. If no entity matches, FindIndex gives -1, and that
                    // value is passed on as it is.
                    if (selected.GroupType == (int)PatientReferralItem.enumGroupType.Professionals)
                    {
                        listIndex = _vm.ProfEntityList.FindIndex(x => x.ID == selected.EntityID);
                        ProfileNavigator.NavigateToEntity(Navigation, _vm.ProfEntityList, listIndex, selected.EntityType, ChangedDefault);
                    } else if (selected.GroupType == (int)PatientReferralItem.enumGroupType.YouReferBy)
                    {
                        listIndex = _vm.RefByEntityList.FindIndex(x => x.ID == selected.EntityID);
                        ProfileNavigator.NavigateToEntity(Navigation, _vm.RefByEntityList, listIndex, selected.EntityType, ChangedDefault);
                    }
                    else if (selected.GroupType == (int)PatientReferralItem.enumGroupType.Weref)
                    {
                        listIndex = _vm.WeRefEntityList.FindIndex(x => x.ID == selected.EntityID);
                        ProfileNavigator.NavigateToEntity(Navigation, _vm.WeRefEntityList, listIndex, selected.EntityType, ChangedDefault);
                    } else if (selected.GroupType == (int)PatientReferralItem.enumGroupType.RefUs)
                    {
                        listIndex = _vm.RefUsEntityList.FindIndex(x => x.ID == selected.EntityID);
                        ProfileNavigator.NavigateToEntity(Navigation, _vm.RefUsEntityList, listIndex, selected.EntityType, ChangedDefault);
                    }

					// Runs whether or not a group matched, so the row never stays highlighted and
					// the same row can be tapped again.
					list.SelectedItem = null;
				}
			};
            ActivityIndicator.Content = list;

			Content = ActivityIndicator;
		}
        /// <summary>
        /// Passed to each profile navigation and reloads the list by running the view model's
        /// appearing logic again.
        /// </summary>
        private void ChangedDefault(object sender, EventArgs args)
        {
            _vm.OnAppearing();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_vm.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_vm.OnDisappearing();
		}
	}
}
