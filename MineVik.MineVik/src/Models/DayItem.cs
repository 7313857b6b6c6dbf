using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Schedule;
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// One cell of a month calendar. The 42 items of a grid are refilled in place when the month
    /// changes, so every property notifies.
    /// </summary>
    public class DayItem : BaseModel
    {
        DateTime date;
        string day_num, appointments_count;
        int appointment_count;
        List<IDayNote> day_notes;
        Color bg_color, text_color;

        public DateTime Date { get { return date; } set { date = value; OnPropertyChanged("Date"); } }
        public string DayNum { get { return day_num; } set { day_num = value; OnPropertyChanged("DayNum"); } }
        /// <summary>The count as shown in the cell; empty when there is nothing to show.</summary>
        public string AppointmentsCount { get { return appointments_count; } set { appointments_count = value; OnPropertyChanged("AppointmentsCount"); } }
        public int AppointmentCount { get { return appointment_count; } set { appointment_count = value; OnPropertyChanged("AppointmentCount"); } }
        public List<IDayNote> DayNotes { get { return day_notes; } set { day_notes = value; OnPropertyChanged("DayNotes"); OnPropertyChanged("Notes"); } }
        /// <summary>True when the day has notes; shows the note marker.</summary>
        public bool Notes { get { return day_notes != null && day_notes.Count > 0; } }
        public Color DayBGColor { get { return bg_color; } set { bg_color = value; OnPropertyChanged("DayBGColor"); } }
        public Color DayTextColor { get { return text_color; } set { text_color = value; OnPropertyChanged("DayTextColor"); } }
    }
}
