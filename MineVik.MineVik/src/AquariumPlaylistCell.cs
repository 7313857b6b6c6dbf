using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Playlist row: thumbnail, title and a check mark on the rows queued for "play selected"
    /// (IsShared is the row's check flag).
    /// </summary>
    public class AquariumPlaylistCell : AquariumCell
    {
        public AquariumPlaylistCell() : base(CheckMark())
        {
            View.BackgroundColor = Color.White;
        }

        static View CheckMark()
        {
            var check = new Image { Source = "play_arrow_check.png", WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center };
            check.SetBinding(VisualElement.IsVisibleProperty, "IsShared");
            return check;
        }
    }
}
