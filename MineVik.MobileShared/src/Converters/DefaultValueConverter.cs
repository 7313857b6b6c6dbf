using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MobileShared.Converters
{
	/// <summary>
	/// Passes a value through, except that a value equal to the one to replace becomes the
	/// replacement (for example an unset Color becomes Color.Black).
	/// </summary>
	public class DefaultValueConverter : IValueConverter
	{
		readonly object value_to_replace;
		readonly object replacement;

		public DefaultValueConverter(object value_to_replace, object replacement)
		{
			this.value_to_replace = value_to_replace;
			this.replacement = replacement;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Equals(value, value_to_replace) ? replacement : value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
