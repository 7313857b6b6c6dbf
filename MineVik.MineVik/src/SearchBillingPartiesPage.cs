/*
 * Search page for billing parties. Selecting a result opens that entity's profile through
 * ProfileNavigator, which is given the whole result list so the profile can move between entries.
 * Only the parameterless constructor subscribes to ItemSelected. The title is switched per
 * platform when the page appears and disappears.
 */
using System;
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
	public class SearchBillingPartiesPage: SearchPage
	{
		private BillingPartySearchViewModel _vm;

		public SearchBillingPartiesPage() : base (new BillingPartySearchViewModel())
		{
			Title = MineVik.Resources.Strings.title_search_billingparties;
			_vm = (BillingPartySearchViewModel)BindingContext;
			_vm.ItemSelected += (sender, e) => {
				RecentEntity entity = (RecentEntity)e.Content;
				var index = _vm.SearchEntityList.FindIndex(x => x.ID == entity.ID);
				// If the selected entity is not in SearchEntityList, FindIndex returns -1, and the
				// profile then opens at the first entry.
				if(index == -1){
					index = 0;
				}
				// ChangedDefault is passed as the callback; it refreshes the search result images.
				ProfileNavigator.NavigateToEntity(this.Navigation, _vm.SearchEntityList, index, enumEntityType.BillingParty, ChangedDefault);
			};
		}
			
		public SearchBillingPartiesPage(BillingPartySearchViewModel vm) : base (vm){
			Title = MineVik.Resources.Strings.title_search_billingparties;
			_vm = (BillingPartySearchViewModel)BindingContext;
		}
		
		private void ChangedDefault(object sender, EventArgs args){
			((BillingPartySearchViewModel)BindingContext).RefreshImagesCommand.Execute(null);
		}
		
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (Device.OS == TargetPlatform.Android) {
				Title = MineVik.Resources.Strings.title_search_billingparties;
			} else if (Device.OS == TargetPlatform.iOS) {
				Title = MineVik.Resources.Strings.title_search;
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// On Android the generic search title replaces the specific one while the page is
			// hidden, and OnAppearing puts it back.
			if (Device.OS == TargetPlatform.Android) {
				Title = MineVik.Resources.Strings.title_search;
			}
		}

	}
}
