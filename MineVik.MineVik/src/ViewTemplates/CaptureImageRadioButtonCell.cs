/*
 * Defines a list row with a 20 by 20 radio image beside a bold, single-line title, laid out
 * horizontally with 10 units of spacing and padding. Both parts bind to the row's item: the image
 * source comes from the item's IsSelected value passed through SelectableRadioToImageConverter,
 * and the label shows its Title, cut off at the end when it is too long.
 */
using Xamarin.Forms;

namespace MineVik.MineVik.ViewTemplates
{
    public class CaptureImageRadioButtonCell : ViewCell
    {
        public CaptureImageRadioButtonCell()
        {
            var image = new Image()
            {
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new SelectableRadioToImageConverter()));

            var title_label = new Label()
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            title_label.SetBinding(Label.TextProperty, "Title");

            var layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = 10,

                Children =
                {
                    image,
                    title_label
                }
            };

            View = layout;
        }
    }
}
