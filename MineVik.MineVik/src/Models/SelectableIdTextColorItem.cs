/*
 * Selectable id item carrying two pairs of background and foreground color strings, each of which
 * reports its changes for binding.
 */
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class SelectableIdTextColorItem : SelectableIdItem
    {
        private string bg_color, fg_color, bg_color2, fg_color2;

        /// <summary>
        /// Each setter calls OnPropertyChanged only when the value really changes, so assigning the
        /// same string again sends no notice. The name passed must match the property name.
        /// </summary>
        public string BGColor { get { return bg_color; } set { if (bg_color != value) { bg_color = value; OnPropertyChanged("BGColor"); } } }
        public string FGColor { get { return fg_color; } set { if (fg_color != value) { fg_color = value; OnPropertyChanged("FGColor"); } } }
        public string BGColor2 { get { return bg_color2; } set { if (bg_color2 != value) { bg_color2 = value; OnPropertyChanged("BGColor2"); } } }
        public string FGColor2 { get { return fg_color2; } set { if (fg_color2 != value) { fg_color2 = value; OnPropertyChanged("FGColor2"); } } }
    }
}
