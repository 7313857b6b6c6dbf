using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MobileShared.Converters
{
	/// <summary>
	/// Turns true into false and false (or no value) into true, both ways.
	/// </summary>
	public class NegateBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool b && b);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool b && b);
		}
	}
}
