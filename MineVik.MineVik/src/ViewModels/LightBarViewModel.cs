/*
 * Builds the light bar tiles for the chosen location and hands them to the page through an event.
 * Reload runs when the base class picks a location, on each timer tick and on resume. It fetches
 * the chairs, turns each into a LightBarChairItem shaped by the cached settings, and raises
 * CreateColumnChairs or CreateChairs depending on the column count. The settings live in the
 * server-scoped cache as a list of strings in enum order; they are read once and replaced by
 * SetLightBarSettings, which reloads. The status update pages are prepared from the last fetched
 * chairs, so SetupLightBarStatusUpdatePage must run before SetupPatientGpsUpdatePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Core;
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.Utility;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using ScheduleData = MineVik.Data.Schedule.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// The chair light bar of one location: a tile per chair with its patient, status colour, flash
    /// and the time in the chair, in one or two columns as the light bar settings say.
    /// </summary>
    public class LightBarViewModel : GpsLightBarViewModel
    {
        const string SettingsKey = "LightBarSettings";
        List<LightBarChair> chairs = new List<LightBarChair>();
        Dictionary<LightBarSettings, string> settings;
        bool refreshing;

        public event EventHandler<ContentEventArgs> CreateChairs, CreateColumnChairs;

        public LightBarViewModel(LightBarGpsDataShare shared_data) : base(shared_data)
        {
        }

        protected override void Reload()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    // The fetched chairs replace the stored list that
                    // SetupLightBarStatusUpdatePage searches. A null reply gives an empty list and
                    // an event with no items.
                    chairs = ScheduleData.GetLightBarChairs(Program.GetOcean(), location.ID) ?? new List<LightBarChair>();
                    var items = chairs.Select(MakeItem).ToList();
                    // More than one column goes to CreateColumnChairs, so a page must handle both
                    // events to show tiles in either layout.
                    var handler = NumColumns > 1 ? CreateColumnChairs : CreateChairs;
                    if (handler != null)
                        handler(this, new ContentEventArgs { Content = items });
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                // Placed after the try block, so the busy and refreshing flags clear both on
                // success and after a handled failure.
                IsContentBusy = false;
                RefreshingChairs = false;
            });
        }

        LightBarChairItem MakeItem(LightBarChair c)
        {
            // Settings are read from the cache only for the first chair; later calls reuse the
            // stored dictionary.
            var s = GetLightBarSettings();
            var appt = c.Appointment;
            // A chair without a status is light gray, and the text colour is picked to contrast
            // with whichever colour is used.
            var color = c.Status != null ? ToColor(c.Color) : Color.LightGray;
            var item = new LightBarChairItem
            {
                Id = c.Chair.Id,
                ChairName = c.Chair.Name,
                FontSize = 16,
                IsEmpty = appt == null,
                ChairColor = color,
                TextColor = Utilities.GetContrastingColor(color),
                Flashing = c.Flash,
                ProgressColor = Color.FromHex(Colors.progress_bar_color)
            };
            // An empty chair keeps just its name, colour, flash and progress colour, with no text,
            // timer or progress.
            if (appt == null)
                return item;
            item.PatientId = appt.Patient.Id;
            item.PatientName = appt.Patient.Name;
            item.AptId = appt.Id;
            item.AptDate = appt.ScheduledStartTime.ToLocalTime();
            item.SpecialtyColor = ToColor(appt.Specialty.Color);
            // Settings hold strings, so a switch is on only when it equals "True" exactly.
            item.AppointmentTypeColor = s[LightBarSettings.ShowApptTypeColor] == bool.TrueString ? ToColor(appt.Type.Color) : Color.Transparent;
            var lines = new List<string>();
            if (s[LightBarSettings.ShowPatientName] == bool.TrueString) lines.Add(appt.Patient.Name);
            if (s[LightBarSettings.ShowPatientID] == bool.TrueString) lines.Add(appt.Patient.OtherId);
            if (s[LightBarSettings.ShowApptTypeCode] == bool.TrueString) lines.Add(appt.Type.Code);
            if (s[LightBarSettings.ShowAssistantInitials] == bool.TrueString && c.Assistant != null) lines.Add(c.Assistant.Initials);
            // A default InChairTime counts as not seated and gives 0 minutes, so neither a timer
            // line nor progress appears.
            double in_chair = appt.InChairTime == default(DateTime) ? 0 : (DateTime.UtcNow - appt.InChairTime).TotalMinutes;
            if (s[LightBarSettings.ShowTimers] == bool.TrueString && in_chair > 0) lines.Add((int)in_chair + " " + Strings.min);
            // Blank entries, such as a missing patient ID, are dropped so no empty rows show.
            item.Text = string.Join("\n", lines.Where(x => !string.IsNullOrEmpty(x)));
            // Example: a 30-minute appointment seated 12.7 minutes ago shows "12" plus the minutes
            // string, progress 12.7 / 30 (about 0.42) and a background of (int)17.3 = "17". After
            // 45 minutes, progress caps at 1 and the background at "0". A zero-length appointment
            // gets progress 0 and no background.
            item.Progress = appt.Minutes > 0 ? Math.Min(1, in_chair / appt.Minutes) : 0;
            if (s[LightBarSettings.PriorityBackground] == bool.TrueString && c.PriorityNumber > 0)
                item.Priority = c.PriorityNumber.ToString();
            if (s[LightBarSettings.MinutesRemainingBackground] == bool.TrueString && appt.Minutes > 0)
                item.Background = Math.Max(0, (int)(appt.Minutes - in_chair)).ToString();
            return item;
        }

        public void RefreshChairs()
        {
            // Reload clears this flag once the load ends.
            RefreshingChairs = true;
            Reload();
        }

        public bool RefreshingChairs
        {
            get { return refreshing; }
            set { refreshing = value; OnPropertyChanged("RefreshingChairs"); }
        }

        #region Settings
        /// <summary>
        /// The settings as strings ("True"/"False", the column count for ColumnsDisplayed), kept in
        /// the cache in enum order. Everything is shown in one column until saved otherwise.
        /// </summary>
        public Dictionary<LightBarSettings, string> GetLightBarSettings()
        {
            if (settings == null)
            {
                var saved = Program.GetOceanCache().GetData<List<string>>(FileCache.CacheScope.Server, SettingsKey);
                // Each setting reads the cached value at its enum position, so the enum values
                // must run 0, 1, 2 in order. Settings past the end of the saved list take
                // defaults: "1" for ColumnsDisplayed, "False" for MinutesRemainingBackground and
                // "True" for the rest.
                settings = ((LightBarSettings[])Enum.GetValues(typeof(LightBarSettings))).ToDictionary(k => k,
                    k => (int)k < saved.Count ? saved[(int)k] : k == LightBarSettings.ColumnsDisplayed ? "1" : k == LightBarSettings.MinutesRemainingBackground ? bool.FalseString : bool.TrueString);
            }
            return settings;
        }

        public void SetLightBarSettings(Dictionary<LightBarSettings, string> new_settings)
        {
            // A copy is kept so later edits to the caller's dictionary do not change the settings
            // in use.
            settings = new Dictionary<LightBarSettings, string>(new_settings);
            // Values are stored sorted by key to match the positional read. A key missing from
            // new_settings shifts later values down one place when they are read back.
            Program.GetOceanCache().SetData(FileCache.CacheScope.Server, SettingsKey, settings.OrderBy(x => x.Key).Select(x => x.Value).ToList());
            OnPropertyChanged("NumColumns");
            // Without a chosen location there is nothing to reload, and the new settings apply on
            // the next Reload.
            if (location != null)
                Reload();
        }

        /// <summary>
        /// Throws when the stored ColumnsDisplayed string is not a whole number.
        /// </summary>
        public int NumColumns { get { return int.Parse(GetLightBarSettings()[LightBarSettings.ColumnsDisplayed]); } }
        public bool LoadEnabled { get { return true; } }
        public double LoadOpacity { get { return 1; } }
        #endregion

        public void SetupLightBarStatusUpdatePage(Guid chair_id)
        {
            var c = chairs.Find(x => x.Chair.Id == chair_id);
            // With no matching chair or an empty chair, PatientId is Guid.Empty in braces and
            // PatientName is empty. SetupChairStatuses then receives a null chair or one without a
            // patient.
            PatientId = (c != null && c.Appointment != null ? c.Appointment.Patient.Id : Guid.Empty).ToString("B");
            PatientName = c != null && c.Appointment != null ? c.Appointment.Patient.Name : string.Empty;
            SetupChairStatuses(c);
        }

        /// <summary>
        /// GPS step opened from a chair: all statuses can be chosen.
        /// </summary>
        public void SetupPatientGpsUpdatePage()
        {
            // Guid.Empty matches no status, so nothing is outlined. FindIndex yields -1, so
            // IsPreviousStatus is false for every item, and GenerateConfirm shows no description.
            // The patient fields come from the last SetupLightBarStatusUpdatePage call.
            SetupGpsStatuses(Guid.Empty, PatientName, PatientId);
        }
    }
}
