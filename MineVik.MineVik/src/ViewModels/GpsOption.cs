using MineVik.MobileShared.Models;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// A GPS page detail the user can switch on or off.
    /// </summary>
    public class GpsOption : BaseModel
    {
        bool selected;

        public string Title { get; set; }
        public enumGpsPageItem Type { get; set; }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }
    }
}
