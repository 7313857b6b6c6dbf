/*
 * Builds a horizontal entity row with a circular 48x48 thumbnail and a themed border next to the
 * bold IndexName, both bound to the list item in the cell's BindingContext.
 */
using ImageCircle.Forms.Plugin.Abstractions;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    internal class EntityCell : ViewCell
    {
        public EntityCell()
        {
            // The border color is parsed from a hex string in the shared color resources, the same
            // string the day list and entity detail cells use.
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
            // The image source comes from the item's ThumbImageInfo passed through the converter,
            // unlike the day list cell, which binds ThumbImage.
            thumbImage.SetBinding(Image.SourceProperty, new Binding("ThumbImageInfo", BindingMode.Default, new EntityTypeByteToImageFieldConverter()));

            var indexName = new Label { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            indexName.VerticalOptions = LayoutOptions.Center;
            indexName.HorizontalOptions = LayoutOptions.FillAndExpand;
            indexName.SetBinding(Label.TextProperty, "IndexName");

            var layout = new StackLayout { Spacing = 10 };
            layout.Padding = new Thickness(15, 5, 10, 5);
            layout.Orientation = StackOrientation.Horizontal;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(thumbImage);
            layout.Children.Add(indexName);

            View = layout;
        }
    }
}
