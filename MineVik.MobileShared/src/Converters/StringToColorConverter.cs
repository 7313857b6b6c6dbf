using System;
using System.Globalization;
using Xamarin.Forms;

namespace MineVik.MobileShared.Converters
{
	/// <summary>
	/// Hex colour string ("#RRGGBB", "#AARRGGBB", with or without '#') to Color; null or a string
	/// too short to be a colour gives Color.Default.
	/// </summary>
	public class StringToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is string hex ? Color.FromHex(hex) : Color.Default;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
