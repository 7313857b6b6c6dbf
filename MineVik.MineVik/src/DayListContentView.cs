/*
 * Shows a day's appointments as DayListCell rows. Tapping a row opens the patient profile for that
 * appointment and passes the view model's ApptEntityList, so the navigator starts at the matching
 * entry.
 */
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Models;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DayListContentView : BaseDayContentView
    {
        public DayListContentView()
            :base()
        {
            list_view.ItemTemplate = new DataTemplate(typeof(DayListCell));
            list_view.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, and this return
                // ends that second pass.
                if (e.SelectedItem == null)
                {
                    return;
                }

                var vm = (BindingContext as DayContentItem).VM;
                var item = e.SelectedItem as Appointment;
                list_view.SelectedItem = null;

                // FindIndex matches the list entries' ID against the appointment's PatientID and
                // returns -1 when none match.
                var index = vm.ApptEntityList.FindIndex(x => x.ID == item.PatientID);
                ProfileNavigator.NavigateToEntity(Navigation, vm.ApptEntityList, index, enumEntityType.Patient);

                ((ListView)sender).SelectedItem = null;
            };
        }
    }
}
