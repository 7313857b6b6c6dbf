/*
 * Shows one entity's billing parties and relationships as a grouped list and opens the profile of
 * a tapped row. The constructor builds the view model from the entity id and binds it, so the list
 * rows and group headers come from its ItemsSource. A tap looks up the row's entity in whichever
 * view-model entity list matches its group and navigates from that position. ChangedDefault is
 * given to the navigator as a callback that reloads the view model, and page appear/disappear are
 * forwarded to the view model.
 */
using System;
using Xamarin.Forms;
using MineVik.DataModel;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
	public class BillingPartiesAndRelsPage : BaseContentPage
	{
		private BillingPartiesAndRelsViewModel _vm;

		public BillingPartiesAndRelsPage (string entity_id)
		{
			Title = MineVik.Resources.Strings.title_billpartandrels;
			_vm = new BillingPartiesAndRelsViewModel (entity_id);
			BindingContext = _vm;
			SetupLayout();
		}

		private void SetupLayout () {
			ListView list = new ListView {
				RowHeight = 60,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("Key"),
				GroupHeaderTemplate = new DataTemplate(typeof(PatientListHeaderTemplate)),
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(typeof(PatientReferralDetailCell)),
				SeparatorVisibility = SeparatorVisibility.None
			};

			list.SetBinding<BillingPartiesAndRelsViewModel> (ListView.ItemsSourceProperty, v => v.ItemsSource);
			// The row's GroupType chooses which entity list is searched, and that whole list goes
			// to the navigator along with the position found in it. A group type matching neither
			// branch does nothing except clear the selection.
			list.ItemSelected += delegate(object sender, SelectedItemChangedEventArgs e) {
				var selected = (BillingPartyReferralItem)e.SelectedItem;

				if (selected != null)
				{
					int index = 0; 

					if (selected.GroupType == (int)BillingPartiesAndRelsViewModel.ReferralItemGroupType.BILLING_PARTY)
					{
						index = _vm.BillingPartyEntityList.FindIndex (x => x.ID == selected.EntityID);

						ProfileNavigator.NavigateToEntity(
							this.Navigation, 
							_vm.BillingPartyEntityList,
							index,
							(DataModel.Core.enumEntityType)selected.EntityType, 
							ChangedDefault);
					} 
					else if (selected.GroupType == (int)BillingPartiesAndRelsViewModel.ReferralItemGroupType.RELATIONSHIP)
					{
						index = _vm.RelationshipEntityList.FindIndex (x => x.ID == selected.EntityID);
						ProfileNavigator.NavigateToEntity(
							this.Navigation, 
							_vm.RelationshipEntityList, 
							index, 
							(DataModel.Core.enumEntityType)selected.EntityType, 
							ChangedDefault);
					}
						
					// Clearing the selection lets the same row be tapped again. Setting it to null
					// raises ItemSelected once more with a null item, which the check above
					// ignores.
					list.SelectedItem = null;
				}
			};

			ActivityIndicator.Content = list;

			Content = ActivityIndicator;
		}

		/// <summary>
		/// Runs the view model's OnAppearing again so the list reloads when the navigator calls
		/// back.
		/// </summary>
		void ChangedDefault(object sender, EventArgs args) {
			_vm.OnAppearing ();
		}

		protected override void OnAppearing() {
			base.OnAppearing ();
			_vm.OnAppearing ();
		}

		protected override void OnDisappearing() {
			base.OnDisappearing ();
			_vm.OnDisappearing ();
		}
	}
}
