/*
 * Builds a horizontal list row with a round, bordered image on the left. Beside it sit a name and,
 * below that, a smaller grey description, all bound by name to the row's item.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Compact entity row for profile cards: a 32 x 32 round thumbnail, the name and a grey
    /// description.
    /// </summary>
    public class EntityDetailSmallCell : ViewCell
    {
        public EntityDetailSmallCell()
        {
            var image = new CircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex(MineVik.Resources.Colors.prof_image_border_color),
                BorderThickness = 1,
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center
            };
            // ThumbImageInfo is not bound directly; EntityTypeByteToImageFieldConverter turns it
            // into the image source.
            image.SetBinding(Image.SourceProperty, new Binding("ThumbImageInfo", converter: new EntityTypeByteToImageFieldConverter()));
            var name = new Label { FontSize = 14, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "Name");
            var description = new Label { FontSize = 11, TextColor = Color.Gray };
            description.SetBinding(Label.TextProperty, "Description");
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 3),
                Spacing = 8,
                Children = { image, new StackLayout { Spacing = -3, VerticalOptions = LayoutOptions.Center, Children = { name, description } } }
            };
        }
    }
}
