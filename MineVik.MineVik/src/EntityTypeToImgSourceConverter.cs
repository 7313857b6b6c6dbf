/*
 * Turns an entity type code into the file name of an icon for use in bindings. A null value gives
 * a null image.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class EntityTypeToImgSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string img = null;

			if (value != null)
			{
				// The code is upper-cased first, so "pat" and "PAT" both map to the patient icon.
				// A non-string value fails the cast.
				switch (((string)value).ToUpper())
				{
					case "PAT":
						img = "patients_icon.png";
						break;
					case "BILL":
						img = "billingparty_icon.png";
						break;
					default:
						img = "profile_default.png";
						break;
				}
			}

			return img;
		}

		/// <summary>
		/// One-way only: converting back always throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
