/*
 * Builds the three grid cell views that the template selector returns. Each one turns bound image
 * bytes into an image through ByteToImageFieldConverter and shows it in a shadowed, rounded,
 * clipped frame. The image and its frame both bind their width, height and minimum sizes to the
 * item's Width and Height, so the bound data sets the cell size. NewImageItemCell layers a corner
 * icon over one framed image, ImageItemCell shows the framed image alone, and ReplaceImageItemCell
 * overlaps the previous and current images and adds a corner icon.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Resources;
using NControl.Controls;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    /// <summary>
    /// Cell for a newly captured item: the same framed image as ImageItemCell, with a small icon
    /// layered on its lower-right corner.
    /// </summary>
    public class NewImageItemCell : ContentView
    {
        public NewImageItemCell ()
        {
            var image = new Image {
                Aspect = Aspect.AspectFill
            };

            // ImageData holds raw bytes, and the converter turns them into the ImageSource the
            // Image needs.
            image.SetBinding (Image.SourceProperty, new Binding("ImageData", converter: new ByteToImageFieldConverter()));

            // Binding both the request and the minimum request keeps the layout from shrinking the
            // image below the item's Width and Height.
            image.SetBinding (Image.WidthRequestProperty, "Width");
            image.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            image.SetBinding (Image.HeightRequestProperty, "Height");
            image.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            var image_frame = new BaseFrame{
                HasShadow = true,
                Padding = 0,
                Margin = 0,
                CornerRadius = 5,
                IsClippedToBounds = true,
                Content = image
            };

            // The frame is sized from the same properties so that its clipping and shadow line up
            // with the image.
            image_frame.SetBinding (Image.WidthRequestProperty, "Width");
            image_frame.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            image_frame.SetBinding (Image.HeightRequestProperty, "Height");
            image_frame.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            // The icon is an embedded SVG resource from the assembly of ResourceLoader, recoloured
            // through ColorMapping. At 30 by 30 with negative right and bottom margins, it
            // overhangs the frame's bottom-right corner by 5 units.
            var image_overlay = new SvgImage{
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".new.svg",
                ColorMapping = "#000000=#228B22",
                WidthRequest = 30,
                MinimumWidthRequest = 30,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                Margin = new Thickness(0,0,-5,-5),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
            };

            var output_image = new AbsoluteLayout {
            };

            // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make each child fill the
            // whole layout. Children draw in insertion order, so the icon sits over the frame.
            output_image.Children.Add (image_frame, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            output_image.Children.Add (image_overlay, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = output_image;
        }
    }

    /// <summary>
    /// Plain cell for an existing item: one framed image with no overlay.
    /// </summary>
    public class ImageItemCell : ContentView
    {
        public ImageItemCell ()
        {
            var image = new Image {
                Aspect = Aspect.AspectFill
            };

            image.SetBinding (Image.SourceProperty, new Binding("ImageData", converter: new ByteToImageFieldConverter()));

            image.SetBinding (Image.WidthRequestProperty, "Width");
            image.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            image.SetBinding (Image.HeightRequestProperty, "Height");
            image.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            var image_frame = new BaseFrame{
                HasShadow = true,
                Padding = 0,
                Margin = 0,
                CornerRadius = 5,
                IsClippedToBounds = true,
                Content = image
            };

            image_frame.SetBinding (Image.WidthRequestProperty, "Width");
            image_frame.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            image_frame.SetBinding (Image.HeightRequestProperty, "Height");
            image_frame.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            Content = image_frame;
        }
    }

    /// <summary>
    /// Comparison cell for an item that has a previous image. It shows the old and new images at
    /// the item's size, offset from each other, with a corner icon on top.
    /// </summary>
    public class ReplaceImageItemCell : ContentView
    {
        public ReplaceImageItemCell ()
        {
            var prev_image = new Image {
                Aspect = Aspect.AspectFill
            };

            prev_image.SetBinding (Image.SourceProperty, new Binding("PrevImageData", converter: new ByteToImageFieldConverter()));

            prev_image.SetBinding (Image.WidthRequestProperty, "Width");
            prev_image.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            prev_image.SetBinding (Image.HeightRequestProperty, "Height");
            prev_image.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            // This frame's right and bottom margins of 10, together with the new frame's left and
            // top margins of 10, push the two frames in opposite directions, so both stay partly
            // visible.
            var prev_image_frame = new BaseFrame{
                HasShadow = true,
                Padding = 0,
                Margin =  new Thickness(0,0,10,10),
                CornerRadius = 5,
                IsClippedToBounds = true,
                Content = prev_image
            };

            prev_image_frame.SetBinding (Image.WidthRequestProperty, "Width");
            prev_image_frame.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            prev_image_frame.SetBinding (Image.HeightRequestProperty, "Height");
            prev_image_frame.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            var new_image = new Image {
                Aspect = Aspect.AspectFill
            };

            // The current image binds ImageData, while the frame below it binds PrevImageData.
            new_image.SetBinding (Image.SourceProperty, new Binding("ImageData", converter: new ByteToImageFieldConverter()));

            new_image.SetBinding (Image.WidthRequestProperty, "Width");
            new_image.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            new_image.SetBinding (Image.HeightRequestProperty, "Height");
            new_image.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            var new_image_frame = new BaseFrame{
                HasShadow = true,
                Padding = 0,
                Margin = new Thickness(10,10,0,0),
                CornerRadius = 5,
                IsClippedToBounds = true,
                Content = new_image
            };

            new_image_frame.SetBinding (Image.WidthRequestProperty, "Width");
            new_image_frame.SetBinding (Image.MinimumWidthRequestProperty, "Width");
            new_image_frame.SetBinding (Image.HeightRequestProperty, "Height");
            new_image_frame.SetBinding (Image.MinimumHeightRequestProperty, "Height");

            // Uses the same corner icon pattern as NewImageItemCell, but with a different SVG
            // resource and colour mapping.
            var image_overlay = new SvgImage{
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".swap.svg",
                ColorMapping = "#000000=#D32F2F",
                WidthRequest = 30,
                MinimumWidthRequest = 30,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                Margin = new Thickness(0,0,-5,-5),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
            };

            var output_image = new AbsoluteLayout {
            };

            // Insertion order sets the stacking: the previous image is at the bottom, the current
            // image is over it, and the icon is on top.
            output_image.Children.Add (prev_image_frame, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            output_image.Children.Add (new_image_frame, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            output_image.Children.Add (image_overlay, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = output_image;
        }
    }
}
