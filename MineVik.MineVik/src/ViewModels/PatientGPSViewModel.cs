/*
 * Drives a patient GPS board. Reload fetches the usable GPS statuses and their appointment counts
 * for LocationIds on a worker thread. It then builds one status tab and one carousel page per
 * status on the main thread and reselects the remembered tab. StatusSelected fills one page's list
 * with the appointments in that status; pull-to-refresh and the settings refresh both go through
 * it. The update flow needs SetupPatientGpsUpdatePage first, which stores the tapped row in
 * current_item; SelectedGpsStatus and RevertGpsStatus then act on that row, and the light bar
 * methods handle the chair step after seating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MineVik.Data.Core;
using MineVik.DataModel.GPS;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.Utility;
using Xamarin.Forms;
using GpsData = MineVik.Data.GPS.DataFactory;
using ScheduleData = MineVik.Data.Schedule.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// The patient GPS board of one location: a tab per GPS status with its appointment count and a
    /// list of the appointments in that status.
    /// </summary>
    public class PatientGPSViewModel : GpsLightBarViewModel
    {
        /// <summary>
        /// Tab last passed to StatusSelected; Reload clamps it so that a shorter status list still
        /// yields a valid tab.
        /// </summary>
        int selected_index;
        GpsAppointmentItem current_item;
        /// <summary>
        /// Status the current row had before SelectedGpsStatus changed it; Guid.Empty until then,
        /// which makes RevertGpsStatus do nothing.
        /// </summary>
        Guid previous_status;

        public event EventHandler<ContentEventArgs> GpsStatusesLoaded;

        public PatientGPSViewModel(LightBarGpsDataShare shared_data) : base(shared_data)
        {
        }

        protected override void Reload()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // The fetches run off the UI thread, and the resulting lists are handed to the view
            // only inside BeginInvokeOnMainThread.
            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    // Only statuses with CanUse are kept, in Index order, and a null reply counts
                    // as no statuses; InSeatedStatus searches this same list.
                    gps_statuses = (GpsData.GetGpsStatuses(Program.GetOcean()) ?? new List<GpsStatus>()).Where(s => s.CanUse).OrderBy(s => s.Index).ToList();
                    // A status may have several count rows, which are summed per Id below; a
                    // status with no row gets 0.
                    var counts = GpsData.PostGpsStatusApptCounts(Program.GetOcean(), LocationIds) ?? new List<GpsStatusApptCount>();
                    var statuses = gps_statuses.Select(s => new PatientGPSStatusItem
                    {
                        Id = s.Id,
                        IsSeated = s.IsSeated,
                        Description = s.Description,
                        Count = counts.Where(c => c.GpsStatusId == s.Id).Sum(c => c.ApptCount),
                        BackgroundColor = ToColor(s.Color)
                    }).ToList();
                    // Clamp to the last tab: with 3 statuses and selected_index 5 it becomes 2,
                    // and with no statuses Math.Max(0, -1) gives 0.
                    selected_index = Math.Min(selected_index, Math.Max(0, statuses.Count - 1));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GpsStatuses = statuses;
                        // Each page starts with an empty collection that StatusSelected fills
                        // later, and its Index matches its tab position.
                        CarouselItems = statuses.Select((s, i) => new PatientGPSPageItem
                        {
                            Id = s.Id,
                            Index = i,
                            VM = this,
                            NoItemsText = Strings.no_results,
                            ItemsSource = new ObservableCollection<GpsAppointmentItem>()
                        }).ToList();
                        OnPropertyChanged("CarouselItems");
                        IsContentBusy = false;
                        // Listeners are told which tab to show first, then that tab's appointments
                        // are loaded.
                        if (GpsStatusesLoaded != null)
                            GpsStatusesLoaded(this, new ContentEventArgs { Content = selected_index });
                        if (CarouselItems.Count > 0)
                            StatusSelected(selected_index);
                    });
                }
                catch (Exception ex)
                {
                    IsContentBusy = false;
                    ExceptionHandler.HandleException(ex, true);
                }
            });
        }

        public List<PatientGPSStatusItem> GpsStatuses { get; protected set; }
        public List<PatientGPSPageItem> CarouselItems { get; protected set; } = new List<PatientGPSPageItem>();

        /// <summary>
        /// Loads the appointments of the status at index.
        /// </summary>
        public void StatusSelected(int index)
        {
            // Out-of-range indexes are ignored, including the -1 that PullToRefresh passes for a
            // status id not on the board.
            if (index < 0 || index >= CarouselItems.Count)
                return;
            selected_index = index;
            var page = CarouselItems[index];
            // The spinner stays on until the list has been filled on the main thread.
            page.IsRefreshing = true;
            ThreadPool.QueueUserWorkItem(() =>
            {
                var appts = GpsData.PostGpsStatusAppointments(Program.GetOcean(), page.Id, LocationIds) ?? new List<GpsAppointment>();
                // Options are read again on every call, so a changed setting applies on the next
                // selection; RefreshApptsItems relies on this.
                var options = GpsOptions();
                var items = appts.Select(a => new GpsAppointmentItem(a, options)).ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The page keeps its ObservableCollection and only clears and refills it, so a
                    // view bound to ItemsSource sees the new rows.
                    page.ItemsSource.Clear();
                    foreach (var item in items)
                        page.ItemsSource.Add(item);
                    page.ShowList = items.Count > 0;
                    page.IsRefreshing = false;
                });
                // Thumbnails are fetched after the rows have been handed to the main thread, one
                // 48x48 patient image per row, each assigned to its item as it arrives.
                if (options.Contains(enumGpsPageItem.PatientProfImage))
                    foreach (var item in items)
                        item.ThumbImage = Data.Images.DataFactory.GetEntityDefaultImage(Program.GetOcean(), item.EntityID, DataModel.Core.enumEntityType.Patient, 48, 48);
            });
        }

        public void PullToRefresh(Guid status_id)
        {
            StatusSelected(CarouselItems.FindIndex(x => x.Id == status_id));
        }

        /// <summary>
        /// After the GPS settings were saved: the rows are built again with the details chosen.
        /// </summary>
        public void RefreshApptsItems()
        {
            StatusSelected(selected_index);
        }

        /// <summary>
        /// The details switched on in the GPS settings (all when none were saved).
        /// </summary>
        static HashSet<enumGpsPageItem> GpsOptions()
        {
            // Saved options are kept encrypted in the server-scope cache under the key
            // "GpsPageItems".
            var cached = Program.GetOceanCache().GetEncryptedTempData<ObservableCollection<GpsCachedOption>>(FileCache.CacheScope.Server, "GpsPageItems");
            // An empty cached list means nothing was saved, so every detail is shown; a saved list
            // with nothing selected gives an empty set instead.
            if (cached.Count == 0)
                return new HashSet<enumGpsPageItem>((enumGpsPageItem[])Enum.GetValues(typeof(enumGpsPageItem)));
            return new HashSet<enumGpsPageItem>(cached.Where(x => x.Selected).Select(x => x.Type));
        }

        public bool InSeatedStatus(Guid gps_status_id)
        {
            // True only for a status from the last Reload's usable list that is flagged IsSeated;
            // an unknown id gives false.
            return gps_statuses.Any(s => s.Id == gps_status_id && s.IsSeated);
        }

        public void SetupPatientGpsUpdatePage(GpsAppointmentItem item)
        {
            // This must run before SelectedGpsStatus and RevertGpsStatus, which both read
            // current_item.
            current_item = item;
            // EntityID must parse as a Guid; it is passed on in the braced "B" format.
            SetupGpsStatuses(item.GpsStatusID, item.PatientName, Guid.Parse(item.EntityID).ToString("B"));
        }

        public void SelectedGpsStatus(PatientGPSStatusItem status, bool delete_history)
        {
            // Taken from the row as it was loaded, before the new status is sent, so that
            // RevertGpsStatus can restore it.
            previous_status = current_item.GpsStatusID;
            SelectedGpsStatus(status, current_item.AptID, delete_history);
        }

        /// <summary>
        /// Puts the appointment back into the status it had before the last change, when the user
        /// leaves the light bar step without choosing.
        /// </summary>
        public void RevertGpsStatus()
        {
            // Once the old status has been stored, the callback reloads the board so that counts
            // and lists show it.
            if (current_item != null && previous_status != Guid.Empty)
                GpsData.PutAppointmentGpsStatusAsync(Program.GetOcean(), current_item.AptID, previous_status, false, ar => Reload());
        }

        /// <summary>
        /// The light bar step after seating: the chair holding this appointment.
        /// </summary>
        public void SetupLightBarStatusUpdatePage(Guid apt_id)
        {
            // A null reply counts as no chairs; if no chair holds apt_id, Find gives null and
            // SetupChairStatuses receives that null.
            var chairs = ScheduleData.GetLightBarChairs(Program.GetOcean(), location.ID) ?? new List<DataModel.Schedule.LightBarChair>();
            SetupChairStatuses(chairs.Find(c => c.Appointment != null && c.Appointment.Id == apt_id));
        }

        public void UpdateLightBarStatus(LightBarStatusItem status, GpsAppointmentItem item)
        {
            // The status is chosen first so that UpdateChairStatus sends it.
            SelectedChairStatus(status);
            UpdateChairStatus();
        }
    }
}
