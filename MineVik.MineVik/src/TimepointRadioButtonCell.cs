/*
 * Builds a horizontal row: a 20-unit radio image whose source SelectableRadioToImageConverter
 * derives from IsSelected, then a vertical stack with no spacing holding the bold title above the
 * gray date. All three bind by name to the item.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Timepoint row with a radio image, the timepoint's title and its date.
    /// </summary>
    public class TimepointRadioButtonCell : ViewCell
    {
        public TimepointRadioButtonCell()
        {
            var radio = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            radio.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new SelectableRadioToImageConverter()));
            // TailTruncation keeps a long title on one line ending in an ellipsis, so the date
            // beneath stays in place.
            var title = new Label { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, "Title");
            var date = new Label { FontSize = 12, TextColor = Color.Gray };
            date.SetBinding(Label.TextProperty, "Date");
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children = { radio, new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { title, date } } }
            };
        }
    }
}
