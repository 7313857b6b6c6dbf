/*
 * Searches open appointment slots for one patient and books one of them. The constructor restores
 * the saved search mode, then loads lookup lists from a file cache: specialty types, locations,
 * appointment types and classes, providers and assistants. When the cache has expired they are
 * refetched through a chain of callbacks, and GenerateLists turns them into picker items. The user
 * fills the search through a shared picker page driven by PrepareSearchPage, FilterSearch and
 * SearchModalSelected; Search posts the options and ReservationsLoaded turns the returned slots
 * into rows. Choosing a row calls SetupAppointmentPopup, which sets popup_mode so the same picker
 * methods switch to specialty-filtered lists, and ScheduleAppointment posts the booking and
 * reports through ScheduledSuccess or ScheduledFailure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Schedule;
using MineVik.DataModel.AppRights;
using MineVik.DataModel.Employees;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Schedule;
using MineVik.DataModel.Specialties;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using Xamarin.Forms;
using static MineVik.DataModel.AppRights.AvailableRightsEnumerations;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Search and booking screen for one patient. Lookup lists come from a per-user file cache
    /// under "ScheduleSearchCachedOptions". The cache is refreshed through a chain of async
    /// callbacks when it has expired.
    /// </summary>
    public class ScheduleSearchViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised on the main thread by PostAppointmentScheduled after a booking returns a
        /// non-empty id. Content carries the confirmation text built from pu_sch_search_message.
        /// </summary>
        public event EventHandler<ContentEventArgs> ScheduledSuccess;
        /// <summary>
        /// Raised on the main thread when the booking callback gets a null result or an empty
        /// returned id.
        /// </summary>
        public event EventHandler<EventArgs> ScheduledFailure;

        /// <summary>
        /// Records which picker PrepareSearchPage last opened. FilterSearch and SearchModalSelected
        /// read it to decide which list to filter and what a picked item means.
        /// </summary>
        private SearchType search_type_mode;

        private bool specialty_vis;
        /// <summary>
        /// True from SetupAppointmentPopup until LeavePopup. While it is set, the specialty,
        /// assistant and class-type pickers are enabled and the provider picker shows
        /// specialty_providers instead of the full list.
        /// </summary>
        private bool popup_mode;

        /// <summary>
        /// Null until the first ChairsLoadeed call with a non-null result. It is replaced on each
        /// location pick and used to turn a slot's ChairId into a chair name.
        /// </summary>
        private List<Chair> chairs;
        private List<SelectableIdDetailItem> filter_appointment_types;
        private List<SelectableIdDetailItem> filter_appointment_classes;
        /// <summary>
        /// Types of the selected class, rebuilt each time the popup opens in class mode. Each
        /// item's Title is the type description alone.
        /// </summary>
        private List<SelectableIdDetailItem> filter_appointment_class_types;
        /// <summary>
        /// One item per specialty of the current patient. The Id is the int SpecialtyId as text,
        /// and SearchModalSelected parses it back with int.Parse.
        /// </summary>
        private List<SelectableIdDetailItem> specialty_types;
        private List<SelectableEmployeeItem> providers;
        /// <summary>
        /// Subset of ProviderList whose SpecialtyTypeIds contain the popup specialty.
        /// SetupSpecialty rebuilds it.
        /// </summary>
        private List<SelectableEmployeeItem> specialty_providers;
        private List<SelectableEmployeeItem> assistants;
        /// <summary>
        /// An "N/A" row followed by the assistants whose SpecialtyTypeIds contain the popup
        /// specialty. SetupSpecialty rebuilds it.
        /// </summary>
        private List<SelectableEmployeeItem> specialty_assistants;
        private List<SelectableIdItem> locations;
        /// <summary>
        /// The list the shared picker page shows. It can be a lazy Skip(1) sequence as well as a
        /// List, so code reading it uses Count() instead of Count.
        /// </summary>
        private IEnumerable<SelectableIdItem> itemsource;

        /// <summary>
        /// Guid.Empty until LocationSelected runs. Search needs it through
        /// MeetsMinimumRequirements, and ValidateApptMinutes uses it to find the slot unit.
        /// </summary>
        private Guid selected_location;
        /// <summary>
        /// Provider used as a search filter; Guid.Empty means any provider. ScheduleAppointment
        /// falls back to it when no provider was picked in the popup.
        /// </summary>
        private Guid selected_provider;
        private Guid selected_assistant;
        /// <summary>
        /// At most one of the type and class ids is non-empty, because ModeSelected clears both and
        /// SearchModalSelected clears the other one when it sets one.
        /// </summary>
        private Guid selected_appointment_type;
        private Guid selected_appointment_class;
        /// <summary>
        /// Int specialty id sent as SpecialtyTypeId on the booking. It stays 0 until SetupSpecialty
        /// runs for a patient specialty.
        /// </summary>
        private int selected_patient_spec;

        private DateTime start_date;
        private DateTime end_date;
        /// <summary>
        /// Backing field of OpenReservations. After a search it holds the new rows, or null when
        /// the search returned nothing.
        /// </summary>
        private List<OpenReservationItem> reservation_itemsource;
        /// <summary>
        /// Holds a ScheduleSearchMode value cast to int. The constructor reads it from the
        /// encrypted temp cache and uses 0 as "not stored".
        /// </summary>
        private int search_by_mode;
        private string mode_selected_label;
        private string mode_selection;
        private string location_selection;
        private string provider_selection;
        /// <summary>
        /// Length in minutes as text. It is filled from the chosen type or class and parsed with
        /// int.Parse by Search.
        /// </summary>
        private string search_minutes;
        private string specialty_desc;
        /// <summary>
        /// Popup provider and assistant ids. Guid.Empty means none was chosen, which changes how
        /// ScheduleAppointment fills ProviderId and AssistantId.
        /// </summary>
        private Guid provider_popup_id;
        private Guid assistant_popup_id;
        private string type_popup_selection;
        private string patient_popup_selection;
        private string provider_popup_selection;
        private string assistant_popup_selection;
        /// <summary>
        /// Type that is actually booked. In type mode it is the searched type; in class mode it is
        /// a type picked from the class.
        /// </summary>
        private Guid selected_popup_appointment_type;
        /// <summary>
        /// Label-and-value spans for the popup rows, built fresh by SetupAppointmentPopup each time
        /// the popup opens.
        /// </summary>
        private FormattedString datetime_popup;
        private FormattedString location_popup;
        private FormattedString chair_popup;
        private FormattedString appt_type_popup;
        private FormattedString mins_popup;
        private string note;
        private bool emergency;

        /// <summary>
        /// Starts as the constructor patient. PatientPopupSelected replaces it, so the booking goes
        /// to whichever patient is chosen last.
        /// </summary>
        private Guid patient_id;
        private string patient_name;
        private string placeholder;
        private bool no_results;

        private bool morn;
        private bool noon;
        private bool mon_pref;
        private bool tue_pref;
        private bool wed_pref;
        private bool thu_pref;
        private bool fri_pref;
        private bool sat_pref;
        private bool sun_pref;

        private bool update_appt_pref;
        private bool use_pat_preferred;
        /// <summary>
        /// Set by LoadCachedData and read by AssistantsLoaded to decide whether the saved expiry
        /// moves forward.
        /// </summary>
        private bool cache_expired;
        private bool activity_vis;
        private bool appt_type_popup_vis;
        private string popup_minutes;
        /// <summary>
        /// Set once in the constructor from the change-length right. It decides whether the popup
        /// shows an editable minutes entry and whether ScheduleAppointment sends an override.
        /// </summary>
        private bool popup_minutes_entry_vis;

        /// <summary>
        /// Supplied by the constructor. ValidateApptMinutes finds the entry whose ID parses to
        /// selected_location and reads its SlotUnit.
        /// </summary>
        private List<LocationItem> LocationItems;
        /// <summary>
        /// Kept after posting so PostAppointmentScheduled can read the booked date and start time
        /// for the message.
        /// </summary>
        private AppointmentNew new_app;
        /// <summary>
        /// The single object read from the file cache. Every chain step changes it and saves it
        /// again under "ScheduleSearchCachedOptions", and GenerateLists reads it.
        /// </summary>
        private ScheduleSearchCachedOptions cached_data;
        /// <summary>
        /// Specialties of the current patient. Each callback replaces it with a non-null list
        /// whenever the async result object itself is not null.
        /// </summary>
        private List<DapiPatientSpecialty> patients_specialties;

        /// <summary>
        /// pat_id must be a GUID string, or Guid.Parse throws. litems supplies each location's
        /// SlotUnit, which ValidateApptMinutes uses for rounding.
        /// </summary>
        public ScheduleSearchViewModel(string pat_id, string pat_name, List<LocationItem> litems)
        {
            patient_id = Guid.Parse(pat_id);
            patient_name = pat_name;
            LocationItems = litems;

            // Lists start empty so GenerateLists can Clear them and the pickers can show an empty
            // list before any data arrives.
            filter_appointment_types = new List<SelectableIdDetailItem>();
            filter_appointment_classes = new List<SelectableIdDetailItem>();
            filter_appointment_class_types = new List<SelectableIdDetailItem>();
            specialty_types = new List<SelectableIdDetailItem>();
            providers = new List<SelectableEmployeeItem>();
            specialty_providers = new List<SelectableEmployeeItem>();
            assistants = new List<SelectableEmployeeItem>();
            specialty_assistants = new List<SelectableEmployeeItem>();
            locations = new List<SelectableIdItem>();

            // Default filters are weekday mornings and afternoons with weekends off and patient
            // preferences off. These setters raise PropertyChanged even for unchanged values, so
            // each default is announced.
            UsePatPreferred = false;
            MondayPref = true;
            TuesdayPref = true;
            WednesdayPref = true;
            ThursdayPref = true;
            FridayPref = true;
            SaturdayPref = false;
            SundayPref = false;
            Morning = true;
            Afternoon = true;
            popup_mode = false;
            cache_expired = false;
            Note = String.Empty;
            // Both buttons start on the select prompt. LocationSelection later holds the location
            // name, which is copied into result rows and into the popup.
            LocationSelection = Strings.btn_select;
            ProviderSelection = Strings.btn_select;


            // The default search window runs from today through 30 days ahead, both at midnight.
            EndDate = DateTime.Now.AddDays(30).Date;
            StartDate = DateTime.Now.Date;

            // Only users with the change-length right get an editable minutes field in the booking
            // popup. Otherwise the length is shown read-only.
            this.PopupMinutesEntryVis = global::MineVik.MineVik.Program.HasRightsTo(AvailableRightsEnumerations.AvailableRights.Schedule_Chairside_CanChangeApptLength);

            // A stored mode of 0 means nothing was saved yet, so the screen falls back to
            // searching by appointment type.
            this.SearchByMode = Program.GetCache().GetEncryptedTempData<int>(FileCache.CacheScope.Server, "ScheduleSearchMode");
            if (this.SearchByMode == 0) { this.SearchByMode = (int)ScheduleSearchMode.Appointment_Type; }

            // This is called directly because the SearchByMode setter only runs ModeSelected when
            // the value changes.
            ModeSelected(this.SearchByMode);
            // Runs after the mode is settled. It returns at once; the lists arrive through
            // callbacks, and IsPageBusy stays on until the last one.
            LoadCachedData();
        }

        /// <summary>
        /// Picks a load path from the cache expiry. A MinValue expiry means nothing has been cached
        /// yet.
        /// </summary>
        private void LoadCachedData()
        {
            // The same cached_data instance is filled in by every step of the load chain and saved
            // whole under this key each time.
            cached_data = Program.GetCache().GetData<ScheduleSearchCachedOptions>(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions");
            DateTime expire_dt = cached_data.ExpireCacheDateTime;

            // The busy indicator is cleared at the end of either load path, by
            // JustPatientSpecialties or by AssistantsLoaded.
            IsPageBusy = true;
            PageIndicatorMessage = Strings.ai_loading;

            // With an expired or empty cache, the full chain runs in this order: specialty types,
            // patient specialties, locations, appointment types, classes, providers, assistants.
            // Each step starts the next one, and the last step builds the lists.
            if (expire_dt == DateTime.MinValue || expire_dt <= DateTime.Now)
            {
                cache_expired = true;
                // Starts the refresh chain. Control continues in SpecialtiesTypesCallback on the
                // callback's thread.
                Data.Specialties.DataFactory.GetSpecialtyTypesAsync(Program.GetOcean(), SpecialtiesTypesCallback);
            }
            else if (expire_dt > DateTime.Now)
            {
                // With a fresh cache, only this patient's specialties are fetched. Every other
                // list comes from cached_data.
                cache_expired = false;
                Data.Specialties.DataFactory.GetPatientSpecialtiesAsync(Program.GetOcean(), patient_id, JustPatientSpecialties);
            }
            else if (cached_data.SpecialtyTypes != null)
            {
                cache_expired = true;
                Data.Specialties.DataFactory.GetPatientSpecialtiesAsync(Program.GetOcean(), patient_id, PatientSpecialtiesCallback);
            }
            else
            {
                cache_expired = true;
                Data.Specialties.DataFactory.GetSpecialtyTypesAsync(Program.GetOcean(), SpecialtiesTypesCallback);
            }
        }

        /// <summary>
        /// Used on the fresh-cache path. It builds the lists straight from cached_data.
        /// </summary>
        private void JustPatientSpecialties(IOceanAsyncResult<List<DapiPatientSpecialty>> ar)
        {
            // A null result object leaves patients_specialties and SpecialtyVis as they were.
            if (ar != null)
            {
                // The ?? gives patients with no specialties an empty list, so Count and the loops
                // in GenerateLists still work.
                patients_specialties = ar.Result ?? new List<DapiPatientSpecialty>();
                // The specialty picker is shown only when the patient has more than one specialty.
                SpecialtyVis = patients_specialties.Count > 1;
            }
            // Lists are built even when ar was null, using whatever patients_specialties already
            // holds.
            GenerateLists();
            IsPageBusy = false;
        }

        /// <summary>
        /// Each chain step writes the cache as it goes. A null result keeps the cached list and
        /// still moves on to the next step.
        /// </summary>
        private void SpecialtiesTypesCallback(IOceanAsyncResult<List<SpecialtyType>> ar)
        {
            if (ar != null)
            {
                cached_data.SpecialtyTypes = ar.Result;
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            // The next step runs whether or not ar was null, so every chain reaches
            // AssistantsLoaded.
            Data.Specialties.DataFactory.GetPatientSpecialtiesAsync(Program.GetOcean(), patient_id, PatientSpecialtiesCallback);
        }

        private void PatientSpecialtiesCallback(IOceanAsyncResult<List<DapiPatientSpecialty>> ar)
        {
            if (ar != null)
            {
                // Same handling as in JustPatientSpecialties: a non-null result object replaces
                // the list, and the specialty picker shows only for more than one specialty.
                patients_specialties = ar.Result ?? new List<DapiPatientSpecialty>();
                SpecialtyVis = patients_specialties.Count > 1;
            }
            // Locations are those of the signed-in employee, fetched by that employee's id.
            string empid = Data.Security.DataFactory.AuthenticatedEmpID;
            Data.Employees.DataFactory.GetEmployeeLocationsAsync(Program.GetOcean(), empid, LoadLocationsCallback);
        }

        private void LoadLocationsCallback(IOceanAsyncResult<List<Location>> ar)
        {
            if (ar != null)
            {
                cached_data.Locations = ar.Result;
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            // A null class id fetches appointment types without limiting them to one class.
            DataFactory.GetAppointmentTypesAsync(Program.GetOcean(), appointmentClassId: null, callback: AppointmentTypesLoaded);
        }

        private void AppointmentTypesLoaded(IOceanAsyncResult<List<AppointmentType>> ar)
        {
            if (ar != null)
            {
                cached_data.Types = ar.Result;
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            // includeAppointmentTypes is true so each class carries its types.
            // SetupAppointmentPopup, the TypesFromClass picker and ValidateApptMinutes read them.
            DataFactory.GetAppointmentClassesAsync(Program.GetOcean(), includeAppointmentTypes: true, callback: AppointmentClassesLoaded);
        }

        private void AppointmentClassesLoaded(IOceanAsyncResult<List<AppointmentClass>> ar)
        {
            if (ar != null)
            {
                // Classes without appointment types are dropped. The booking popup reads
                // AppointmentTypes[0] of the selected class.
                cached_data.Classes = ar.Result.Where(x => x.AppointmentTypes != null && x.AppointmentTypes.Count > 0).ToList();
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            // This request fetches providers (isProvider true). The next step makes the same call
            // with isAssistant true for assistants.
            Data.Employees.DataFactory.GetEmployeesAsync(Program.GetOcean(), null, null, isProvider: true, isAssistant: null, callback: ProvidersLoaded);
        }

        private void ProvidersLoaded(IOceanAsyncResult<List<DapiEmployee>> ar)
        {
            if (ar != null)
            {
                cached_data.Providers = ar.Result;
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            Data.Employees.DataFactory.GetEmployeesAsync(Program.GetOcean(), null, null, isProvider: null, isAssistant: true, callback: AssistantsLoaded);
        }

        /// <summary>
        /// Last step of the chain. The expiry is moved only here, so a chain that stops early
        /// leaves the cache expired and it reloads on the next visit.
        /// </summary>
        private void AssistantsLoaded(IOceanAsyncResult<List<DapiEmployee>> ar)
        {
            if (ar != null)
            {
                cached_data.Assistants = ar.Result;

                // The new expiry is one day from now. It is set only when this load began from an
                // expired cache.
                if (cache_expired)
                { cached_data.ExpireCacheDateTime = DateTime.Now.AddDays(1); }

                // Saved again so the new expiry is stored together with the assistant list.
                Program.GetCache().SetData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions", cached_data);
            }
            // This is the end of the refresh chain. The pickers are rebuilt from the refreshed
            // cache.
            GenerateLists();
            IsPageBusy = false;
        }

        /// <summary>
        /// Rebuilds every picker list from cached_data and patients_specialties. Both must be
        /// populated before this runs.
        /// </summary>
        private void GenerateLists()
        {
            // Lists are cleared and refilled in place, so the same List instances stay behind the
            // properties and behind any SearchItemsSource that points at them.
            filter_appointment_types.Clear();
            foreach (AppointmentType type in cached_data.Types)
            {
                // Types and classes with an empty Description are left out of the pickers.
                if (!String.IsNullOrEmpty(type.Description))
                { filter_appointment_types.Add(new SelectableIdDetailItem() { Id = type.Id.ToString("B"), Title = type.Code + " - " + type.Description, Detail = type.Code }); }
            }

            filter_appointment_classes.Clear();
            foreach (AppointmentClass type in cached_data.Classes)
            {
                if (!String.IsNullOrEmpty(type.Description))
                { filter_appointment_classes.Add(new SelectableIdDetailItem() { Id = type.Id.ToString("B"), Title = type.Code + " - " + type.Description, Detail = type.Code }); }
            }

            specialty_types.Clear();
            // Each specialty title and code is looked up in the cached specialty types by id.
            foreach (DapiPatientSpecialty type in patients_specialties)
            { specialty_types.Add(new SelectableIdDetailItem() { Id = type.SpecialtyId.ToString(), Title = cached_data.SpecialtyTypes.Where(x => x.Id == type.SpecialtyId).FirstOrDefault().Description, Detail = cached_data.SpecialtyTypes.Where(x => x.Id == type.SpecialtyId).FirstOrDefault().Code }); }


            // Index 0 of the provider list is always an "N/A" entry with an empty GUID. The
            // non-popup provider search hides it with Skip(1).
            ProviderList.Clear();
            // ProviderList is the providers field, so this also changes the list that
            // SetupSpecialty and SearchModalSelected read.
            ProviderList.Add(new SelectableEmployeeItem() { Id = Guid.Empty.ToString("B"), Title = "N/A" });
            foreach (var item in cached_data.Providers)
            { ProviderList.Add(new SelectableEmployeeItem() { Id = item.Id.Value.ToString("B"), Title = item.FirstName + " " + item.LastName,
                EmployeeTypeId = item.EmployeeType.Id, SpecialtyTypeIds = item.SpecialtyTypeIds }); }

            AssistantList.Clear();
            // The assistant list also starts with an "N/A" entry. Picking it means no assistant is
            // set on the booking.
            AssistantList.Add(new SelectableEmployeeItem() { Id = Guid.Empty.ToString("B"), Title = "N/A" });
            foreach (var item in cached_data.Assistants)
            { AssistantList.Add(new SelectableEmployeeItem() { Id = item.Id.Value.ToString("B"), Title = item.FirstName + " " + item.LastName,
                EmployeeTypeId = item.EmployeeType.Id, SpecialtyTypeIds = item.SpecialtyTypeIds }); }

            LocationList.Clear();
            foreach (var item in cached_data.Locations)
            { LocationList.Add(new SelectableIdItem() { Id = item.ID, Title = item.Name }); }
        }

        /// <summary>
        /// Switching between type and class mode clears both selections, so a search cannot mix a
        /// type from one mode with a class from the other.
        /// </summary>
        private void ModeSelected(int mode)
        {
            // Sets only the label in front of the selection button. The colon is added here, not
            // in the resource strings.
            if (mode == (int)ScheduleSearchMode.Appointment_Type)
            { ModeSelectedLabel = Strings.sch_search_appt_type + ":"; }
            else
            { ModeSelectedLabel = Strings.sch_search_appt_class + ":"; }

            // Only the selection text and ids are cleared; SearchMinutes keeps its last value
            // until another type or class is picked.
            ModeSelection = String.Empty;
            this.selected_appointment_type = Guid.Empty;
            this.selected_appointment_class = Guid.Empty;
        }

        /// <summary>
        /// Chairs are fetched per location. Result rows and the popup show chair names only after
        /// this load has returned.
        /// </summary>
        public void LocationSelected(SelectableIdItem selected)
        {
            // The selected Id must be GUID text, as built from Location.ID in GenerateLists.
            this.selected_location = Guid.Parse(selected.Id);
            this.LocationSelection = selected.Title;

            // The location id is sent in "B" format with no schedule date. The chairs arrive later
            // in ChairsLoadeed, so a search started before then shows rows without chair names.
            Data.Schedule.DataFactory.GetChairsAsync(Program.GetOcean(),
                locationId: this.selected_location.ToString("B"), scheduleDate: null, callback: ChairsLoadeed);
        }

        private void ChairsLoadeed(IOceanAsyncResult<List<Chair>> result)
        {
            // A null or failed result keeps whatever chairs were loaded before.
            if (result != null && result.Result != null)
            { chairs = result.Result; }
        }

        public void ProviderSelected(SelectableIdItem selected)
        {
            // Ids come from ProviderList, which uses "B"-formatted GUIDs; the "N/A" row parses to
            // Guid.Empty.
            this.selected_provider = Guid.Parse(selected.Id);
            // An empty-GUID pick (the "N/A" row) clears the provider filter and resets the button
            // label.
            if (this.selected_provider != Guid.Empty)
            { this.ProviderSelection = selected.Title; }
            else
            { this.ProviderSelection = Strings.btn_select; }
        }

        /// <summary>
        /// Does nothing until a location and either a type or a class have been chosen.
        /// </summary>
        public void Search()
        {
            // The method returns without any message; callers can call MeetsMinimumRequirements
            // themselves to tell the user what is missing.
            if (MeetsMinimumRequirements() == false)
            { return; }

            // The spinner is shown and old rows are cleared before posting. ReservationsLoaded
            // hides the spinner on both of its branches.
            this.ActivityVis = true;
            this.NoResults = false;
            this.OpenReservations = new List<OpenReservationItem>();

            // A single LocationId is sent while the LocationIds and ProviderIds arrays are empty.
            // MaxResult caps the reply at 25 slots.
            var options = new ScheduleSearchOptions()
            {
                LocationId = selected_location,
                LocationIds = new List<Guid>().ToArray(),
                ProviderIds = new List<Guid>().ToArray(),
                StartDate = StartDate,
                EndDate = EndDate,
                MaxResult = 25
            };

            // SearchMinutes is filled from the chosen type or class. A non-numeric value here
            // throws.
            if (!String.IsNullOrEmpty(SearchMinutes) && !String.IsNullOrWhiteSpace(SearchMinutes))
            { options.Minutes = int.Parse(SearchMinutes); }

            // A selected class takes precedence over a selected type. ModeSelected keeps only one
            // of them set.
            if (this.selected_appointment_class != Guid.Empty)
            { options.AppointmentTypeClassId = this.selected_appointment_class; }
            else if (this.selected_appointment_type != Guid.Empty)
            { options.AppointmentTypeId = this.selected_appointment_type; }

            // An empty provider id leaves ProviderId unset, so the search is not limited to one
            // provider.
            if (this.selected_provider != Guid.Empty )
            { options.ProviderId = this.selected_provider; }

            // With patient preferences on, the weekday and morning/afternoon filters are not sent.
            if (UsePatPreferred == true)
            { options.UsePatientPreferredOptionsIfEnabled = true; }
            else
            {
                options.UsePatientPreferredOptionsIfEnabled = false;
                options.DaysOfWeek = new ScheduleDaysOfWeek()
                {
                    Monday = MondayPref,
                    Tuesday = TuesdayPref,
                    Wednesday = WednesdayPref,
                    Thursday = ThursdayPref,
                    Friday = FridayPref,
                    Saturday = SaturdayPref,
                    Sunday = SundayPref
                };
                options.TimesOfDay = new ScheduleTimesOfDay()
                {
                    Am = Morning,
                    Pm = Afternoon
                };
            }

            // The reply is handled by ReservationsLoaded.
            Data.Schedule.DataFactory.PostScheduleSearchAsync(Program.GetOcean(), options, ReservationsLoaded);
        }

        /// <summary>
        /// An empty or failed result clears the list and shows the no-results state.
        /// </summary>
        private void ReservationsLoaded(IOceanAsyncResult<List<OpenReservation>> result)
        {
            // Rows are built only for a non-null, non-empty list. A failed call, a null list and
            // an empty list all take the else branch.
            if (result != null && result.Result != null && result.Result.Count > 0)
            {
                // Rows go into a new list, which is then assigned once, so OpenReservations raises
                // a single change.
                var new_list = new List<OpenReservationItem>();
                foreach (var open in result.Result)
                {
                    var item = new OpenReservationItem()
                    {
                        Date = open.Date,
                        StartTime = open.StartTime,
                        EndTime = open.EndTime,
                        Minutes = open.Minutes,
                        ChairId = open.ChairId,
                        ProviderId = open.ProviderId,
                        ProviderName = open.ProviderName,
                        ProviderVis = !string.IsNullOrEmpty(open.ProviderName)
                    };
                    // A slot on today's date is labelled with the localized "today" string instead
                    // of a formatted date.
                    item.DateStr = open.Date.Date == DateTime.Now.Date ? Strings.today : open.Date.ToString("ddd, d MMM yyyy");
                    // Times use a 12-hour clock with AM/PM, for example "9:05 AM".
                    item.TimeStr = open.StartTime.ToString("h:mm tt");
                    // A slot of 45 minutes shows as "45 mins".
                    item.MinsStr = open.Minutes.ToString() + " mins";
                    item.TemplateName = open.TemplateName;
                    // Every row takes the location name from the current selection, because a
                    // search covers a single location.
                    item.LocationName = this.LocationSelection;
                    // Color.FromRgb produces fully opaque colors, so any alpha in the template
                    // colors is not carried over.
                    item.ForeColor = Color.FromRgb(open.TemplateForeColor.R, open.TemplateForeColor.G, open.TemplateForeColor.B);
                    item.BackColor = Color.FromRgb(open.TemplateBackColor.R, open.TemplateBackColor.G, open.TemplateBackColor.B);
                    // The chair label is added only once chairs for the location have loaded.
                    if (chairs != null && chairs.Count > 0)
                    {
                        var chr = chairs.FirstOrDefault(x => x.Id == open.ChairId);
                        // The label is the localized chair initial, a space, then the chair name.
                        item.ChairName = $"{Strings.lbl_chair_initial} {chr.Name}";
                    }
                    new_list.Add(item);
                }
                this.ActivityVis = false;
                this.OpenReservations = new_list;
                this.NoResults = false;
            }
            else
            {
                this.ActivityVis = false;
                // Null rather than an empty list. NoResults drives the empty-state view.
                this.OpenReservations = null;
                this.NoResults = true;
            }
        }

        /// <summary>
        /// Only the flag is reset. Popup selections and texts stay until the next
        /// SetupAppointmentPopup.
        /// </summary>
        public void LeavePopup()
        { popup_mode = false; }

        /// <summary>
        /// Sets the popup's specialty and rebuilds the provider and assistant pickers to match it.
        /// Only employees whose SpecialtyTypeIds contain the specialty are listed.
        /// </summary>
        private void SetupSpecialty(DapiPatientSpecialty pat_spectialty)
        {
            // SpecialtyDesc shows the specialty's code, looked up by id in the cached specialty
            // types.
            this.SpecialtyDesc = cached_data.SpecialtyTypes.Where(x => x.Id == pat_spectialty.SpecialtyId).FirstOrDefault().Code;
            selected_patient_spec = pat_spectialty.SpecialtyId;

            specialty_providers.Clear();
            // Filters ProviderList, so the list includes its "N/A" row at index 0 as well as the
            // real providers.
            foreach (var provider in this.providers)
            {
                if(provider.SpecialtyTypeIds != null && provider.SpecialtyTypeIds.Contains(selected_patient_spec))
                { specialty_providers.Add(provider); }
            }

            specialty_assistants.Clear();
            // Only the assistant picker gets an "N/A" row, so a booking can be made without an
            // assistant.
            specialty_assistants.Add(new SelectableEmployeeItem() { Id = Guid.Empty.ToString("B"), Title = "N/A" });
            foreach (var assistant in this.assistants)
            {
                if (assistant.SpecialtyTypeIds != null && assistant.SpecialtyTypeIds.Contains(selected_patient_spec))
                { specialty_assistants.Add(assistant); }
            }

            // The patient's default provider and assistant for this specialty are preselected when
            // they appear in the full lists. Otherwise the popup shows the select prompt with an
            // empty id.
            if (pat_spectialty.ProviderId != null && pat_spectialty.ProviderId != Guid.Empty)
            {
                // The default is looked up in the full ProviderList, not in specialty_providers.
                // Each Id is a "B" GUID, including the "N/A" row's empty one.
                var provider = this.ProviderList.FirstOrDefault(x => Guid.Parse(x.Id) == pat_spectialty.ProviderId);
                if (provider != null)
                {
                    ProviderPopupSelection = provider.Title;
                    provider_popup_id = Guid.Parse(provider.Id);
                }
                else
                {
                    ProviderPopupSelection = Strings.btn_select;
                    provider_popup_id = Guid.Empty;
                }
            }
            else
            {
                ProviderPopupSelection = Strings.btn_select;
                provider_popup_id = Guid.Empty;
            }
            if (pat_spectialty.AssistantId != null && pat_spectialty.AssistantId != Guid.Empty)
            {
                // The same lookup as for the provider, run over the full AssistantList.
                var assistant = AssistantList.FirstOrDefault(x => Guid.Parse(x.Id) == pat_spectialty.AssistantId);
                if (assistant != null)
                {
                    AssistantPopupSelection = assistant.Title;
                    assistant_popup_id = Guid.Parse(assistant.Id);
                }
                else
                {
                    AssistantPopupSelection = Strings.btn_select;
                    assistant_popup_id = Guid.Empty;
                }
            }
            else
            {
                AssistantPopupSelection = Strings.btn_select;
                assistant_popup_id = Guid.Empty;
            }
        }

        /// <summary>
        /// Opens the booking popup for a slot. popup_mode switches the picker and filter logic to
        /// the popup lists.
        /// </summary>
        public void SetupAppointmentPopup(OpenReservationItem item)
        {
            // From here on, PrepareSearchPage, FilterSearch and SearchModalSelected use the popup
            // lists.
            this.popup_mode = true;

            PatientPopupSelection = patient_name;

            // The popup starts on the patient's first specialty.
            var pat_spectialty = patients_specialties.FirstOrDefault();
            // For a patient with no specialties, SetupSpecialty is skipped. The popup then keeps
            // the provider, assistant and specialty set by an earlier popup.
            if (pat_spectialty != null)
            { SetupSpecialty(pat_spectialty); }


            // In type mode the searched type is booked unchanged. In class mode the user picks a
            // type from the class, starting with its first one.
            if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
            {
                ApptTypePopupVis = false;
                // In type mode the searched type is booked as is, and no type picker is shown.
                selected_popup_appointment_type = this.selected_appointment_type;
            }
            else
            {
                ApptTypePopupVis = true;
                // The class comes from the search selection. AppointmentClassesLoaded kept only
                // classes with at least one type, so index 0 exists for cached classes.
                var apptclass = cached_data.Classes.FirstOrDefault(x => x.Id == selected_appointment_class);
                TypePopupSelection = apptclass.AppointmentTypes[0].Code;
                selected_popup_appointment_type = apptclass.AppointmentTypes[0].Id;

                filter_appointment_class_types.Clear();
                foreach (var type in apptclass.AppointmentTypes)
                {
                    // Here the Title is the description alone, unlike the "Code - Description"
                    // titles of the search lists.
                    filter_appointment_class_types.Add(new SelectableIdDetailItem() { Id = type.Id.ToString("B"), Title = type.Description, Detail = type.Code });
                }
            }

            // Emergency and Note are reset for each popup, so values from an earlier slot are not
            // booked again.
            Emergency = false;
            Note = string.Empty;

            FormattedString dateText = new FormattedString();
            dateText.Spans.Add(new Span
            { Text = Strings.lbl_datetime + ": ", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold });
            // The slot start is shown as month/day/year with a 12-hour time.
            dateText.Spans.Add(new Span
            { Text = item.StartTime.ToString("M/dd/yyyy h:mm tt"), TextColor = Color.Black, FontSize = 16, FontAttributes = FontAttributes.None });
            DateTimePopup = dateText;

            FormattedString locText = new FormattedString();
            locText.Spans.Add(new Span
            { Text = Strings.lbl_location + ": ", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold });
            locText.Spans.Add(new Span
            { Text = this.location_selection, TextColor = Color.Black, FontSize = 16 });
            LocationPopup = locText;

            // ChairPopup is replaced only when the slot's chair is found. Otherwise it keeps the
            // text from an earlier popup.
            if (chairs != null && chairs.Count > 0)
            {
                var chr = chairs.FirstOrDefault(x => x.Id == item.ChairId);
                if (chr != null)
                {
                    FormattedString chairText = new FormattedString();
                    chairText.Spans.Add(new Span
                    { Text = Strings.lbl_chair + ": ", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold });
                    chairText.Spans.Add(new Span
                    { Text = chr.Name, TextColor = Color.Black, FontSize = 16 });
                    ChairPopup = chairText;
                }
            }

            FormattedString apptText = new FormattedString();
            apptText.Spans.Add(new Span
            { Text = Strings.lbl_appt_type + ": ", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold });
            // In class mode only the label span is added; the chosen type is shown through
            // TypePopupSelection instead.
            if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
            {
                apptText.Spans.Add(new Span
                { Text = this.ModeSelection, TextColor = Color.Black, FontSize = 16 });
            }
            AppointmentTypePopup = apptText;

            FormattedString minText = new FormattedString();
            minText.Spans.Add(new Span
            { Text = Strings.lbl_minutes + ": ", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold });
            // The default length comes from the selected type or class. With the edit right it
            // prefills the entry; without it, it is shown as text.
            var search_mins = string.Empty;
            if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
            { search_mins = cached_data.Types.Find(x => x.Id == selected_appointment_type).Minutes.ToString(); }
            else
            { search_mins = cached_data.Classes.Find(x => x.Id == selected_appointment_class).Minutes.ToString(); }
            if (!PopupMinutesEntryVis)
            {
                minText.Spans.Add(new Span
                { Text = search_mins , TextColor = Color.Black, FontSize = 16 });
            }
            else
            {
                // With the edit right the default is only prefilled. Later edits are normalized by
                // ValidateApptMinutes and sent by ScheduleAppointment.
                PopupMinutes = search_mins;
            }
            MinutesPopup = minText;
        }

        /// <summary>
        /// Chooses which list the shared picker page shows. Specialty, assistant and class-type
        /// lists are offered only while the popup is open.
        /// </summary>
        public void PrepareSearchPage(SearchType type)
        {
            // Stored so FilterSearch and SearchModalSelected know which picker is open.
            search_type_mode = type;

            // A new empty list is assigned first, so any combination not matched below, such as
            // Specialty outside the popup, shows empty with NoResults set.
            SearchItemsSource = new List<SelectableIdItem>();

            if (search_type_mode == SearchType.AppointmentTypeClass)
            {
                if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
                { SearchItemsSource = this.filter_appointment_types; }
                else
                { SearchItemsSource = this.filter_appointment_classes; }
            }
            else if (search_type_mode == SearchType.TypesFromClass && popup_mode == true)
            { SearchItemsSource = this.filter_appointment_class_types; }
            else if (search_type_mode == SearchType.Specialty && popup_mode == true)
            { SearchItemsSource = this.specialty_types; }
            else if (search_type_mode == SearchType.Provider)
            {
                if(popup_mode == true)
                { SearchItemsSource = this.specialty_providers; }
                else
                { SearchItemsSource = providers.Skip(1); }
            }
            else if (search_type_mode == SearchType.Assistant && popup_mode == true)
            { SearchItemsSource = this.specialty_assistants; }

            // The no-results flag also drives the empty state of the picker page.
            NoResults = SearchItemsSource.Count() == 0;
        }

        /// <summary>
        /// Changing the patient in the popup reloads that patient's specialties and resets the
        /// specialty, provider and assistant choices.
        /// </summary>
        public void PatientPopupSelected(string entity_id, string entity_name)
        {
            this.IsPageBusy = true;
            this.PageIndicatorMessage = Strings.ai_loading;

            // patient_id is the booking target from now on.
            this.patient_id = Guid.Parse(entity_id);
            PatientPopupSelection = entity_name;

            // The reply is handled by PopupPatientSpecialties, which clears IsPageBusy.
            Data.Specialties.DataFactory.GetPatientSpecialtiesAsync(Program.GetOcean(), patient_id, PopupPatientSpecialties);
        }

        private void PopupPatientSpecialties(IOceanAsyncResult<List<DapiPatientSpecialty>> ar)
        {
            if (ar != null)
            {
                patients_specialties = ar.Result ?? new List<DapiPatientSpecialty>();
                SpecialtyVis = patients_specialties.Count > 1;
            }

            // Rebuilt the same way as in GenerateLists, using the cached specialty types for
            // titles and codes.
            specialty_types.Clear();
            foreach (DapiPatientSpecialty type in patients_specialties)
            { specialty_types.Add(new SelectableIdDetailItem() { Id = type.SpecialtyId.ToString(), Title = cached_data.SpecialtyTypes.Where(x => x.Id == type.SpecialtyId).FirstOrDefault().Description, Detail = cached_data.SpecialtyTypes.Where(x => x.Id == type.SpecialtyId).FirstOrDefault().Code }); }

            // With no specialties, the earlier specialty, provider and assistant choices stay in
            // place.
            if (patients_specialties.Count > 0)
            { SetupSpecialty(patients_specialties[0]); }

            this.IsPageBusy = false;
        }

        /// <summary>
        /// A blank filter restores the full list for the current picker. Matching ignores case and
        /// checks the title and, where present, the code.
        /// </summary>
        public void FilterSearch(string str)
        {
            // Blank or whitespace-only text restores the list that PrepareSearchPage would show
            // for the open picker.
            if (string.IsNullOrWhiteSpace(str) || string.IsNullOrEmpty(str))
            {
                PrepareSearchPage(search_type_mode);
                return;
            }

            if (search_type_mode == SearchType.AppointmentTypeClass)
            {
                if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
                { SearchItemsSource = filter_appointment_types.Where(item => item.Title.ToUpper().Contains(str.ToUpper()) || item.Detail.ToUpper().Contains(str.ToUpper())).ToList(); }
                else
                { SearchItemsSource = filter_appointment_classes.Where(item => item.Title.ToUpper().Contains(str.ToUpper()) || item.Detail.ToUpper().Contains(str.ToUpper())).ToList(); }
            }
            else if (search_type_mode == SearchType.TypesFromClass && popup_mode == true)
            { SearchItemsSource = filter_appointment_class_types.Where(item => item.Title.ToUpper().Contains(str.ToUpper()) || item.Detail.ToUpper().Contains(str.ToUpper())).ToList(); }
            else if (search_type_mode == SearchType.Provider)
            {
                if (popup_mode == true)
                { SearchItemsSource = specialty_providers.Where(item => item.Title.ToUpper().Contains(str.ToUpper())).ToList(); }
                else
                { SearchItemsSource = providers.Where(item => item.Title.ToUpper().Contains(str.ToUpper())).ToList(); }
            }
            else if (search_type_mode == SearchType.Assistant && popup_mode == true)
            { SearchItemsSource = specialty_assistants.Where(item => item.Title.ToUpper().Contains(str.ToUpper())).ToList(); }
            else if (search_type_mode == SearchType.Specialty && popup_mode == true)
            { SearchItemsSource = specialty_types.Where(item => item.Title.ToUpper().Contains(str.ToUpper()) || item.Detail.ToUpper().Contains(str.ToUpper())).ToList(); }

            // Updated after filtering so the picker page can show its empty state.
            NoResults = SearchItemsSource.Count() == 0;
        }

        /// <summary>
        /// Applies a picker choice according to the picker that was open. The ids are the
        /// "B"-formatted GUIDs used when the lists were built, except for specialties, which use
        /// int ids.
        /// </summary>
        public void SearchModalSelected(SelectableIdItem selected)
        {
            if (search_type_mode == SearchType.AppointmentTypeClass)
            {
                if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
                {
                    // The "B"-formatted id is parsed back into a Guid and matched against the
                    // cached types.
                    var appttype = cached_data.Types.FirstOrDefault(x => x.Id == Guid.Parse(selected.Id));
                    ModeSelection = appttype.Code;
                    // Choosing a type or class also fills the search length with its default
                    // minutes.
                    SearchMinutes = appttype.Minutes.ToString();

                    this.selected_appointment_type = appttype.Id;
                    // Clearing the class keeps only one of the two ids set, which Search relies
                    // on.
                    this.selected_appointment_class = Guid.Empty;
                }
                else
                {
                    var apptclass = cached_data.Classes.FirstOrDefault(x => x.Id == Guid.Parse(selected.Id));
                    ModeSelection = apptclass.Code;
                    SearchMinutes = apptclass.Minutes.ToString();

                    this.selected_appointment_class = apptclass.Id;
                    this.selected_appointment_type = Guid.Empty;
                }
            }
            else if (search_type_mode == SearchType.TypesFromClass && popup_mode == true)
            {
                // The class is found from the search selection, then the type inside it by the
                // picked id.
                var appttype = this.cached_data.Classes.FirstOrDefault(x => x.Id == selected_appointment_class).AppointmentTypes.FirstOrDefault(x => x.Id == Guid.Parse(selected.Id));
                TypePopupSelection = appttype.Code;
                this.selected_popup_appointment_type = appttype.Id;
            }
            else if (search_type_mode == SearchType.Provider)
            {
                if (popup_mode == true)
                {
                    // Ids are compared as strings. Both sides are "B"-formatted text built from
                    // the same data.
                    var provider = this.specialty_providers.FirstOrDefault(x => x.Id == selected.Id);
                    ProviderPopupSelection = provider.Title;
                    provider_popup_id = Guid.Parse(selected.Id);
                }
                else
                {
                    // This branch also writes the popup provider fields. The search filter itself
                    // is set by ProviderSelected.
                    var provider = this.providers.FirstOrDefault(x => x.Id == selected.Id);
                    ProviderPopupSelection = provider.Title;
                    provider_popup_id = Guid.Parse(selected.Id);
                }
            }
            else if (search_type_mode == SearchType.Assistant && popup_mode == true)
            {
                var assistant = this.specialty_assistants.FirstOrDefault(x => x.Id == selected.Id);
                // The "N/A" row parses to Guid.Empty, which ScheduleAppointment treats as "no
                // assistant".
                assistant_popup_id = Guid.Parse(selected.Id);
                // The "N/A" row carries an empty GUID, so the label returns to the select prompt.
                if (assistant_popup_id == Guid.Empty)
                {
                    AssistantPopupSelection = Strings.btn_select;
                }
                else
                {
                    AssistantPopupSelection = assistant.Title;
                }
            }
            else if (search_type_mode == SearchType.Specialty && popup_mode == true)
            {
                // Specialty ids are int text, so they are parsed with int.Parse, not as GUIDs.
                var pat_spectialty = this.patients_specialties.FirstOrDefault(x => x.SpecialtyId == int.Parse(selected.Id));
                SetupSpecialty(pat_spectialty);
            }
        }

        /// <summary>
        /// Forces a full reload from the server by deleting the cache entry before loading again.
        /// </summary>
        public void ClearAllCacheData()
        {
            // The cache entry is deleted before loading, so the next read finds no expiry to
            // trust.
            Program.GetCache().DeleteData(FileCache.CacheScope.Server, "ScheduleSearchCachedOptions");
            // cached_data is dropped here and assigned again by LoadCachedData from its cache
            // read.
            this.cached_data = null;
            LoadCachedData();
        }

        public bool MeetsMinimumRequirements()
        {
            // A location plus either a class or a type is enough. For example, a location and a
            // class with an empty type returns true.
            return this.selected_location != Guid.Empty && (this.selected_appointment_class != Guid.Empty || this.selected_appointment_type != Guid.Empty);
        }

        /// <summary>
        /// Builds and posts the booking. The popup provider wins; when none was picked, the
        /// provider used as a search filter is sent.
        /// </summary>
        public void ScheduleAppointment(OpenReservationItem item)
        {
            // The busy indicator stays on until PostAppointmentScheduled turns it off.
            IsPageBusy = true;
            PageIndicatorMessage = Strings.ai_saving;

            // A new Guid is made on the client for each booking. ScheduleColumnId takes the slot's
            // chair, and the date and times come from the chosen slot.
            new_app = new AppointmentNew()
            {
                Id = Guid.NewGuid(),
                ScheduleColumnId = item.ChairId,
                SpecialtyTypeId = selected_patient_spec,
                Date = item.Date,
                StartTime = item.StartTime,
                EndTime = item.EndTime,

                PatientId = patient_id,
                AppointmentTypeId = selected_popup_appointment_type,
                LocationId = this.selected_location,
                ProviderId = (provider_popup_id != Guid.Empty ? provider_popup_id : this.selected_provider),
                Note = Note,
                IsEmergency = Emergency,
            };
            // The assistant is set only when one was chosen, so "N/A" leaves it unset.
            if (this.assistant_popup_id != Guid.Empty)
            {
                new_app.AssistantId = this.assistant_popup_id;
            }

            // A typed length is sent as an override only for users who can edit it and only when
            // it is not blank.
            if (PopupMinutesEntryVis)
            {
                if (!string.IsNullOrEmpty(PopupMinutes?.Trim()))
                {
                    // PopupMinutes is parsed with int.Parse. OverrideMinutes is set alongside so
                    // the typed length is flagged as an override.
                    new_app.Minutes = int.Parse(PopupMinutes);
                    new_app.OverrideMinutes = true;
                }
            }

            // The reply is handled by PostAppointmentScheduled.
            Data.Schedule.DataFactory.PostAppointmentAsync(Program.GetOcean(), new_app, callback: PostAppointmentScheduled);
        }

        /// <summary>
        /// Normalizes the typed length. Blank or 0 restores the default. Other values round up to
        /// the location's slot unit, for example 50 with a 15-minute unit gives 60 (50 - 5 + 15).
        /// Any lookup or parse exception leaves the value unchanged.
        /// </summary>
        public void ValidateApptMinutes()
        {
            try
            {
                int minutes = 0;
                if (SearchByMode == (int)ScheduleSearchMode.Appointment_Type)
                {
                    // The default comes from the selected type in type mode or from the selected
                    // class in class mode.
                    minutes = cached_data.Types.Find(x => x.Id == selected_appointment_type).Minutes;
                }
                else
                {
                    minutes = cached_data.Classes.Find(x => x.Id == selected_appointment_class).Minutes;
                }

                // An empty entry or "0" gets the default back; with a 30-minute type it becomes
                // "30".
                if (string.IsNullOrEmpty(PopupMinutes) || (!string.IsNullOrEmpty(PopupMinutes) && int.Parse(PopupMinutes) == 0))
                {
                    this.PopupMinutes = minutes.ToString();
                }
                else
                {
                    // The slot unit comes from the LocationItems entry matching the searched
                    // location.
                    int slot = LocationItems.Where(x => Guid.Parse(x.ID) == selected_location).FirstOrDefault().SlotUnit;
                    // A slot unit of 0 means no rounding.
                    if (slot != 0)
                    {
                        // For 50 minutes with a 15-minute unit the remainder is 5; for 45 it is 0
                        // and the value is left as typed.
                        int remain = int.Parse(PopupMinutes) % slot;
                        if (remain != 0)
                        {
                            this.PopupMinutes = (int.Parse(PopupMinutes) - remain + slot).ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The result callback can arrive off the UI thread. Messaging and events are raised on the
        /// main thread.
        /// </summary>
        private void PostAppointmentScheduled(IOceanAsyncResult<Guid> result)
        {
            // IsPageBusy is cleared from the callback's thread, before the dispatch to the main
            // thread.
            IsPageBusy = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // An empty returned id is treated as a failed booking.
                if (result != null && result.Result != Guid.Empty)
                {
                    // The message is filled with the patient name, the booked date in the locale's
                    // short date pattern and the start time in 12-hour form.
                    string full_message = String.Format(Strings.pu_sch_search_message, patient_name, new_app.Date.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern),
                        new_app.StartTime.Value.ToString("h:mm tt"));
                    // Other pages listen for "AddedAppointment" and receive the booked date as
                    // text.
                    MessagingCenter.Send<string, String>(String.Empty, "AddedAppointment", new_app.Date.ToString());
                    OnScheduledSuccess(full_message);
                }
                else
                {
                    // Both a null result object and an empty returned id end up here.
                    OnScheduledFailure();
                }
            });
        }

        #region ScheduleSearchViewModel Properties

        /// <summary>
        /// Setting a new mode clears the current type or class selection through ModeSelected.
        /// </summary>
        public int SearchByMode
        {
            get { return search_by_mode; }
            set
            {
                if (search_by_mode != value)
                {
                    search_by_mode = value;
                    ModeSelected(search_by_mode);
                    OnPropertyChanged("SearchByMode");
                }
            }
        }

        public string ModeSelectedLabel
        {
            get { return mode_selected_label; }
            set
            {
                if (mode_selected_label != value)
                {
                    mode_selected_label = value;
                    OnPropertyChanged("ModeSelectedLabel");
                }
            }
        }

        public string ModeSelection
        {
            get { return mode_selection; }
            // The setter is protected, so only code in this class changes the shown type or class
            // code.
            protected set
            {
                if (mode_selection != value)
                {
                    mode_selection = value;
                    OnPropertyChanged("ModeSelection");
                }
            }
        }

        /// <summary>
        /// Besides the button label, this text is copied into every result row and into the popup's
        /// location line.
        /// </summary>
        public string LocationSelection
        {
            get { return location_selection; }
            set
            {
                if (location_selection != value)
                {
                    location_selection = value;
                    OnPropertyChanged("LocationSelection");
                }
            }
        }

        public string ProviderSelection
        {
            get { return provider_selection; }
            set
            {
                if (provider_selection != value)
                {
                    provider_selection = value;
                    OnPropertyChanged("ProviderSelection");
                }
            }
        }

        public string TypePopupSelection
        {
            get { return type_popup_selection; }
            set
            {
                if (type_popup_selection != value)
                {
                    type_popup_selection = value;
                    OnPropertyChanged("TypePopupSelection");
                }
            }
        }

        public string PatientPopupSelection
        {
            get { return patient_popup_selection; }
            set
            {
                if (patient_popup_selection != value)
                {
                    patient_popup_selection = value;
                    OnPropertyChanged("PatientPopupSelection");
                }
            }
        }

        public string ProviderPopupSelection
        {
            get { return provider_popup_selection; }
            set
            {
                if (provider_popup_selection != value)
                {
                    provider_popup_selection = value;
                    OnPropertyChanged("ProviderPopupSelection");
                }
            }
        }

        public string AssistantPopupSelection
        {
            get { return assistant_popup_selection; }
            set
            {
                if (assistant_popup_selection != value)
                {
                    assistant_popup_selection = value;
                    OnPropertyChanged("AssistantPopupSelection");
                }
            }
        }

        public FormattedString DateTimePopup
        {
            get { return datetime_popup; }
            set
            {
                if (datetime_popup != value)
                {
                    datetime_popup = value;
                    OnPropertyChanged("DateTimePopup");
                }
            }
        }

        public FormattedString LocationPopup
        {
            get { return location_popup; }
            set
            {
                if (location_popup != value)
                {
                    location_popup = value;
                    OnPropertyChanged("LocationPopup");
                }
            }
        }

        public FormattedString ChairPopup
        {
            get { return chair_popup; }
            set
            {
                if (chair_popup != value)
                {
                    chair_popup = value;
                    OnPropertyChanged("ChairPopup");
                }
            }
        }

        public FormattedString AppointmentTypePopup
        {
            get { return appt_type_popup; }
            set
            {
                if (appt_type_popup != value)
                {
                    appt_type_popup = value;
                    OnPropertyChanged("AppointmentTypePopup");
                }
            }
        }

        public FormattedString MinutesPopup
        {
            get { return mins_popup; }
            set
            {
                if (mins_popup != value)
                {
                    mins_popup = value;
                    OnPropertyChanged("MinutesPopup");
                }
            }
        }

        public List<SelectableIdItem> LocationList
        {
            get { return this.locations; }
            set
            {
                if (this.locations != value)
                {
                    this.locations = value;
                    OnPropertyChanged("LocationList");
                }
            }
        }

        /// <summary>
        /// The same object as the providers field. Replacing it through the setter changes what
        /// SetupSpecialty filters and what the provider picker shows.
        /// </summary>
        public List<SelectableEmployeeItem> ProviderList
        {
            get { return this.providers; }
            set
            {
                if (this.providers != value)
                {
                    this.providers = value;
                    OnPropertyChanged("ProviderList");
                }
            }
        }

        public List<SelectableEmployeeItem> AssistantList
        {
            get { return assistants; }
            set
            {
                if (assistants != value)
                {
                    assistants = value;
                    OnPropertyChanged("AssistantList");
                }
            }
        }

        /// <summary>
        /// Bound to the results list; it is null after a search with no results and an empty list
        /// while a search is running.
        /// </summary>
        public List<OpenReservationItem> OpenReservations
        {
            get { return this.reservation_itemsource; }
            set
            {
                if (reservation_itemsource != value)
                {
                    reservation_itemsource = value;
                    OnPropertyChanged("OpenReservations");
                }
            }
        }

        /// <summary>
        /// Reassigned by PrepareSearchPage and FilterSearch each time the picker page content
        /// changes.
        /// </summary>
        public IEnumerable<SelectableIdItem> SearchItemsSource
        {
            get { return itemsource; }
            set
            {
                if (itemsource != value)
                {
                    itemsource = value;
                    OnPropertyChanged("SearchItemsSource");
                }
            }
        }

        public bool UpdateApptPref
        {
            get { return update_appt_pref; }
            set
            {
                if (update_appt_pref != value)
                {
                    update_appt_pref = value;
                    OnPropertyChanged("UpdateApptPref");
                }

            }
        }

        /// <summary>
        /// Unlike the setters above, these raise PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool Morning
        {
            get { return morn; }
            set
            {
                if (morn != value)
                {
                    morn = value;
                }
                OnPropertyChanged("Morning");
            }
        }

        public bool Afternoon
        {
            get { return noon; }
            set
            {
                if (noon != value)
                {
                    noon = value;
                }
                OnPropertyChanged("Afternoon");
            }
        }

        public bool MondayPref
        {
            get { return mon_pref; }
            set
            {
                if (mon_pref != value)
                {
                    mon_pref = value;
                }
                OnPropertyChanged("MondayPref");
            }
        }

        public bool TuesdayPref
        {
            get { return tue_pref; }
            set
            {
                if (tue_pref != value)
                {
                    tue_pref = value;
                }
                OnPropertyChanged("TuesdayPref");
            }
        }

        public bool WednesdayPref
        {
            get { return wed_pref; }
            set
            {
                if (wed_pref != value)
                {
                    wed_pref = value;
                }
                OnPropertyChanged("WednesdayPref");
            }
        }

        public bool ThursdayPref
        {
            get { return thu_pref; }
            set
            {
                if (thu_pref != value)
                {
                    thu_pref = value;
                }
                OnPropertyChanged("ThursdayPref");
            }
        }

        public bool FridayPref
        {
            get { return fri_pref; }
            set
            {
                if (fri_pref != value)
                {
                    fri_pref = value;
                }
                OnPropertyChanged("FridayPref");
            }
        }

        public bool SaturdayPref
        {
            get { return sat_pref; }
            set
            {
                if (sat_pref != value)
                {
                    sat_pref = value;
                }
                OnPropertyChanged("SaturdayPref");
            }
        }

        public bool SundayPref
        {
            get { return sun_pref; }
            set
            {
                if (sun_pref != value)
                {
                    sun_pref = value;
                }
                OnPropertyChanged("SundayPref");
            }
        }

        public bool UsePatPreferred
        {
            get { return use_pat_preferred; }
            set
            {
                if (use_pat_preferred != value)
                {
                    use_pat_preferred = value;
                }
                OnPropertyChanged("UsePatPreferred");
            }
        }

        /// <summary>
        /// Shared by the results view and the picker page; Search, ReservationsLoaded,
        /// PrepareSearchPage and FilterSearch all set it.
        /// </summary>
        public bool NoResults
        {
            get { return no_results; }
            protected set
            {
                if (no_results != value)
                {
                    no_results = value;
                }
                OnPropertyChanged("NoResults");
            }
        }

        public string Placeholder
        {
            get { return placeholder; }
            protected set
            {
                if (placeholder != value)
                {
                    placeholder = value;
                }
                OnPropertyChanged("Placeholder");
            }
        }

        /// <summary>
        /// Shown from the start of Search until ReservationsLoaded handles the reply.
        /// </summary>
        public bool ActivityVis
        {
            get { return activity_vis; }
            protected set
            {
                if (activity_vis != value)
                {
                    activity_vis = value;
                }
                OnPropertyChanged("ActivityVis");
            }
        }

        public string Note
        {
            get { return note; }
            set
            {
                if (note != value)
                {
                    note = value;
                }
                OnPropertyChanged("Note");
            }
        }

        /// <summary>
        /// Filled when a type or class is picked and parsed with int.Parse by Search, so it must
        /// stay numeric when not blank.
        /// </summary>
        public string SearchMinutes
        {
            get { return search_minutes; }
            set
            {
                if (search_minutes != value)
                {
                    search_minutes = value;
                }
                OnPropertyChanged("SearchMinutes");
            }
        }

        public string SpecialtyDesc
        {
            get { return specialty_desc; }
            set
            {
                if (specialty_desc != value)
                {
                    specialty_desc = value;
                }
                OnPropertyChanged("SpecialtyDesc");
            }
        }

        public bool SpecialtyVis
        {
            get { return specialty_vis; }
            set
            {
                if (specialty_vis != value)
                {
                    specialty_vis = value;
                }
                OnPropertyChanged("SpecialtyVis");
            }
        }

        public bool Emergency
        {
            get { return emergency; }
            set
            {
                if (emergency != value)
                {
                    emergency = value;
                }
                OnPropertyChanged("Emergency");
            }
        }

        public bool ApptTypePopupVis
        {
            get { return appt_type_popup_vis; }
            set
            {
                if (appt_type_popup_vis != value)
                {
                    appt_type_popup_vis = value;
                }
                OnPropertyChanged("ApptTypePopupVis");
            }
        }

        public DateTime StartDate
        {
            get { return start_date; }
            set
            {
                if (start_date != value)
                {
                    start_date = value;
                }
                OnPropertyChanged("StartDate");
            }
        }

        public DateTime EndDate
        {
            get { return end_date; }
            set
            {
                if (end_date != value)
                {
                    end_date = value;
                }
                OnPropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Holds the typed booking length as text. ValidateApptMinutes normalizes it and
        /// ScheduleAppointment parses it.
        /// </summary>
        public string PopupMinutes
        {
            get { return popup_minutes; }
            set
            {
                if (popup_minutes != value)
                {
                    popup_minutes = value;
                }
                OnPropertyChanged("PopupMinutes");
            }
        }

        /// <summary>
        /// Decides both whether the minutes entry is editable and whether ScheduleAppointment sends
        /// an override.
        /// </summary>
        public bool PopupMinutesEntryVis
        {
            get { return popup_minutes_entry_vis; }
            set
            {
                if (popup_minutes_entry_vis != value)
                {
                    popup_minutes_entry_vis = value;
                }
                OnPropertyChanged("PopupMinutesEntryVis");
            }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Called inside the main-thread dispatch of PostAppointmentScheduled, so handlers run on
        /// the UI thread. The null check skips raising when nobody subscribed.
        /// </summary>
        private void OnScheduledSuccess(string popup_message)
        {
            if (ScheduledSuccess != null)
            { ScheduledSuccess(this, new ContentEventArgs() { Content = popup_message }); }
        }

        /// <summary>
        /// Raised the same way as the success event, with empty arguments.
        /// </summary>
        private void OnScheduledFailure()
        {
            if (ScheduledFailure != null)
            { ScheduledFailure(this, EventArgs.Empty); }
        }
        #endregion
    }
}
