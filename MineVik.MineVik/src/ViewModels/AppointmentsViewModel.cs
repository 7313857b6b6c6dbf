/*
 * Loads a patient's appointments through an asynchronous data factory call and exposes them as
 * bindable rows with a total-count caption. The constructor starts the load. The callback turns
 * each IAppointment into an AppointmentItem, keeps the items in a private list and copies that
 * list into the observable collection. SortCommand re-sorts the private list by start time and
 * republishes it, switching between ascending and descending on each run. The callback resets that
 * switch, so the first sort after a load is ascending.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Core;
using MineVik.DataModel.Core.Patients;
using MineVik.DataModel.Core.Schedule;
using MineVik.DataModel.Schedule;
using MineVik.DataModel;
using MineVik.DataModel.Financial;
using MineVik.DataModel.Core.Financial;
using MineVik.MobileShared.Models;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MineVik.DataModel.Entities;
using MineVik.DataModel.Settings;
using MineVik.DataModel.Core.Entities;
using Newtonsoft.Json;
using System.Net.Http;

namespace MineVik.MineVik.ViewModels
{
	public class AppointmentsViewModel:BaseViewModel
	{
		private string total_apps;
		/// <summary>
		/// Master copy of the loaded rows. Sorting works on this list and then copies it into
		/// AppointmentList, so the observable collection is never sorted in place.
		/// </summary>
		private List<AppointmentItem> app_list;
		private ObservableRangeCollection<AppointmentItem> app_obs;

		public AppointmentsViewModel (string entity_id)
		{
			app_list = new List<AppointmentItem> ();
			AppointmentList = new ObservableRangeCollection<AppointmentItem> ();

			SetupAppointments(entity_id);

			// Each run clears AppointmentList, sorts app_list in the direction given by sorted,
			// refills the collection and flips the flag. The first run sorts ascending by
			// DateTime, the second descending, and so on. The work is posted to the main thread.
			SortCommand = new Command (parameter => {
				
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
					
					AppointmentList.Clear();
					
					if(!sorted){
					app_list.Sort(delegate(AppointmentItem x, AppointmentItem y){
						return DateTime.Compare(x.DateTime, y.DateTime);
					});
						AppointmentList.AddRange(app_list);	
					} else {
						
						app_list.Sort(delegate(AppointmentItem x, AppointmentItem y){
							// Arguments swapped relative to the ascending branch, so the latest
							// appointment comes first.
							return DateTime.Compare(y.DateTime, x.DateTime);
						});
						AppointmentList.AddRange(app_list);
					}
					
					sorted = !sorted;					
				});
			});
		}

		public ICommand SortCommand{ protected set; get;}
		/// <summary>
		/// False means the next SortCommand run sorts ascending.
		/// </summary>
		private bool sorted =false;

		void SetupAppointments(string entity_id)
        {
            // Only the success path of the callback clears this flag. A null result or an
            // exception leaves the busy indicator on.
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
            global::MineVik.Data.Schedule.DataFactory.GetPatientAppointmentsAsync(Program.GetOcean(), entity_id, LoadAppointmentsCallback, null);
        }

        void LoadAppointmentsCallback(global::MineVik.Data.Core.Ocean.IOceanAsyncResult<List<IAppointment>> ar)
        {
            try
            {
                if (ar != null)
                {
                    List<IAppointment> apps = ar.Result;
                    // Resets the direction so the first sort after a reload is ascending.
                    sorted = false;

                    // The caption is the localized prefix followed by the count, so 12
                    // appointments gives the prefix plus "12".
                    TotalApps = Resources.Strings.total_appts + apps.Count.ToString();


                    app_list.Clear();

                    foreach (IAppointment appointment in apps)
                    {

                        // DateText puts the short date and the formatted time on two lines. The
                        // type text colour is computed to contrast with the type background
                        // colour.
                        AppointmentItem item = new AppointmentItem()
                        {
                            DateTime = appointment.StartDateTime,
                            DateText = appointment.Date.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + "\r\n" + appointment.TimeFormatted,
                            Mins = appointment.Minutes.ToString(),
                            Type = appointment.Type.Code,
                            TypeColor = Utilities.ToColor(appointment.Type.BackColor),
                            TypeTextColor = Utilities.GetContrastingColor(Utilities.ToColor(appointment.Type.BackColor)),
                            Location = appointment.LocationCode,
                            Orthodontist = appointment.Orthodontist,
                            Assistant = appointment.Assistant,
                            Status = Program.LineTranslator(appointment.Status.Description),
                            StatusColor = Utilities.ToColor(appointment.Status.ForeColor),
                            PatSpecialty = appointment.PatSpecialty
                        };
                        app_list.Add(item);
                    }

                    // Refilled directly here rather than through the main-thread dispatch that
                    // SortCommand uses.
                    AppointmentList.Clear();
                    AppointmentList.AddRange(app_list);

                    IsContentBusy = false;
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, true);
            }
        }

		//  Observables

		//AppointmentList
		public ObservableRangeCollection<AppointmentItem> AppointmentList{
			get {  return app_obs;}
			protected set {
				if (app_obs != value) {
					app_obs = value;
					OnPropertyChanged ("AppointmentList");
				}
			}
		}

		//TotalApps
		public string TotalApps{
			get {  return total_apps;}
			protected set {
				if (total_apps != value) {
					total_apps = value;
					OnPropertyChanged ("TotalApps");
				}
			}
		}
	}
}
