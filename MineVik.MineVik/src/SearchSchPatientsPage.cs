/*
 * A search page over its own new PatientSearchViewModel that re-raises the model's ItemSelected as
 * PatientSelected, carrying the chosen item as a RecentEntity in ContentEventArgs.
 */
using System;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
	public class SearchSchPatientsPage: SearchPage
	{
		private PatientSearchViewModel vm;

		public event EventHandler<ContentEventArgs> PatientSelected;
		void OnPatientSelected(RecentEntity entity)
		{
			PatientSelected?.Invoke(this, new ContentEventArgs{Content = entity});
		}

		public SearchSchPatientsPage(): base(
			new PatientSearchViewModel()
		)
		{
			Title = Strings.title_search_patients;
			// The cast expects BindingContext to hold a PatientSearchViewModel.
			vm = (PatientSearchViewModel)BindingContext;
			vm.ItemSelected += (sender, e) =>
			{
		    	var entity = (RecentEntity)e.Content;
				OnPatientSelected(entity);
			};
		}
	}
}
