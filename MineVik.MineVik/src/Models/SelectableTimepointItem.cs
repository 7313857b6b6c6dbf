/*
 * Extends SelectableIdItem with a Date kept as text, raised through the base OnPropertyChanged
 * only when the string differs.
 */
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik.Models
{
    public class SelectableTimepointItem : SelectableIdItem
    {
        private string date;
        public string Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        public SelectableTimepointItem() : base()
        {
        }
    }
}
