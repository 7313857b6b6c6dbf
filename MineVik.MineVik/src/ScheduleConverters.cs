/*
 * Value converters for schedule bindings. Four cast the bound value to an appointment type or
 * status and pull out one field: the color, the code, the translated status description or the
 * type description. One turns any value into text, and one formats a day note's time span. A null
 * value gives white from the color converter and empty text from the others, and none of them
 * convert back.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
  public class IAppointmentTypeColorExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      Color return_color = Color.White;

      if (value != null)
      {
        // The appointment type's BackColor goes through Utilities.ToColor, while null input keeps
        // the white default.
        return_color = Utilities.ToColor(((global::MineVik.DataModel.Core.Schedule.IAppointmentType)value).BackColor);
      }

      return return_color;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class IAppointmentTypeCodeExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string return_string = "";

      if (value != null)
      {
        return_string = ((global::MineVik.DataModel.Core.Schedule.IAppointmentType)value).Code;
      }

      return return_string;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class IAppointmentTypeStatusExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string return_string = "";

      if (value != null)
      {
        // The value is cast to IAppointmentStatus, not IAppointmentType, and its Description goes
        // through Program.LineTranslator before display.
        return_string = Program.LineTranslator(((global::MineVik.DataModel.Core.Schedule.IAppointmentStatus)value).Description);
      }

      return return_string;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class IAppointmentTypeSummaryCountExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string return_string = "";

      if (value != null)
      {
        // There is no cast here: any non-null value, such as a count of 5, becomes its ToString
        // text "5".
        return_string = value.ToString();
      }

      return return_string;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class IAppointmentTypeDescriptionExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string return_string = "";

      if (value != null)
      {
        return_string = ((global::MineVik.DataModel.Core.Schedule.IAppointmentType)value).Description;
      }

      return return_string;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class DayNoteTimeExtractConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null) return "";

      var day_note = value as DataModel.Schedule.DayNote;

      // A full-day note shows the Strings.today resource instead of a time range.
      if (day_note.IsFullDayNote)
      {
        return Resources.Strings.today;
      }

      // The "t" short-time pattern follows the current culture, so under en-US a 9:00 to 10:30
      // note reads "9:00 AM - 10:30 AM".
      return day_note.StartTime.ToString ("t") + " - " + day_note.EndTime.ToString ("t");
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
