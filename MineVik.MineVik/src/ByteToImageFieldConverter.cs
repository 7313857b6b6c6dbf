/*
 * Value converter that turns a bound byte array into an image source, streaming the bytes when
 * there are any and otherwise falling back to the optional default image file.
 */
using System;
using Xamarin.Forms;
using System.IO;
using System.Globalization;

namespace MineVik.MobileShared.Converters
{
  public class ByteToImageFieldConverter : IValueConverter
  {
    string default_image;

    public ByteToImageFieldConverter (string image_filename = null)
    {
      default_image = image_filename;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ImageSource image_source = null;

      if (value != null)
      {
        byte[] imageAsBytes = (byte[])value;
        // A null value with no default file returns null. An empty array always takes the
        // default-file branch.
        if (imageAsBytes.Length != 0)
          image_source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
        else
          image_source = ImageSource.FromFile (default_image); // default image
      }
      else if (default_image != null)
        image_source = ImageSource.FromFile(default_image); // default image

      return image_source;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
