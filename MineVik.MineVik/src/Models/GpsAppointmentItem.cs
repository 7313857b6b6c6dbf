/*
 * Turns one GpsAppointment into display-ready values for a board row: texts, colours, two
 * formatted strings and visibility flags. The constructor computes all of these once and exposes
 * them with private setters, so they never notify. Only ThumbImage and ShowExtraVisible change
 * later and raise PropertyChanged. The options collection decides which optional details are
 * visible. ShowDetailedInfo and ExpandVisible sum up groups of those flags.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.GPS;
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// One appointment row of the patient GPS board, built from the server's GpsAppointment; the
    /// GPS settings page decides which details show (options holds the details switched on).
    /// </summary>
    public class GpsAppointmentItem : BaseModel
    {
        byte[] thumb_image;
        bool show_extra;

        public GpsAppointmentItem(GpsAppointment appt, ICollection<enumGpsPageItem> options)
        {
            AptID = appt.Id;
            GpsStatusID = appt.GpsStatusId;
            // The "B" format writes the ID as a GUID in braces with hyphens.
            EntityID = appt.Patient.Id.ToString("B");
            PatientName = appt.Patient.Name;
            ApptTypeColor = ToColor(appt.AppointmentType.Color);
            SpecialtyColor = ToColor(appt.Specialty.Color);
            GpsColor = ToColor(appt.GpsColor);
            // A missing provider gives an empty name, which also keeps ProviderVisible false
            // below.
            ProviderName = appt.Provider == null ? string.Empty : appt.Provider.Name;
            ApptNotes = appt.ApptNotes;
            GpsNotes = appt.GpsNotes;
            // A default time means the patient has not signed in and shows a dash. Otherwise the
            // time is converted to local time and shown as hour and minutes with AM or PM, for
            // example 9:05 AM.
            SignIn = appt.SignedInTime == default(DateTime) ? "-" : appt.SignedInTime.ToLocalTime().ToString("h:mm tt");
            Wait = appt.WaitMinutes + " " + MineVik.Resources.Strings.min;
            EarlyLate = appt.EarlyLate;
            // A value starting with a minus sign shows red; anything else shows green, including
            // an empty value.
            EarlyLateColor = !string.IsNullOrEmpty(appt.EarlyLate) && appt.EarlyLate.StartsWith("-") ? Color.Red : Color.Green;
            InStatus = appt.InStatusTime == default(DateTime) ? "-" : appt.InStatusTime.ToLocalTime().ToString("h:mm tt");

            PatientNameFormatted = new FormattedString { Spans = { new Span { Text = PatientName, FontAttributes = FontAttributes.Bold, FontSize = 18 } } };
            InfoFormatted = new FormattedString();
            // The info line always starts with the scheduled start time. It then adds the type
            // code in its colour when that option is on, and the chair name when there is a chair.
            InfoFormatted.Spans.Add(new Span { Text = appt.ScheduledStartTime.ToLocalTime().ToString("h:mm tt") + "  " });
            if (options.Contains(enumGpsPageItem.AppointmentType))
                InfoFormatted.Spans.Add(new Span { Text = appt.AppointmentType.Code + "  ", ForegroundColor = ApptTypeColor, FontAttributes = FontAttributes.Bold });
            if (appt.Chair != null)
                InfoFormatted.Spans.Add(new Span { Text = appt.Chair.Name });

            ProfileImageVisible = options.Contains(enumGpsPageItem.PatientProfImage);
            ProviderVisible = options.Contains(enumGpsPageItem.ProviderName) && !string.IsNullOrEmpty(ProviderName);
            SignInTimeVisible = options.Contains(enumGpsPageItem.SignInTime);
            WaitVisible = options.Contains(enumGpsPageItem.WaitMinutes);
            EarlyLateVisible = options.Contains(enumGpsPageItem.EarlyLateMinutes);
            InStatusTimeVisible = options.Contains(enumGpsPageItem.InStatusTime);
            // The details area shows when any one of its four items is switched on.
            ShowDetailedInfo = SignInTimeVisible || WaitVisible || EarlyLateVisible || InStatusTimeVisible;
            ApptNotesVisible = !string.IsNullOrEmpty(ApptNotes);
            GpsNotesVisible = !string.IsNullOrEmpty(GpsNotes);
            // The expand control shows only when at least one of the two notes has text.
            ExpandVisible = ApptNotesVisible || GpsNotesVisible;
        }

        static Color ToColor(DataModel.Schedule.Color c)
        {
            // Only the all-zero value maps to Color.Transparent; any other value goes through
            // Color.FromRgba.
            return c.A == 0 && c.R == 0 && c.G == 0 && c.B == 0 ? Color.Transparent : Color.FromRgba(c.R, c.G, c.B, c.A);
        }

        public Guid AptID { get; private set; }
        public Guid GpsStatusID { get; private set; }
        public string EntityID { get; private set; }
        public string PatientName { get; private set; }
        public Color ApptTypeColor { get; private set; }
        public Color SpecialtyColor { get; private set; }
        public Color GpsColor { get; private set; }
        public FormattedString PatientNameFormatted { get; private set; }
        public FormattedString InfoFormatted { get; private set; }
        public string ProviderName { get; private set; }
        public bool ProviderVisible { get; private set; }
        public bool ProfileImageVisible { get; private set; }
        public string SignIn { get; private set; }
        public bool SignInTimeVisible { get; private set; }
        public string Wait { get; private set; }
        public bool WaitVisible { get; private set; }
        public string EarlyLate { get; private set; }
        public Color EarlyLateColor { get; private set; }
        public bool EarlyLateVisible { get; private set; }
        public string InStatus { get; private set; }
        public bool InStatusTimeVisible { get; private set; }
        public bool ShowDetailedInfo { get; private set; }
        public string ApptNotes { get; private set; }
        public bool ApptNotesVisible { get; private set; }
        public string GpsNotes { get; private set; }
        public bool GpsNotesVisible { get; private set; }
        public bool ExpandVisible { get; private set; }

        /// <summary>
        /// This is set after construction, so unlike the values above it notifies bound views.
        /// </summary>
        public byte[] ThumbImage
        {
            get { return thumb_image; }
            set { thumb_image = value; OnPropertyChanged("ThumbImage"); }
        }

        public bool ShowExtraVisible
        {
            get { return show_extra; }
            set { show_extra = value; OnPropertyChanged("ShowExtraVisible"); }
        }
    }
}
