/*
 * Builds an entity row like the plain entity cell but adds a gray Description line under the bold
 * IndexName. The thumbnail and both labels bind to the cell's BindingContext item.
 */
using ImageCircle.Forms.Plugin.Abstractions;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    internal class EntityDetailCell : ViewCell
    {
        public EntityDetailCell()
        {
            var thumbImage = new CircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.prof_image_border_color),
                BorderThickness = 1f
            };
            thumbImage.WidthRequest = 48;
            thumbImage.HeightRequest = 48;
            thumbImage.HorizontalOptions = LayoutOptions.Center;
            thumbImage.VerticalOptions = LayoutOptions.Center;
            thumbImage.SetBinding(Image.SourceProperty, new Binding("ThumbImageInfo", BindingMode.Default, new EntityTypeByteToImageFieldConverter()));

            var indexName = new Label { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            indexName.VerticalOptions = LayoutOptions.Center;
            indexName.HorizontalOptions = LayoutOptions.FillAndExpand;
            indexName.SetBinding(Label.TextProperty, "IndexName");

            // Smaller gray bold text sets the description apart from the larger black name above
            // it.
            var description = new Label { FontSize = 12, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };
            description.VerticalOptions = LayoutOptions.Center;
            description.HorizontalOptions = LayoutOptions.FillAndExpand;
            description.SetBinding(Label.TextProperty, "Description");

            // A spacing of -3 overlaps the name and description by 3 units, so the pair reads as
            // one block beside the 48-unit thumbnail.
            var textLayout = new StackLayout { Spacing = -3 };
            // Centering the text stack vertically keeps it aligned with the centered thumbnail in
            // the horizontal row.
            textLayout.VerticalOptions = LayoutOptions.Center;
            textLayout.Orientation = StackOrientation.Vertical;
            textLayout.Children.Add(indexName);
            textLayout.Children.Add(description);

            var layout = new StackLayout { Spacing = 10 };
            // Padding of 15 left, 5 top, 10 right and 5 bottom matches the entity and document
            // rows.
            layout.Padding = new Thickness(15, 5, 10, 5);
            layout.Orientation = StackOrientation.Horizontal;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(thumbImage);
            layout.Children.Add(textLayout);

            View = layout;
        }
    }
}
