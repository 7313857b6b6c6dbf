/*
 * Builds a menu row that pairs a half-transparent 48x48 icon from IconSource with the item's
 * Title, both bound to the cell's BindingContext.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    internal class MenuCell : ViewCell
    {
        public MenuCell()
        {
            var image = new Image();
            image.WidthRequest = 48;
            image.HeightRequest = 48;
            // An opacity of 0.5 draws the icon at half strength over the row background.
            image.Opacity = 0.5;
            image.HorizontalOptions = LayoutOptions.Start;
            image.SetBinding(Image.SourceProperty, new Binding("IconSource"));

            var title = new Label { FontSize = 18, TextColor = Color.Black };
            title.VerticalOptions = LayoutOptions.Center;
            // FillAndExpand lets the title take all the width left after the icon, the 10-unit
            // spacing and the 10-unit padding.
            title.HorizontalOptions = LayoutOptions.FillAndExpand;
            title.SetBinding(Label.TextProperty, "Title");

            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
            layout.Padding = new Thickness(10);
            layout.Children.Add(image);
            layout.Children.Add(title);

            View = layout;
        }
    }
}
