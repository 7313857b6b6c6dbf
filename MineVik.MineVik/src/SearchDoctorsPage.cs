/*
 * Search page for doctors. The parameterless constructor makes its own DoctorSearchViewModel and,
 * when a result is picked, opens the profile list at that entry through ProfileNavigator. It
 * passes ChangedDefault so the list's images refresh after a default image change. The title
 * changes with visibility and platform.
 */
using System;
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.Utility;

using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;

namespace MineVik.MineVik
{
	public class SearchDoctorsPage : SearchPage
	{
		private DoctorSearchViewModel _vm;

		public SearchDoctorsPage () : 
			base(new DoctorSearchViewModel ())
		{
			this.Title = Strings.title_search_doctors;
			_vm = (DoctorSearchViewModel)this.BindingContext;

			_vm.ItemSelected += (object sender, ContentEventArgs e) => {
				var entity = (RecentEntity)e.Content;
				// Looks up the picked entry by ID in the current results. If it isn't there,
				// navigation opens at the first entry.
				var selected_index = _vm.SearchEntityList.FindIndex (x => x.ID == entity.ID);
				if (selected_index == -1) {
					selected_index = 0;
				}
				ProfileNavigator.NavigateToEntity (this.Navigation, _vm.SearchEntityList, selected_index, enumEntityType.Doctor, ChangedDefault); 
			};
		}

		/// <summary>
		/// This overload only sets the title and view model; it does not handle ItemSelected.
		/// </summary>
		public SearchDoctorsPage (DoctorSearchViewModel vm) : 
		base (vm)
		{
			this.Title = Strings.title_search_doctors;
			_vm = (DoctorSearchViewModel)this.BindingContext;
		}

		void ChangedDefault (object sender, EventArgs args) {
			((DoctorSearchViewModel)this.BindingContext).RefreshImagesCommand.Execute (null);
		}


		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (Device.OS == TargetPlatform.Android) {
				this.Title = Strings.title_search_doctors;
			} else if (Device.OS == TargetPlatform.iOS) {
				this.Title = Strings.title_search;
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// On Android the title goes back to the generic text while another page is shown; iOS
			// keeps the text set in OnAppearing.
			if (Device.OS == TargetPlatform.Android) {
				this.Title = Strings.title_search;
			}
		}


	}
}
