using System.Collections;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// One page of the day carousel: its list, whether the list or the empty text shows, and the
    /// day's view model for the pages whose rows call back into it.
    /// </summary>
    public class DayContentItem
    {
        public IEnumerable ItemsSource { get; set; }
        public bool ShowList { get; set; }
        public string NoItemsText { get; set; }
        public DayViewModel VM { get; set; }
    }
}
