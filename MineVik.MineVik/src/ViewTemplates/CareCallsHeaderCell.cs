/*
 * Defines a group header row with a bold white label on the app's primary colour, showing the
 * bound item's Key.
 */
using Xamarin.Forms;

namespace MineVik.MineVik.ViewTemplates
{
    public class CareCallsHeaderCell : ViewCell
    {
        public CareCallsHeaderCell()
        {
            // The cell height and the layout's height and minimum height are all 25, which keeps
            // the header at one fixed size.
            Height = 25;

            var title_label = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 0, 0, 0),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            title_label.SetBinding(Label.TextProperty, "Key");

            var layout = new StackLayout()
            {
                HeightRequest = 25,
                MinimumHeightRequest = 25,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Resources.Colors.primary),
                Orientation = StackOrientation.Horizontal,

                Children =
                 {
                     title_label
                 }
            };

            View = layout;
        }
    }
}
