/*
 * Shows day notes as DayNoteCell rows; a tap only clears the selection, so no row stays selected.
 */
using MineVik.DataModel.Schedule;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DayNotesContentView : BaseDayContentView
    {
        public DayNotesContentView()
            :base()
        {
            list_view.ItemTemplate = new DataTemplate(typeof(DayNoteCell));
            list_view.ItemSelected += ((sender, e) =>
            {
                list_view.SelectedItem = null;
            });
        }
    }
}
