/*
 * Formats a time point for display as its description, with the date appended in brackets using
 * the app locale's short date pattern when a date is set. A null value gives an empty string, and
 * a default date gives only the description. It converts one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using MineVik.DataModel.Core.Images;

namespace MineVik.MineVik
{
    public class TimePointDateDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return "";
            }

            ITimepoint time = value as ITimepoint;

            if (time.DateTime != default(DateTime))
            {
                // Uses App.Locale's pattern, not the culture passed in by the binding.
                return time.Description + " (" + time.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + ")";
            }

            return time.Description;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so bindings must stay one-way.
            throw new NotSupportedException();
        }
    }
}
