using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MobileShared.Converters
{
	/// <summary>
	/// True for a string with at least one character; false for null or "".
	/// </summary>
	public class NonEmptyStringBoolConverter : IValueConverter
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
