using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Default row of RadioButtonListView: the radio image the list sets on the item and its
    /// title.
    /// </summary>
    public class RadioButtonCell : ViewCell
    {
        public RadioButtonCell()
        {
            var radio = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            radio.SetBinding(Image.SourceProperty, "ImageSource");
            var title = new Label { FontSize = 16, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, "Title");
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(20, 0), Spacing = 10, Children = { radio, title } };
        }
    }
}
