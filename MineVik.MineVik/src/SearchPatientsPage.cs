/*
 * Search page for patients that opens the chosen result's profile with ProfileNavigator. This
 * parallels the doctor search page, but it passes no image-change callback.
 */
using Xamarin.Forms;

using MineVik.DataModel;

using MineVik.MobileShared;
using MineVik.Utility;

using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
	public class SearchPatientsPage : SearchPage
	{
		private PatientSearchViewModel _vm;

		public SearchPatientsPage () : 
			this (new PatientSearchViewModel ())
		{
			_vm.ItemSelected += (object sender, ContentEventArgs e) => {
				var entity = (RecentEntity)e.Content;
				// An ID missing from the result list makes navigation start at index 0.
				var selected_index = _vm.SearchEntityList.FindIndex (x => x.ID == entity.ID);
				if (selected_index == -1) {
					selected_index = 0;
				}
				// The null callback means nothing here listens for default image changes.
				ProfileNavigator.NavigateToEntity (this.Navigation, _vm.SearchEntityList, selected_index, enumEntityType.Patient, null); 
			};
		}

		public SearchPatientsPage (PatientSearchViewModel vm) : 
		base (vm)
		{
			this.Title = Strings.title_search_patients;
			_vm = (PatientSearchViewModel)this.BindingContext;
		}


		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (Device.OS == TargetPlatform.Android) {
				this.Title = Strings.title_search_patients;
			} else if (Device.OS == TargetPlatform.iOS) {
				this.Title = Strings.title_search;
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			if (Device.OS == TargetPlatform.Android) {
				this.Title = Strings.title_search;
			}
		}


	}
}
