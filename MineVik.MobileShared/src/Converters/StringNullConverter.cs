using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MobileShared.Converters
{
	/// <summary>
	/// False when the string is null or empty, so a view bound to it hides when there is no text.
	/// </summary>
	public class StringNullConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !string.IsNullOrEmpty(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
