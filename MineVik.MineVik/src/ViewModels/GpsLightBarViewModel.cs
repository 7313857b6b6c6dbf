/*
 * Keeps the chosen location and the periodic refresh that the GPS board and the light bar share,
 * and drives the status pickers for one appointment or one chair. The constructor either reuses
 * the locations handed over in a LightBarGpsDataShare or fetches the employee's locations. A
 * location is then set by a single result, by LocationSelected or from the share. Setting one
 * calls the subclass's Reload and starts the 30-second timer, which AppSleep stops and AppResume
 * restarts. The Setup methods fill the picker lists before a picker page opens, and the Selected
 * and Update methods send the choice and then call Reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.GPS;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Utils;
using MineVik.Utility;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using GpsData = MineVik.Data.GPS.DataFactory;
using ScheduleData = MineVik.Data.Schedule.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// What the patient GPS board and the chair light bar share: the location choice, a refresh
    /// every 30 seconds while shown, and the pages that change an appointment's GPS status or a
    /// chair's light bar status.
    /// </summary>
    public abstract class GpsLightBarViewModel : BaseViewModel
    {
        protected List<Location> locations = new List<Location>();
        protected Location location;
        protected List<GpsStatus> gps_statuses = new List<GpsStatus>();
        protected LightBarChair chair;
        Guid current_gps_status;
        LightBarStatusItem chair_status;
        readonly Timer refresh_timer;
        bool flash;

        public event EventHandler<EventArgs> LocationsLoaded;
        public event EventHandler<ContentEventArgs> UpdatedGpsAppt, UpdatedChair;

        protected GpsLightBarViewModel(LightBarGpsDataShare shared_data)
        {
            // The tick skips the reload while no location is chosen or a load is still busy. The
            // callback starts the timer again itself, so refreshes keep coming until AppSleep
            // stops it.
            refresh_timer = new Timer(TimeSpan.FromSeconds(30), () =>
            {
                if (location != null && !IsContentBusy)
                    Reload();
                refresh_timer.Start();
            });
            // Reusing the shared list and location skips the locations fetch. A share without a
            // Location falls through to a fresh fetch.
            if (shared_data != null && shared_data.Location != null)
            {
                locations = shared_data.Locations;
                SetLocation(shared_data.Location);
                return;
            }
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading_locations;
            Data.Employees.DataFactory.GetEmployeeLocationsAsync(Program.GetOcean(), Data.Security.DataFactory.AuthenticatedEmpID, ar =>
            {
                IsContentBusy = false;
                // A null result counts as no locations, which leaves ShowLocBtn false and no
                // location set.
                locations = (ar != null && ar.Result != null) ? ar.Result : new List<Location>();
                OnPropertyChanged("ShowLocBtn");
                // With exactly one location it is chosen at once. With zero or several, the page
                // is told through LocationsLoaded so it can offer the choice.
                if (locations.Count == 1)
                    SetLocation(locations[0]);
                else if (LocationsLoaded != null)
                    LocationsLoaded(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Loads the page's data for the chosen location.
        /// </summary>
        protected abstract void Reload();

        public List<Location> LocationList { get { return locations; } }

        public void LocationSelected(string id)
        {
            // First throws InvalidOperationException when no location has this ID, so id must come
            // from LocationList.
            SetLocation(locations.First(x => x.ID == id));
        }

        void SetLocation(Location l)
        {
            location = l;
            // Only the first character is kept, so "North" gives "N". A null or empty name gives
            // an empty initial.
            LocationInitial = string.IsNullOrEmpty(l.Name) ? string.Empty : l.Name.Substring(0, 1);
            foreach (var name in new[] { "LocationInitial", "ShowLocBtn" })
                OnPropertyChanged(name);
            // Reload runs here so the page fills right away instead of waiting 30 seconds for the
            // first tick.
            Reload();
            refresh_timer.Start();
        }

        /// <summary>
        /// Needs a chosen location whose ID parses as a Guid, since Guid.Parse throws otherwise.
        /// </summary>
        protected List<Guid> LocationIds { get { return new List<Guid> { Guid.Parse(location.ID) }; } }

        public LightBarGpsDataShare GetSharedData()
        {
            return new LightBarGpsDataShare { Locations = locations, Location = location };
        }

        public void AppResume()
        {
            // Before any location is chosen there is nothing to reload, and the timer stays
            // stopped.
            if (location != null)
            {
                Reload();
                refresh_timer.Start();
            }
        }

        public void AppSleep()
        {
            refresh_timer.Stop();
        }

        public string LocationInitial { get; protected set; }
        public Color LocationInitialColor { get { return Color.FromHex(Colors.primary); } }
        public Color LocationHeaderColor { get { return Color.White; } }
        public Color LocationStrokeColor { get { return Color.White; } }
        /// <summary>
        /// The location button shows only when there is more than one location to pick from.
        /// </summary>
        public bool ShowLocBtn { get { return locations.Count > 1; } }

        protected static Color ToColor(DataModel.Schedule.Color c)
        {
            return Color.FromRgba(c.R, c.G, c.B, c.A);
        }

        #region GPS status of one appointment
        protected void SetupGpsStatuses(Guid current, string patient_name, string patient_id)
        {
            current_gps_status = current;
            PatientName = patient_name;
            PatientId = patient_id;
            // Statuses are fetched on the first call and reused afterwards. An empty result leaves
            // the list empty, so the next call fetches again.
            if (gps_statuses.Count == 0)
                gps_statuses = GpsData.GetGpsStatuses(Program.GetOcean()) ?? new List<GpsStatus>();
            // Only usable statuses are offered, in Index order. The current one gets a stroke
            // width of 3 to mark it and the rest get 0.
            PatientGPSStatusItems = gps_statuses.Where(s => s.CanUse).OrderBy(s => s.Index).Select(s => new PatientGPSStatusItem
            {
                Id = s.Id,
                IsSeated = s.IsSeated,
                Description = s.Description,
                BackgroundColor = ToColor(s.Color),
                ForegroundColor = Utilities.GetContrastingColor(ToColor(s.Color)),
                StrokeWidth = s.Id == current ? 3 : 0
            }).ToList();
        }

        /// <summary>In "B" format: the update pages open TreatmentCardPage(string, string) with it.</summary>
        public string PatientId { get; protected set; }
        public string PatientName { get; protected set; }
        public List<PatientGPSStatusItem> PatientGPSStatusItems { get; protected set; }

        public bool IsCurrentStatus(PatientGPSStatusItem status)
        {
            return status.Id == current_gps_status;
        }

        /// <summary>
        /// A status before the appointment's current one in the board's order.
        /// </summary>
        public bool IsPreviousStatus(PatientGPSStatusItem status)
        {
            // Example: with items A, B, C and B current, the current index is 1, so A is previous
            // and B and C are not. When the current status is not in the list, FindIndex gives -1
            // and no item is previous. status should be an item of this list, because an item not
            // found gives IndexOf -1, which counts as previous.
            int current = PatientGPSStatusItems.FindIndex(x => x.Id == current_gps_status);
            return current >= 0 && PatientGPSStatusItems.IndexOf(status) < current;
        }

        public string GenerateConfirm()
        {
            var current = PatientGPSStatusItems.Find(x => x.Id == current_gps_status);
            // When the current status is not among the items, the text ends with an empty
            // description after the colon.
            return Strings.status + ": " + (current == null ? string.Empty : current.Description);
        }

        /// <summary>
        /// delete_history drops the status history recorded after the new status.
        /// </summary>
        public void SelectedGpsStatus(PatientGPSStatusItem status, Guid apt_id, bool delete_history)
        {
            IsContentBusy = true;
            GpsData.PutAppointmentGpsStatusAsync(Program.GetOcean(), apt_id, status.Id, delete_history, ar =>
            {
                IsContentBusy = false;
                // The local current status moves only on success. UpdatedGpsAppt always fires with
                // the bool outcome, and the data is reloaded either way. The stroke widths in
                // PatientGPSStatusItems are not rebuilt here.
                bool ok = ar != null && ar.Result;
                if (ok)
                    current_gps_status = status.Id;
                if (UpdatedGpsAppt != null)
                    UpdatedGpsAppt(this, new ContentEventArgs { Content = ok });
                Reload();
            });
        }
        #endregion

        #region Light bar status of one chair
        protected void SetupChairStatuses(LightBarChair lightbar_chair)
        {
            chair = lightbar_chair;
            // chair may be null, in which case flash is off, no status is marked and chair_status
            // ends up null.
            FlashOnLightbar = chair != null && chair.Flash;
            // Unlike the GPS statuses, these are fetched on every call.
            var statuses = ScheduleData.GetLightBarStatuses(Program.GetOcean()) ?? new List<LightBarStatus>();
            LightBarStatusItems = statuses.Select(s => new LightBarStatusItem
            {
                Id = s.Id,
                Color = ToColor(s.Color),
                Description = s.Description,
                StrokeWidth = chair != null && chair.Status != null && chair.Status.Id == s.Id ? 3 : 0
            }).ToList();
            // Preselects the chair's current status so UpdateChairStatus can send a flash change
            // on its own. It stays null when the chair has no status or its status is not in the
            // list.
            chair_status = LightBarStatusItems.Find(x => x.StrokeWidth > 0);
        }

        public List<LightBarStatusItem> LightBarStatusItems { get; protected set; }

        public bool FlashOnLightbar
        {
            get { return flash; }
            // Raises the change even when the value is unchanged.
            set { flash = value; OnPropertyChanged("FlashOnLightbar"); }
        }

        public bool IsCurrentStatus(LightBarStatusItem status)
        {
            return chair != null && chair.Status != null && chair.Status.Id == status.Id;
        }

        public void SelectedChairStatus(LightBarStatusItem status)
        {
            // Only records the choice; nothing is sent until UpdateChairStatus.
            chair_status = status;
        }

        public void UpdateChairStatus()
        {
            // Without a chair or a chosen status there is nothing to send, and no event is raised.
            if (chair == null || chair_status == null)
                return;
            IsContentBusy = true;
            var update = new LightBarChairUpdate { ChairId = chair.Chair.Id, LightBarStatusId = chair_status.Id, Flash = FlashOnLightbar };
            ScheduleData.PutLightBarChairAsync(Program.GetOcean(), update, ar =>
            {
                IsContentBusy = false;
                if (UpdatedChair != null)
                    UpdatedChair(this, new ContentEventArgs { Content = ar != null && ar.Result != null && ar.Result.Result });
                Reload();
            });
        }
        #endregion
    }
}
