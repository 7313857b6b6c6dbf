/*
 * Shows one location's schedule for one day: it loads that day's notes, then its appointments, and
 * turns them into per-type summaries, a patient count and three carousel pages. The constructor
 * takes the location from the selected layout and starts GetLists. GetLists raises a generation
 * counter and requests the notes, DayNotesLoaded fills the notes and requests the appointments,
 * and AppointmentsLoaded fills the appointment and summary lists before UpdateLists rebuilds the
 * carousel. The date, location and summary commands change shared state and re-run this chain or
 * filter the loaded appointments, and callbacks from an older load are dropped by comparing
 * generations.
 */
using MineVik.Data;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Patients;
using MineVik.Data.Schedule;
using MineVik.DataModel;
using MineVik.DataModel.Core.Schedule;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Schedule;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using MineVik.VoiceCommand;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using DataFactory = MineVik.Data.Schedule.DataFactory;
using DataModelFactory = MineVik.DataModel.Schedule.DataModelFactory;
using ILayout = MineVik.DataModel.Core.Schedule.ILayout;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Holds one day's data for the location in _Location_Selection; all list updates that feed the
    /// UI are posted to the main thread.
    /// </summary>
    public class DayViewModel : BaseViewModel
    {
        /// <summary>
        /// Entity List for Appointments
        /// </summary>
        /// <value>Entity List</value>
        public List<EntityListItem> ApptEntityList { get; protected set; }
        /// <summary>
        /// Entity List for Summary List
        /// </summary>
        /// <value>Entity List</value>
        public List<EntityListItem> SummaryEntityList { get; protected set; }

        /// <summary>
        /// Backing text for PatientCount: a label followed by the number of distinct patient GUIDs
        /// among the day's appointments.
        /// </summary>
        private String patient_count;
        /// <summary>
        /// The day being shown; the commands move it and every load reads it when building its
        /// requests.
        /// </summary>
        private DateTime date;

        private List<Location> _Location_List;
        /// <summary>
        /// The current location; its ID keys both the notes request and the appointments request.
        /// </summary>
        private Location _Location_Selection;

        private String date_text;
        private ObservableRangeCollection<IDayNote> note_list;
        private ObservableRangeCollection<Appointment> day_list;
        public ObservableRangeCollection<AppointmentTypeSummary> SummaryList
        {
            get { return summary_list; }
        }

        /// <summary>
        /// Supplies the header color; UpdateLocation replaces it with the layout whose LocationID
        /// matches the chosen location.
        /// </summary>
        private ILayout _SelectedLayout;
        private List<ILayout> _Layouts;
        private String location_initial = null;
        private String location_string = null;
        private Color location_text_color;
        private Color location_header_color;

        /// <summary>
        /// Filter state written by FilterAppointments from the current day_list and
        /// selected_type_summary.
        /// </summary>
        private List<global::MineVik.DataModel.Schedule.Appointment> filtered_by_type;
        private AppointmentTypeSummary selected_type_summary;
        private String filtered_amount;
        private String filtered_selection;
        private int filtered_count;
        /// <summary>
        /// Raised once per GetLists call; each async callback compares its captured value with this
        /// one, and volatile keeps those reads from using a cached value.
        /// </summary>
        private volatile int load_generation;
        
        
        /// <summary>
        /// Raised after a non-null appointment result has been copied into day_list, before the
        /// summaries are rebuilt.
        /// </summary>
        public event EventHandler<EventArgs> DayChange;
        public int DayListCount { get {return day_list.Count;} }
        public DayViewModel(DateTime day, List<ILayout> layouts, ILayout selected_layout, List<Location> locations)
        {
            // Keeps only the calendar day, e.g. 14:30 on a given day becomes 00:00 of that day;
            // adding a zero TimeSpan leaves it unchanged.
            date = day.Date + new TimeSpan(0, 0, 0);
            _SelectedLayout = selected_layout;
            _Location_List = locations;
            _Layouts = layouts;
            carousel_items = new System.Collections.ObjectModel.ObservableCollection<DayContentItem>();
            _prof_img_loader = new ProfileThumbnailLoader();
            //Initialize collections
            day_list = new ObservableRangeCollection<Appointment>();

            summary_list = new ObservableRangeCollection<AppointmentTypeSummary>();
            note_list = new ObservableRangeCollection<IDayNote>();

            ApptEntityList = new List<EntityListItem>();
            SummaryEntityList = new List<EntityListItem>();

            // The first location is built from the layout, so selected_layout must be non-null and
            // its LocationID must be a valid location ID.
            _Location_Selection = new Location() { ID = _SelectedLayout.LocationID, Name = _SelectedLayout.Description };

            // Substring(0, 1) throws ArgumentOutOfRangeException if Description is empty, and
            // NullReferenceException if it is null.
            LocationInitial = _SelectedLayout.Description.Substring(0, 1);

            LocationString = _SelectedLayout.Description;
            LocationHeaderColor = _SelectedLayout.HeaderColor.ToColor();
            // Picks a color for the initial that contrasts with the header color.
            LocationInitialColor = LocationHeaderColor.GetContrastingColor();

            // The first load starts before the commands below exist, so nothing can trigger a
            // second load during construction.
            GetLists();

            // Stores the parameter as passed, without trimming the time of day, so the notes
            // window then starts at that time.
            this.UpdateDateCommand = new Command<DateTime>((parameter) =>
            {
                this.date = parameter;
                GetLists();
            });

            // Moves forward one day, keeping the time of day, and reloads.
            this.RightCommand = new Command(() =>
            {
                date = date.AddDays(1);
                GetLists();
            });
            this.LeftCommand = new Command(() =>
            {
                date = date.AddDays(-1);
                GetLists();
            });

            // Filters synchronously over whatever appointments are loaded now; it does not reload.
            this.SelectedSummaryCommand = new Command<AppointmentTypeSummary>((AppointmentTypeSummary summary_type) =>
            {
                selected_type_summary = summary_type;
                FilterAppointments();
            });

            this.LocationSelectedCommand = new Command<Location>((Location location) =>
            {
                // Picking the location that is already shown does nothing, so no needless reload
                // or header change happens.
                if (this._Location_Selection.ID != location.ID)
                {
                    UpdateLocation(location);
                }
            });

        }

        /// <summary>
        /// Gets the right command.
        /// </summary>
        /// <value>The right command.</value>
        public ICommand RightCommand { get; protected set; }

        /// <summary>
        /// Gets the left command.
        /// </summary>
        /// <value>The left command.</value>
        public ICommand LeftCommand { get; protected set; }
        /// <summary>
        /// Gets the update date command.
        /// </summary>
        /// <value>The update date command.</value>
        public ICommand UpdateDateCommand { get; protected set; }

        /// <summary>
        /// Gets the selected summary command.
        /// </summary>
        /// <value>The selected summary command.</value>
        public ICommand SelectedSummaryCommand { get; protected set; }
        /// <summary>
        /// Gets the location selected command.
        /// </summary>
        /// <value>The location selected command.</value>
        public ICommand LocationSelectedCommand { get; protected set; }

        /// <summary>
        /// Loads the day notes and appointments for the current date.
        /// </summary>
        private void GetLists()
        {
            // Shows the busy indicator until AppointmentsLoaded clears it.
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // Each call gets a new number; any later call makes this load's callbacks stale.
            int generation = ++load_generation;
            // The window runs from the day's start to one minute before the next day, e.g. 00:00
            // to 23:59.
            DataFactory.GetDayNotesAsync(Program.GetOcean(), _Location_Selection.ID, date, date.AddDays(1).AddMinutes(-1), (result) =>
            {
                // Drops notes that arrive after a newer load has started, so an old day's notes
                // cannot overwrite the current one's.
                if (generation == load_generation)
                {
                    DayNotesLoaded(result);
                }
            });
            // The heading updates at once, before any data arrives: weekday name, month name,
            // two-digit day and four-digit year.
            DateString = date.ToString("dddd, MMMM dd, yyyy");
		}

        /// <summary>
        /// Updates the lists.
        /// </summary>
        private void UpdateLists()
        {
            // Replaces the three pages in a fixed order: appointments, summary, notes; only the
            // first two get a reference to this view model.
            Device.BeginInvokeOnMainThread(() =>
            {
                CarouselItems.Clear();
                // ShowList is computed from the counts at the moment this runs, so an empty list
                // shows its "no items" text instead.
                CarouselItems.Add (new global::MineVik.MineVik.Models.DayContentItem() { ItemsSource = day_list, ShowList = day_list.Count > 0, NoItemsText = global::MineVik.MineVik.Resources.Strings.no_appointments ,VM = this });
                CarouselItems.Add(new global::MineVik.MineVik.Models.DayContentItem() { ItemsSource = summary_list, ShowList = summary_list.Count > 0, NoItemsText = global::MineVik.MineVik.Resources.Strings.no_summary ,VM = this});
                CarouselItems.Add(new global::MineVik.MineVik.Models.DayContentItem() { ItemsSource = note_list, ShowList = note_list.Count > 0, NoItemsText = global::MineVik.MineVik.Resources.Strings.no_notes });
            });
        }

        private void UpdateLocation(Location location)
        {
            // Every selectable location needs a layout with the same LocationID; otherwise Find
            // returns null and reading HeaderColor below throws.
            _SelectedLayout = _Layouts.Find(x => x.LocationID == location.ID);
            _Location_Selection = location;
            // Location.Name must be non-empty for Substring(0, 1).
            LocationInitial = location.Name.Substring(0, 1);
            LocationString = location.Name;
            LocationHeaderColor = _SelectedLayout.HeaderColor.ToColor();
            LocationInitialColor = LocationHeaderColor.GetContrastingColor();
            GetLists();
        }

        private void DayNotesLoaded(IOceanAsyncResult<List<IDayNote>> result)
        {
            try
            {
                // The notes list is cleared and refilled on the main thread; a null result or null
                // Result leaves it empty.
                Device.BeginInvokeOnMainThread(() =>
                {
                    note_list.Clear();
                    if (result != null)
                    {
                        if(result.Result !=null)
                        {
                            foreach (var note in result.Result)
                            {
                                note_list.Add(note);
                            }
                        }
                    }
                });
                // Captures the counter as it stands when the notes callback runs, so the
                // appointments request is checked against that value.
                int generation = load_generation;
                // Appointments are only requested after the notes have arrived, so the two loads
                // always run one after the other.
                DataFactory.GetAppointmentsForLocationAndDayAsync(Program.GetOcean(), _Location_Selection.ID, date, (appt_result) =>
                {
                    if (generation == load_generation)
                    {
                        AppointmentsLoaded(appt_result);
                    }
                }, null);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, true); }
        }

        private void AppointmentsLoaded(IOceanAsyncResult<List<IAppointment>> result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The entity list is always cleared, so a null result leaves it empty.
                    ApptEntityList.Clear();
                    if (result != null)
                    {
                        if (result.Result != null)
                        {
                            day_list.Clear();
                            foreach (var appt in result.Result)
                            {
                                // Formats the time in App.Locale, e.g. 9:05 AM under an English
                                // locale.
                                appt.TimeFormatted = appt.Time.ToString("h:mm tt", App.Locale);
                                // The cast throws InvalidCastException if the result holds an
                                // IAppointment that is not an Appointment.
                                day_list.Add((Appointment)appt);
                                String name = "";
                                // Uses PatientName when present; otherwise swaps an index name
                                // such as "Last,First" into "First Last".
                                if (!String.IsNullOrEmpty(appt.PatientName))
                                {
                                    name = appt.PatientName;
                                }
                                else
                                {
                                    String[] ind_name = appt.PatientIndexName.Split(',');
                                    // Only a name with exactly one comma is swapped; any other
                                    // shape leaves the name empty, and a space after the comma is
                                    // kept.
                                    if (ind_name.Length == 2)
                                    {
                                        name = ind_name[1] + " " + ind_name[0];
                                    }
                                }
                                ApptEntityList.Add(new EntityListItem()
                                {
                                    ID = appt.PatientID,
                                    Name = name
                                });
                            }
                            // DayChange fires on the main thread after day_list is filled but
                            // before the summaries and patient count are rebuilt.
                            OnDayChange();
                            // Starts loading profile thumbnails for the new appointments;
                            // OnDisappearing cancels it.
                            _prof_img_loader.Run(day_list);
                        }
                    }
                    // The summary is rebuilt from day_list on every load instead of being updated
                    // in place.
                    summary_list.Clear();

                    if (day_list.Count > 0)
                    {
                        //Group by and get summary
                        var appt_type_summary = new Dictionary<String, AppointmentTypeSummary>();

                        var patient_ids = new List<Guid>();

                        foreach (var appt in day_list)
                        {
                            // Groups by Type.Code with case-sensitive keys; the first appointment
                            // of each code supplies the summary's Type.
                            if (!appt_type_summary.ContainsKey(appt.Type.Code))
                            {
                                AppointmentTypeSummary summary = DataModelFactory.GetAppointmentTypeSummary() as AppointmentTypeSummary;
                                summary.Type = appt.Type;
                                summary.Count = 1;
                                appt_type_summary.Add(appt.Type.Code, summary);
                            }
                            else
                            {
                                appt_type_summary[appt.Type.Code].Count = appt_type_summary[appt.Type.Code].Count + 1;
                            }

                            Guid guid = new Guid();
                            // Counts each parsable patient GUID once; IDs that do not parse are
                            // not counted, e.g. two visits by one patient plus one unparsable ID
                            // give 1.
                            if(Guid.TryParse(appt.PatientID, out guid))
                            {
                                if(!patient_ids.Contains(guid))
                                {
                                    patient_ids.Add(guid);
                                }
                            }
                        }
                        PatientCount = global::MineVik.MineVik.Resources.Strings.sch_total_patients + patient_ids.Count.ToString();
                        var result_list = appt_type_summary.Values.ToList();
                        // Orders the summaries by upper-cased code using the current culture's
                        // string comparison, so codes differing only in case sort together.
                        result_list.Sort(delegate(AppointmentTypeSummary x, AppointmentTypeSummary y)
                        {
                            return x.Type.Code.ToUpper().CompareTo(y.Type.Code.ToUpper());
                        }
                        );
                        foreach (var value in result_list)
                        {
                            summary_list.Add(value);
                        }
                    }
                    else
                    {
                        // No appointments gives the label followed by 0.
                        PatientCount = global::MineVik.MineVik.Resources.Strings.sch_total_patients + "0";
                    }
                });
                // The carousel rebuild is queued after the list work above; the busy flag is then
                // cleared right away on this thread, not when that work has run.
                UpdateLists();
                IsContentBusy = false;
            }
            catch (Exception x) { ExceptionHandler.HandleException(x, true); }
        }

        private void FilterAppointments()
        {
            // Needs a non-null selected_type_summary and uses day_list as it stands; it runs on
            // the caller's thread.
            SummaryEntityList.Clear();

            // Matches codes exactly, the same case-sensitive way the summary groups them.
            FilteredByType = day_list.Where(x => x.Type.Code == selected_type_summary.Type.Code).ToList();

            foreach(var item in FilteredByType)
            {
                
                String name = "";
                if (!String.IsNullOrEmpty(item.PatientName))
                {
                    name = item.PatientName;
                }
                else
                {
                    String[] ind_name = item.PatientIndexName.Split(',');
                    if (ind_name.Length == 2)
                    {
                        name = ind_name[1] + " " + ind_name[0];
                    }
                }
                SummaryEntityList.Add(new EntityListItem()
                {
                    ID = item.PatientID,
                    Name = name
                });
            }

            FilteredCount = FilteredByType.Count;
            TotalFiltered = global::MineVik.MineVik.Resources.Strings.total_appts + FilteredCount.ToString();
            // E.g. code FU with description Follow-up and three matches gives "FU [3] Follow-up".
            FilteredSelection = selected_type_summary.Type.Code + " [" + FilteredCount.ToString() + "] " + selected_type_summary.Type.Description;
        }

        public void OnDisappearing()
        {
            // Stops the thumbnail loading started by AppointmentsLoaded.
            _prof_img_loader.Cancel();
        }

        /// <summary>
        /// Compares list references, so each filter run, which builds a new list, raises the
        /// change.
        /// </summary>
        public List<global::MineVik.DataModel.Schedule.Appointment> FilteredByType
        {
            get { return filtered_by_type; }
            protected set
            {
                if (filtered_by_type != value)
                {
                    filtered_by_type = value;
                    OnPropertyChanged("FilteredByType");
                }
            }
        }
        public String TotalFiltered
        {
            get { return filtered_amount; }
            protected set
            {
                if (filtered_amount != value)
                {
                    filtered_amount = value;
                    OnPropertyChanged("TotalFiltered");
                }
            }
        }
        public String FilteredSelection
        {
            get { return filtered_selection; }
            protected set
            {
                if (filtered_selection != value)
                {
                    filtered_selection = value;
                    OnPropertyChanged("FilteredSelection");
                }
            }
        }
        public int FilteredCount
        {
            get { return filtered_count; }
            protected set
            {
                if (filtered_count != value)
                {
                    filtered_count = value;
                    OnPropertyChanged("FilteredCount");
                }
            }
        }
        /// <summary>
        /// SelectedSummaryCommand writes the backing field directly, so this property raises no
        /// change notification on selection.
        /// </summary>
        public AppointmentTypeSummary SelectedType
        {
            get { return selected_type_summary; }
            protected set
            {
                if (selected_type_summary != value)
                {
                    selected_type_summary = value;
                    OnPropertyChanged("SelectedType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime Date
        {
            get { return date; }
            protected set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// Gets or sets the date string.
        /// </summary>
        /// <value>The date string.</value>
        public String DateString
        {
            get { return date_text; }
            protected set
            {
                if (date_text != value)
                {
                    date_text = value;
                    OnPropertyChanged("DateString");
                }
            }
        }

        /// <summary>
        /// Like the other properties here, the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public String LocationInitial
        {
            get { return location_initial; }
            protected set
            {
                if (location_initial != value)
                {
                    location_initial = value;
                    OnPropertyChanged("LocationInitial");
                }
            }
        }
        public String LocationString
        {
            get { return location_string; }
            protected set
            {
                if (location_string != value)
                {
                    location_string = value;
                    OnPropertyChanged("LocationString");
                }
            }
        }
        public String PatientCount
        {
            get { return patient_count; }
            protected set
            {
                if (patient_count != value)
                {
                    patient_count = value;
                    OnPropertyChanged("PatientCount");
                }
            }
        }
        public Color LocationInitialColor
        {
            get { return location_text_color; }
            protected set
            {
                if (location_text_color != value)
                {
                    location_text_color = value;
                    OnPropertyChanged("LocationInitialColor");
                }
            }
        }
        public Color LocationHeaderColor
        {
            get { return location_header_color; }
            protected set
            {
                if (location_header_color != value)
                {
                    location_header_color = value;
                    OnPropertyChanged("LocationHeaderColor");
                }
            }
        }

        public List<Location> LocationList
        {
            get { return _Location_List; }
            protected set
            {
                if (_Location_List != value)
                {
                    _Location_List = value;
                    OnPropertyChanged("LocationList");
                }
            }
        }

        /// <summary>
        /// Filled by UpdateLists on the main thread with three DayContentItem pages.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<global::MineVik.MineVik.Models.DayContentItem> CarouselItems
        {
            get { return carousel_items; }
            protected set
            {
                if (carousel_items != value)
                {
                    carousel_items = value;
                    OnPropertyChanged("CarouselItems");
                }
            }
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnDayChange()
        {
			if (DayChange != null) {
				DayChange (this, EventArgs.Empty);
			}
        }
	
    	/// <summary>
    	/// Created in the constructor; Run starts its work and Cancel stops it.
    	/// </summary>
    	private ProfileThumbnailLoader _prof_img_loader = null;
    	/// <summary>
    	/// Backing field for CarouselItems, created empty in the constructor.
    	/// </summary>
    	public System.Collections.ObjectModel.ObservableCollection<global::MineVik.MineVik.Models.DayContentItem> carousel_items;
        /// <summary>
        /// Backing field for SummaryList, created in the constructor and cleared and refilled on
        /// each appointment load.
        /// </summary>
        private ObservableRangeCollection<AppointmentTypeSummary> summary_list;
    }
}
