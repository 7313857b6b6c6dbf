/*
 * Holds the display strings for one person row, along with a selection flag.
 */
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class PersonItem : BaseItem
    {
        public string Name { get; set; }

        public string Detail { get; set; }

        public string ImageSource { get; set; }

        public string Date { get; set; }

        public bool Selected { get; set; }
    }
}
