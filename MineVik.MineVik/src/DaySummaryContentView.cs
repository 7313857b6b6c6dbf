/*
 * Shows appointment summaries by type as DaySummaryCell rows. Selecting one passes it to the day
 * view model's SelectedSummaryCommand, then opens SummaryPage with that same view model.
 */
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Models;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    public class DaySummaryContentView : BaseDayContentView
    {
        public DaySummaryContentView()
            : base()
        {
            list_view.ItemTemplate = new DataTemplate(typeof(DaySummaryCell));
            list_view.ItemSelected += ((sender, e) =>
            {
                // Resetting SelectedItem below raises ItemSelected again with null, and this
                // return ignores it.
                if (e.SelectedItem == null)
                {
                    return;
                }

                DayViewModel vm = (BindingContext as DayContentItem).VM;
                AppointmentTypeSummary ats = e.SelectedItem as AppointmentTypeSummary;
                list_view.SelectedItem = null;
                vm.SelectedSummaryCommand.Execute(ats);

                BaseContentPage.NavigateToPage(Navigation, typeof(SummaryPage), vm);
            });
        }
    }
}
