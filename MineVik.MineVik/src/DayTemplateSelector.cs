/*
 * Picks the view for each day tab from the runtime type of its DayContentItem.ItemsSource.
 * Appointment collections get the list view, type-summary collections get the summary view, and
 * anything else gets the notes view.
 */
using System.Collections.ObjectModel;
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Models;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DayTemplateSelector : DataTemplateSelector
    {

        private readonly DataTemplate day_list;
        private readonly DataTemplate day_summary;
        private readonly DataTemplate day_notes;

        public DayTemplateSelector() : base()
        {
            day_list = new DataTemplate(typeof(DayListContentView));
            day_summary = new DataTemplate(typeof(DaySummaryContentView));
            day_notes = new DataTemplate(typeof(DayNotesContentView));
        }

        /// <summary>
        /// The checks look for ObservableCollection of the given element type. A null ItemsSource
        /// or a collection of any other type falls through to day_notes.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var dci = item as DayContentItem;
            var items = dci.ItemsSource;

            if (items is ObservableCollection<Appointment>)
                return day_list;
            else if( items is ObservableCollection<AppointmentTypeSummary>)
                return day_summary;
            else
                return day_notes;
        }

    }
}
