/*
 * Picks one of three cell templates for each PatientImageCaptureItem in an image grid. Items with
 * earlier image bytes get a comparison cell, new captures get a badged cell, and all others get a
 * plain cell.
 */
using Xamarin.Forms;
using MineVik.MineVik.Models;

namespace MineVik.MineVik
{
    public class ImageGridItemDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate old_image;
        readonly DataTemplate new_image;
        readonly DataTemplate compare_image;

        public ImageGridItemDataTemplateSelector ()
        {
            old_image = new DataTemplate (typeof(ImageItemCell));
            new_image = new DataTemplate (typeof(NewImageItemCell));
            compare_image = new DataTemplate (typeof(ReplaceImageItemCell));
        }

        protected override DataTemplate OnSelectTemplate (object item, BindableObject container)
        {
            var im_img = (PatientImageCaptureItem)item;

            // Previous data is checked before IsNew, so an item that is new and also has non-empty
            // PrevImageData gets the comparison cell.
            if (im_img.PrevImageData != null && im_img.PrevImageData.Length > 0) {
                return compare_image;
            } else if (im_img.IsNew) {
                return new_image;
            } else {
                return old_image;
            }
        }
    }
}
