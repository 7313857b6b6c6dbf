/*
 * Builds a side-menu row from a 20-point star shape in the primary colour and the item's name,
 * truncated at the end when it is too long.
 */
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Server row of the side menu: a star for an activated server and the server's name.
    /// </summary>
    public class MenuServerCell : ViewCell
    {
        public MenuServerCell()
        {
            var activated = new ShapeView { ShapeType = ShapeType.Star, Color = Color.FromHex(MineVik.Resources.Colors.primary), WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            // Visibility comes from ActivationKey through ServerExistsConverter, so the star shows
            // only when that converter returns true for the row's key.
            activated.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivationKey", converter: new ServerExistsConverter()));
            var name = new Label { FontSize = 18, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            name.SetBinding(Label.TextProperty, "Name");
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10), Spacing = 10, Children = { activated, name } };
        }
    }
}
