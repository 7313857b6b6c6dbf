/*
 * Returns true for any non-null string other than "Add", marking an existing server; null gives
 * false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ServerExistsConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;

            if (value != null)
            {
                // This is the exact inverse of ServerDoesntExistConverter for any non-null string.
                visible = ((string)value) != "Add";
            }

            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
