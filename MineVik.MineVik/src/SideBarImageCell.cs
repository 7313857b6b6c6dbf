/*
 * Renders one sidebar list item as a thumbnail image. Its source comes from the item's ThumbImage
 * bytes through ByteToImageFieldConverter, and its requested size follows the item's Width and
 * Height.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Core.Images;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    public class SideBarImageCell : ViewCell
    {
        public SideBarImageCell()
        { 
            // Icon of the image
            var thumb_img = new Image()
            {
                Margin = new Thickness(0, 10, 0, 10)
            };
            thumb_img.SetBinding(Image.SourceProperty, new Binding("ThumbImage", BindingMode.Default, new ByteToImageFieldConverter()));
            thumb_img.SetBinding(Image.WidthRequestProperty, "Width");
            thumb_img.SetBinding(Image.HeightRequestProperty, "Height");

            View = thumb_img;
        }
    }
}
