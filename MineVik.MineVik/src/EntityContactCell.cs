/*
 * Defines the list row used for each contact: a round 48-unit thumbnail next to a bold name with a
 * smaller, faded description under it. Every value comes from a binding on the row's item:
 * ThumbImageInfo goes through a converter to become the image source, and Name and Description
 * fill the labels.
 */
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
    class EntityContactCell: ViewCell
    {
        public EntityContactCell()
        {
            // CircleImage crops to a circle with a thin border; AspectFill fills the 48 by 48
            // square before cropping, so the image is not stretched.
            var mugshot = new CircleImage
            {
                WidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                BorderColor = Xamarin.Forms.Color.FromHex(Colors.prof_image_border_color),
                BorderThickness = 1
            };
            // ThumbImageInfo is not an image source itself, so EntityTypeByteToImageFieldConverter
            // turns it into one for Image.SourceProperty.
            mugshot.SetBinding(Image.SourceProperty, new Binding("ThumbImageInfo", converter: new EntityTypeByteToImageFieldConverter() ));

            var title = new Label
            {
                FontSize = 18,
                TextColor = Xamarin.Forms.Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            title.SetBinding(Label.TextProperty, "Name");

            var description = new Label
            {
                FontSize = 12,
                TextColor = Xamarin.Forms.Color.Black,
                Opacity = 0.54f,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            description.SetBinding(Label.TextProperty, "Description");


            // A negative spacing of -3 pulls the description up tight against the name.
            var status = new StackLayout
            {
                Spacing = -3,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    title,
                    description
                }
            };

            // The thickness runs left, top, right, bottom, so each row has 15 on the left, 10 on
            // the right and 5 above and below.
            var cell = new StackLayout
            {
                Padding = new Thickness(15,5,10,5),
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = 
                {
                    mugshot,
                    status
                }
            };

            View = cell;
        }
    }
}
