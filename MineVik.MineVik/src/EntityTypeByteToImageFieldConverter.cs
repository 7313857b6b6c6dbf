/*
 * Binding converter that turns a thumbnail info value into an ImageSource. A null value gives
 * null, a non-empty ThumbImage array is shown from memory, and a null or empty array falls back to
 * profile_default.png. Converting back is not supported.
 */
using System;
using System.Globalization;
using MineVik.DataModel.Settings;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class EntityTypeByteToImageFieldConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageField = null;

            if (value != null)
            {
                RecentEntity.sThumbImageInfo thumb_info = (RecentEntity.sThumbImageInfo) value;
                byte[] imageAsBytes = thumb_info.ThumbImage;

                if (imageAsBytes != null && imageAsBytes.Length != 0)
                {
                    // Each time the factory is called, it wraps the same array in a new
                    // MemoryStream.
                    imageField = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                } else
                {
                    imageField = ImageSource.FromFile("profile_default.png");
                }
            }

            return imageField;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
