/*
 * A binding converter that reduces a string to its first character, returned as a string, for
 * example "Anna" becomes "A".
 */
using System;
using Xamarin.Forms;
namespace MineVik.MineVik
{
    public class StringExtractInitialConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or empty input yields an empty string, and a non-string value makes the cast
            // below throw InvalidCastException.
            string s = "";
            if (value != null)
            {
                string s2 = (string)value;
                if (s2.Length > 0)
                    s = s2[0].ToString();
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding that writes back through this converter would throw.
            throw new NotImplementedException();
        }
    }
}
