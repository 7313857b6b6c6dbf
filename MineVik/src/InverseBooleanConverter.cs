/*
 * Xamarin.Forms binding converter that negates a bool both ways; a null or non-bool value fails
 * the cast.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

public class InverseBooleanConverter : IValueConverter
{
  public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
  {
    return !(bool)value;
  }

  public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
  {
    return !(bool)value;
  }
}
