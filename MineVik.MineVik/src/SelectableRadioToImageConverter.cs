/*
 * Turns a row's boolean selection flag into its radio image, in one direction only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using MineVik.MineVik;
using MineVik.MobileShared.Models;
using MineVik.MineVik.Resources;


namespace MineVik.MineVik
{
	public class SelectableRadioToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ImageSource ret = null;
            // A null value yields no image; any other value must be a bool, or the cast throws.
            if (value != null)
            {
                if ((bool)value)
                {
                    ret = ImageSource.FromFile("radio_selected.png");
                }
                else
                {
                    ret = ImageSource.FromFile("radio_unselected.png");
                }
            }

            return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only binding from source to view is supported.
			throw new NotSupportedException();
		}
	}
}
