/*
 * Returns true only when the bound string is "Add", so add controls appear just for the
 * placeholder entry; null gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ServerDoesntExistConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;

            if (value != null)
            {
                // The value must be a string, or the cast throws.
                visible = ((string)value) == "Add";
            }

            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
