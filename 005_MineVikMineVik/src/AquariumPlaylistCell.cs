using MineVik.MobileShared.Converters;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Playlist row: thumbnail, title and a check mark on the rows queued for "play selected"
    /// (IsShared is the row's check flag).
    /// </summary>
    public class AquariumPlaylistCell : ViewCell
    {
        public AquariumPlaylistCell()
        {
            var image = new Image { WidthRequest = 69, HeightRequest = 48, VerticalOptions = LayoutOptions.Center };
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource", converter: new ByteToImageFieldConverter("aquarium_no_thumbnail.png")));

            var title = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            title.SetBinding(Label.TextProperty, "Title");

            var check = new Image { Source = "play_arrow_check.png", WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center };
            check.SetBinding(VisualElement.IsVisibleProperty, "IsShared");

            View = new StackLayout
            {
                Padding = new Thickness(15, 5, 10, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Children = { image, title, check }
            };
        }
    }
}
