/*
 * Backs a care call list screen with three filters (status, date range and employee), each shown
 * as a dropdown, and reloads the list when a filter changes. The constructor builds the status and
 * date range options synchronously and restores earlier picks from the encrypted server-scoped
 * cache. It then starts an asynchronous employee fetch, and the first care call query on this path
 * runs from that fetch's callback, because the query needs EmployeeSelection. ItemSelectedCommand
 * saves each new pick under "CareCallSelection" plus the filter type name, closes the dropdown and
 * calls LoadCareCalls. That method's callback refills FilteredItemsSource and starts profile
 * thumbnail loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MineVik.Data.CareCalls;
using MineVik.Data.Entities;
using static MineVik.Data.Core.FileCache;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.CareCalls;
using MineVik.DataModel.Employees;
using MineVik.DataModel.Entities;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels
{
    public class CareCallsViewModel : BaseViewModel
    {

        //Filters
        CareCallStatus status_selection;
        /// <summary>
        /// Holds one of DateRangeOptionList's entries or the restored cached object. The Custom
        /// entry has MinValue as both bounds, and its real bounds are kept in the custom date
        /// fields below.
        /// </summary>
        CareCallDateRange date_range_selection;
        Employee employee_selection;
        List<CareCallStatus> status_option_list;
        List<CareCallDateRange> date_range_option_list;
        List<Employee> employee_option_list;

        //List
        ObservableCollection<CareCallInfo> filtered_items_source;

        //Visibility
        bool status_list_visible;
        bool date_range_list_visible;
        bool employee_list_visible;
        bool has_results;
        bool custom_date_range_visible;

        //Custom Date Range
        DateTime custom_start_date;
        /// <summary>
        /// Together with custom_start_date, this is kept in local time. DateTime.MinValue in either
        /// field means "not set", and LoadCareCalls and SetCustomDateRange skip the query in that
        /// case.
        /// </summary>
        DateTime custom_end_date;

        //Arrow changing
        ImageSource status_arrow_image;
        ImageSource date_range_arrow_image;
        ImageSource employee_arrow_image;
        /// <summary>
        /// Started on FilteredItemsSource after each successful load, and cancelled on each filter
        /// pick and in OnDisappearing.
        /// </summary>
        ProfileThumbnailLoader _prof_img_loader;
        DataTemplate filtered_item_template;

        /// <summary>
        /// Keys read by the setup methods must match the keys written by ItemSelectedCommand,
        /// GetEmployeesCallback and SetCustomDateRange, or saved picks are not found.
        /// </summary>
        OceanFileCache cache;

        public CareCallsViewModel()
        {
            // HasResults starts true so the view does not show the empty state before the first
            // query returns. GetCareCallInfosCallback then sets it from the loaded list.
            HasResults = true;
            StatusListVisible = false;
            DateRangeListVisible = false;
            EmployeeListVisible = false;

            StatusArrowImage = "down_dropdown.png";
            DateRangeArrowImage = "down_dropdown.png";
            EmployeeArrowImage = "down_dropdown.png";

            _prof_img_loader = new ProfileThumbnailLoader();

            FilteredItemsSource = new ObservableCollection<CareCallInfo>();
            FilteredItemTemplate = new DataTemplate(typeof(CareCallCell));
            // cache must be assigned before the setup calls below, because they read saved
            // selections from it.
            cache = Program.GetOceanCache();

            // StatusSelection and DateRangeSelection are set synchronously by these calls, so both
            // are non-null before any command exists. EmployeeSelection stays null until
            // GetEmployeesCallback runs.
            StatusOptionList = SetupStatusOptions();

            DateRangeOptionList = SetupDateRangeOptions();

            // No care call query is made here. The first one comes from GetEmployeesCallback, once
            // an employee selection exists.
            SetupEmployeeOptions();

            // FilterOption carries the filter type and the chosen value in the matching type_*
            // field, and each branch reads only that field.
            ItemSelectedCommand = new Command<FilterOption>((parameter) =>
            {
                //cancel image loading
                _prof_img_loader.Cancel();

                // Each branch logs the old and new value, stores the pick, then calls the matching
                // toggle method. When the pick came from the open dropdown, the toggle closes it
                // and turns its arrow back down.
                if (parameter.type == FilterType.Status)
                {
                    Trace.WriteLine("CARECALLS", "User changed status from " + StatusSelection.Title +
                     " to " + parameter.type_status.Title);
                    StatusSelection = parameter.type_status;

                    // This is the same key SetupStatusOptions reads. The whole CareCallStatus
                    // object is stored, not just its enum value.
                    cache.SetEncryptedTempData(CacheScope.Server, "CareCallSelection" + FilterType.Status.ToString(),
                    StatusSelection);

                    StatusSelected();
                }
                else if (parameter.type == FilterType.DateRange)
                {
                    Trace.WriteLine("CARECALLS", "User changed date range from " + DateRangeSelection.Title +
                        " to " + parameter.type_dateRange.Title);
                    DateRangeSelection = parameter.type_dateRange;

                    cache.SetEncryptedTempData(CacheScope.Server, "CareCallSelection" + FilterType.DateRange.ToString(),
                    DateRangeSelection);

                    DateRangeSelected();
                }
                else if (parameter.type == FilterType.Employee)
                {
                    Trace.WriteLine("CARECALLS", "User changed employee from " + EmployeeSelection.ToString() + " to "
                    + parameter.type_employee.ToString());
                    EmployeeSelection = parameter.type_employee;

                    // Only the employee ID is stored, wrapped in a CacheString.
                    // GetEmployeesCallback looks it up among freshly fetched employees rather than
                    // reusing a cached object.
                    cache.SetEncryptedTempData(CacheScope.Server, "CareCallSelection" + FilterType.Employee.ToString(),
                    new CacheString { Data = EmployeeSelection.ID });
                    
                    EmployeeSelected();
                }
                // Runs after any FilterOption, including one whose type matches none of the
                // branches, so the list is reloaded with the current selections.
                LoadCareCalls();
            });

            // Only opens or closes a dropdown. Selections and the loaded list are unchanged.
            DownArrowClickedCommand = new Command<FilterType>((parameter) =>
            {
                if (parameter == FilterType.Status)
                    StatusSelected();
                else if (parameter == FilterType.DateRange)
                    DateRangeSelected();
                else if (parameter == FilterType.Employee)
                    EmployeeSelected();
            });

            RefreshCareCallListCommand = new Command(() =>
            {
                LoadCareCalls();
            });

        }

        /// <summary>
        /// Stops thumbnail loading. The loaded list and the selections stay as they are.
        /// </summary>
        public void OnDisappearing()
        {
            _prof_img_loader.Cancel();
        }

        List<CareCallStatus> SetupStatusOptions()
        {
            // Index 1, the Open entry, is the default below, so reordering these entries changes
            // the default.
            var list_to_return = new List<CareCallStatus>()
            {
                new CareCallStatus()
                {
                    Status = eCareCallStatus.Both,
                    Title = Resources.Strings.op_all,
                },
                  new CareCallStatus()
                    {
                        Status = eCareCallStatus.Open,
                        Title = Resources.Strings.op_status_open,
                    },
                    new CareCallStatus()
                    {
                        Status = eCareCallStatus.Closed,
                        Title = Resources.Strings.op_status_closed,
                    },
                };

            var selectedStatus = cache.GetEncryptedTempData<CareCallStatus>(CacheScope.Server,
            "CareCallSelection" + FilterType.Status.ToString());
            // Contains relies on CareCallStatus equality with these new entries. The restored
            // object keeps its cached Status, but its Title is replaced with that of the list
            // entry with the same Status, so the shown text follows the current resources.
            if (selectedStatus != null && list_to_return.Contains(selectedStatus))
            {
                selectedStatus.Title = list_to_return.Find(x => x.Status == selectedStatus.Status).Title;
                StatusSelection = selectedStatus;
                Trace.WriteLine("CARECALLS", "Loaded cached status: " + StatusSelection.Title);
            }
            else
            {
                // The default is Open.
                StatusSelection = list_to_return[1];
                Trace.WriteLine("CARECALLS", "Set Default Status to: " + StatusSelection.Title);
            }

            return list_to_return;
        }

        List<CareCallDateRange> SetupDateRangeOptions()
        {
            var list_to_return = new List<CareCallDateRange>();

            // now is local midnight of the current day, and each preset ends at the midnight after
            // its last day. Today runs from now to now+1. Week runs from Sunday to the next
            // Sunday: on a Wednesday DayOfWeek is 3, so the range is now-3 to now+4. Month runs
            // from the 1st to the 1st of the next month, and December rolls to 1 January of the
            // next year. Custom holds MinValue in both bounds. The presets are built once, so they
            // reflect the day this view model was created.
            var now = Program.DateNow.Date;

            //last 90 days
            list_to_return.Add(new CareCallDateRange
            {
                StartDate = now.AddDays(-90),
                EndDate = now.AddDays(1),
                Title = Resources.Strings.op_date_range_last_ninety_days
            });

            //today
            list_to_return.Add(new CareCallDateRange
            {
                StartDate = now,
                EndDate = now.AddDays(1),
                Title = Resources.Strings.op_date_range_today
            });

            //week
            list_to_return.Add(new CareCallDateRange
            {
                StartDate = now.AddDays(-((int)now.DayOfWeek)),
                EndDate = now.AddDays(7 - (int)now.DayOfWeek),
                Title = Resources.Strings.op_date_range_week
            });

            //month
            list_to_return.Add(new CareCallDateRange
            {
                StartDate = new DateTime(now.Year, now.Month, 1),
                EndDate = new DateTime(now.Month < 12 ? now.Year : now.Year + 1, now.Month < 12 ? now.Month + 1 : 1, 1),
                Title = Resources.Strings.op_date_range_month
            });

            //Custom
            list_to_return.Add(new CareCallDateRange
            {
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MinValue,
                Title = Resources.Strings.op_custom,
            });

            var selectedDateRange = cache.GetEncryptedTempData<CareCallDateRange>(CacheScope.Server,
            "CareCallSelection" + FilterType.DateRange.ToString());
            // The custom dates are loaded whichever range is restored, so choosing Custom later
            // shows the last saved dates.
            CustomStartDate = FromCachedUtc(cache.GetEncryptedTempData<DateTime>(CacheScope.Server, "CareCallCustomStartDate"));
            CustomEndDate = FromCachedUtc(cache.GetEncryptedTempData<DateTime>(CacheScope.Server, "CareCallCustomEndDate"));
            // Title must also be non-null. The restored Title is then replaced from the entry with
            // the same StartDate and EndDate. The Custom entry, with both bounds at MinValue, is
            // how a saved Custom choice is matched.
            if (selectedDateRange != null && list_to_return.Contains(selectedDateRange) && selectedDateRange.Title != null)
            {
                selectedDateRange.Title = list_to_return.Find(
                    x => x.StartDate == selectedDateRange.StartDate && x.EndDate == selectedDateRange.EndDate).Title;
                DateRangeSelection = selectedDateRange;
                Trace.WriteLine("CARECALLS", "Loaded cached status: " + DateRangeSelection.Title);
                // Custom is recognised by comparing the title with the resource text, as in
                // DateRangeSelected and LoadCareCalls. When Custom is restored, the custom date
                // panel is shown straight away.
                if (DateRangeSelection.Title == Resources.Strings.op_custom)
                {
                    CustomDateRangeVisible = true;
                }

            }
            else
            {
                // The default is Today.
                DateRangeSelection = list_to_return[1];
                Trace.WriteLine("CARECALLS", "Set Default Date Range to: " + DateRangeSelection.Title);
            }

            return list_to_return;
        }

        /// <summary>
        /// SetCustomDateRange stores custom dates as UTC, and this turns them back into local time.
        /// MinValue, the "not set" marker, is returned untouched. Converting it in a zone east of
        /// UTC would move it off MinValue and make an unset date look set.
        /// </summary>
        static DateTime FromCachedUtc(DateTime value)
        {
            return value == DateTime.MinValue ? value : value.ToLocalTime();
        }

        void SetupEmployeeOptions()
        {
            // This busy indicator is cleared only by GetCareCallInfosCallback, or in LoadCareCalls
            // when custom dates are missing, because the employee callback goes straight into
            // LoadCareCalls.
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading_filters;

            // The result, or a cancelled result, arrives in GetEmployeesCallback.
            Data.Entities.DataFactory.GetEntityListAsync(Program.GetOcean(), enumEntityType.Employee, "%"
                                           , new OceanAsyncCallback<List<DataModel.Core.Entities.IEntity>>(GetEmployeesCallback));
        }

        void GetEmployeesCallback(IOceanAsyncResult<List<DataModel.Core.Entities.IEntity>> ar)
        {
            // The first two entries are not real employees: their IDs are the localized All and
            // Unassigned texts. That ID is what LoadCareCalls passes to the query and what gets
            // cached, and index 0 (All) is the fallback selection.
            var list = new List<Employee>();
            list.Add(new Employee
            {
                ID = Resources.Strings.op_all
            });

            list.Add(new Employee
            {
                ID = Resources.Strings.op_unassigned
            });


            // On a cancelled or empty result EmployeeOptionList and EmployeeSelection are left as
            // they were, or set to the fixed entries with All if nothing was selected yet, and
            // LoadCareCalls below still runs.
            if (!ar.Cancel && ar.Result != null) //ignore cast errors, employees are employees.
            {
                // Only ID, Name and IndexName are copied from each entity into a new Employee.
                foreach (var employee in ar.Result)
                {
                    list.Add(new Employee
                    {
                        ID = employee.ID,
                        Name = employee.Name,
                        IndexName = employee.IndexName,
                    });
                }

                // The list is published before the cache lookup, so employee_option_list[0] in
                // both fallback paths below is the All entry of this list.
                EmployeeOptionList = list;

                // Any exception while reading the saved ID or comparing it lands in the catch. The
                // catch does the same as the not-found path: it selects All and overwrites the
                // saved ID with it.
                try
                {
                    var selectedEmployeeId = cache.GetEncryptedTempData<CacheString>(CacheScope.Server,
                    "CareCallSelection" + FilterType.Employee.ToString()).Data;
                    // Matching is by ID only. A saved ID of an employee no longer returned gives
                    // null, and so does an All or Unassigned text saved under another language;
                    // either case falls back to All.
                    var selectedEmployee = list.FirstOrDefault(x => x.ID.Equals(selectedEmployeeId));
                    if (selectedEmployee != null)
                    {
                        EmployeeSelection = selectedEmployee;
                        Trace.WriteLine("CARECALLS", "Loaded employee id: " + EmployeeSelection.ID);
                    }
                    else
                    {
                        EmployeeSelection = employee_option_list[0];

                        // Saving All here means the next start finds a match directly.
                        cache.SetEncryptedTempData(CacheScope.Server, "CareCallSelection" + FilterType.Employee.ToString(),
                        new CacheString { Data = EmployeeSelection.ID });

                        Trace.WriteLine("CARECALLS", "Loaded default employee id: " + EmployeeSelection.ID);
                    }
                }
                catch
                {
                    EmployeeSelection = employee_option_list[0];

                    cache.SetEncryptedTempData(CacheScope.Server, "CareCallSelection" + FilterType.Employee.ToString(),
                    new CacheString { Data = EmployeeSelection.ID });

                    Trace.WriteLine("CARECALLS", "Loaded default employee id: " + EmployeeSelection.ID);
                }
            }
            else if (EmployeeSelection == null)
            {
                EmployeeOptionList = list;
                EmployeeSelection = list[0];
            }

            // Every branch above leaves EmployeeSelection non-null, and LoadCareCalls reads its ID
            // for the query.
            LoadCareCalls();
        }

        #region Interface

        /// <summary>
        /// The parameter names which filter's dropdown to toggle.
        /// </summary>
        public ICommand DownArrowClickedCommand { get; protected set; }

        public ICommand ItemSelectedCommand { get; protected set; }

        public ICommand RefreshCareCallListCommand { get; protected set; }

        /// <summary>
        /// Saves and applies the custom dates only when both are set and the start is not after the
        /// end. Otherwise it does nothing, and the previous list stays. Dates are stored as the UTC
        /// instants of local midnights; for example, a start of 3 March in UTC+2 is stored as 2
        /// March 22:00 UTC. It does not switch DateRangeSelection to Custom, so LoadCareCalls uses
        /// these dates only if Custom is already selected.
        /// </summary>
        public void SetCustomDateRange()
        {
            if (CustomStartDate.Date.ToUniversalTime() <= CustomEndDate.Date.ToUniversalTime() &&
                CustomStartDate != DateTime.MinValue && CustomEndDate != DateTime.MinValue)
            {
                cache.SetEncryptedTempData(CacheScope.Server, "CareCallCustomStartDate", CustomStartDate.Date.ToUniversalTime());
                cache.SetEncryptedTempData(CacheScope.Server, "CareCallCustomEndDate", CustomEndDate.Date.ToUniversalTime());

                LoadCareCalls();
            }
        }

        /// <summary>
        /// Toggles its own dropdown and closes the other two, resetting their arrows, so at most
        /// one list is open after any of these three methods.
        /// </summary>
        void StatusSelected()
        {
            if (StatusListVisible)
            {
                StatusListVisible = false;
                StatusArrowImage = "down_dropdown.png";
            }
            else
            {
                StatusListVisible = true;
                StatusArrowImage = "up_dropdown.png";
            }
            DateRangeListVisible = false;
            EmployeeListVisible = false;
            DateRangeArrowImage = "down_dropdown.png";
            EmployeeArrowImage = "down_dropdown.png";
        }

        void DateRangeSelected()
        {
            if (DateRangeListVisible)
            {
                DateRangeListVisible = false;
                DateRangeArrowImage = "down_dropdown.png";
            }
            else
            {
                DateRangeListVisible = true;
                DateRangeArrowImage = "up_dropdown.png";
            }
            StatusListVisible = false;
            EmployeeListVisible = false;
            // The custom date panel follows the current selection, whether this call opens or
            // closes the dropdown.
            if (DateRangeSelection.Title == Resources.Strings.op_custom)
            {
                CustomDateRangeVisible = true;
            }
            else
            {
                CustomDateRangeVisible = false;
            }
            StatusArrowImage = "down_dropdown.png";
            EmployeeArrowImage = "down_dropdown.png";
        }

        void EmployeeSelected()
        {
            if (EmployeeListVisible)
            {
                EmployeeListVisible = false;
                EmployeeArrowImage = "down_dropdown.png";
            }
            else
            {
                EmployeeListVisible = true;
                EmployeeArrowImage = "up_dropdown.png";
            }
            StatusListVisible = false;
            DateRangeListVisible = false;
            StatusArrowImage = "down_dropdown.png";
            DateRangeArrowImage = "down_dropdown.png";
        }

        #endregion

        #region DataBinding

        /// <summary>
        /// Set only in the constructor. Each load clears and refills the same collection, so
        /// bindings see item changes rather than a new instance.
        /// </summary>
        public ObservableCollection<CareCallInfo> FilteredItemsSource
        {
            get { return filtered_items_source; }
            protected set
            {
                if (filtered_items_source != value)
                {
                    filtered_items_source = value;
                    OnPropertyChanged("FilteredItemsSource");
                }
            }
        }


        /// <summary>
        /// Also raises a change for StatusSelectionString, whose value is derived from the
        /// selection's Title. The date range and employee setters do the same.
        /// </summary>
        public CareCallStatus StatusSelection
        {
            get { return status_selection; }
            protected set
            {
                if (status_selection != value)
                {
                    status_selection = value;
                    OnPropertyChanged("StatusSelection");
                    OnPropertyChanged("StatusSelectionString");
                }
            }
        }

        public string StatusSelectionString
        {
            get
            {
                // This assumes StatusSelection is set, which SetupStatusOptions ensures from the
                // constructor on.
                return StatusSelection.Title;
            }
        }

        public CareCallDateRange DateRangeSelection
        {
            get { return date_range_selection; }
            protected set
            {
                if (date_range_selection != value)
                {
                    date_range_selection = value;
                    OnPropertyChanged("DateRangeSelection");
                    OnPropertyChanged("DateRangeSelectionString");
                }
            }
        }

        public string DateRangeSelectionString
        {
            get
            {
                return DateRangeSelection.Title;
            }
        }

        public Employee EmployeeSelection
        {
            get { return employee_selection; }
            protected set
            {
                if (employee_selection != value)
                {
                    employee_selection = value;
                    OnPropertyChanged("EmployeeSelection");
                    OnPropertyChanged("EmployeeSelectionString");
                }
            }
        }

        public string EmployeeSelectionString
        {
            get
            {
                // EmployeeSelection is null until the employee fetch completes, so this returns
                // empty text until then.
                if (EmployeeSelection != null)
                    return EmployeeSelection.ToString();
                else
                    return "";
            }
        }

        public List<CareCallStatus> StatusOptionList
        {
            get { return status_option_list; }

            protected set
            {
                if (status_option_list != value)
                {
                    status_option_list = value;
                    OnPropertyChanged("StatusOptionList");
                }
            }
        }

        public List<CareCallDateRange> DateRangeOptionList
        {
            get { return date_range_option_list; }
            protected set
            {
                if (date_range_option_list != value)
                {
                    date_range_option_list = value;
                    OnPropertyChanged("DateRangeOptionList");
                }
            }
        }

        /// <summary>
        /// Null until GetEmployeesCallback assigns it. That callback assigns the full list on
        /// success, or only All and Unassigned when the fetch fails before any selection exists.
        /// </summary>
        public List<Employee> EmployeeOptionList
        {
            get { return employee_option_list; }

            protected set
            {
                if (employee_option_list != value)
                {
                    employee_option_list = value;
                    OnPropertyChanged("EmployeeOptionList");
                }
            }
        }

        public bool HasResults
        {
            get { return has_results; }
            set
            {
                if (has_results != value)
                {
                    has_results = value;
                    OnPropertyChanged("HasResults");
                }
            }
        }

        public bool StatusListVisible
        {
            get { return status_list_visible; }
            set
            {
                if (status_list_visible != value)
                {
                    status_list_visible = value;
                    OnPropertyChanged("StatusListVisible");
                }
            }
        }

        public bool DateRangeListVisible
        {
            get { return date_range_list_visible; }
            set
            {
                if (date_range_list_visible != value)
                {
                    date_range_list_visible = value;
                    OnPropertyChanged("DateRangeListVisible");
                }
            }
        }

        public bool EmployeeListVisible
        {
            get { return employee_list_visible; }
            set
            {
                if (employee_list_visible != value)
                {
                    employee_list_visible = value;
                    OnPropertyChanged("EmployeeListVisible");
                }
            }
        }

        /// <summary>
        /// Set true in SetupDateRangeOptions and DateRangeSelected, and set false only in
        /// DateRangeSelected.
        /// </summary>
        public bool CustomDateRangeVisible
        {
            get { return custom_date_range_visible; }
            set
            {
                if (custom_date_range_visible != value)
                {
                    custom_date_range_visible = value;
                    OnPropertyChanged("CustomDateRangeVisible");
                }
            }
        }

        /// <summary>
        /// The comparison includes the time part, so a change of time alone also raises a
        /// notification.
        /// </summary>
        public DateTime CustomStartDate
        {
            get { return custom_start_date; }
            set
            {
                if (custom_start_date != value)
                {
                    custom_start_date = value;
                    OnPropertyChanged("CustomStartDate");
                }
            }
        }

        public DateTime CustomEndDate
        {
            get { return custom_end_date; }
            set
            {
                if (custom_end_date != value)
                {
                    custom_end_date = value;
                    OnPropertyChanged("CustomEndDate");
                }
            }
        }

        /// <summary>
        /// The file names assigned to these arrow properties become ImageSource through
        /// Xamarin.Forms' implicit conversion from string.
        /// </summary>
        public ImageSource StatusArrowImage
        {
            get
            {
                return status_arrow_image;
            }
            set
            {
                if (status_arrow_image != value)
                {
                    status_arrow_image = value;
                    OnPropertyChanged("StatusArrowImage");
                }
            }
        }

        public ImageSource DateRangeArrowImage
        {
            get
            {
                return date_range_arrow_image;
            }
            set
            {
                if (date_range_arrow_image != value)
                {
                    date_range_arrow_image = value;
                    OnPropertyChanged("DateRangeArrowImage");
                }
            }
        }

        public ImageSource EmployeeArrowImage
        {
            get
            {
                return employee_arrow_image;
            }
            set
            {
                if (employee_arrow_image != value)
                {
                    employee_arrow_image = value;
                    OnPropertyChanged("EmployeeArrowImage");
                }
            }
        }

        /// <summary>
        /// Reassigned with a new CareCallCell template after each successful load. The setter
        /// compares references, so each new DataTemplate raises a change.
        /// </summary>
        public DataTemplate FilteredItemTemplate
        {
            get { return filtered_item_template; }
            protected set
            {
                if (filtered_item_template != value)
                {
                    filtered_item_template = value;
                    OnPropertyChanged("FilteredItemTemplate");
                }
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// The query gets start and end as UTC instants of local midnights, plus the status,
        /// eRecType.Regular and the employee ID, which may be the All or Unassigned text. For
        /// Custom, the end is CustomEndDate plus one day so the chosen end day is included. For
        /// example, 3 to 5 March queries from 3 March 00:00 to 6 March 00:00 local time.
        /// </summary>
        void LoadCareCalls()
        {
            IsContentBusy = true;

            ContentIndicatorMessage = Resources.Strings.ai_loading_care_calls;

            if (DateRangeSelection.Title == Resources.Strings.op_custom)
            {
                // When Custom is chosen but either date is unset, no query runs. Only the busy
                // flag is cleared, and the list keeps whatever the last load put there.
                if (CustomStartDate != DateTime.MinValue && CustomEndDate != DateTime.MinValue)
                {
                    Data.CareCalls.DataFactory.GetCareCallsAsync(Program.GetOcean(), CustomStartDate.Date.ToUniversalTime(),
                    CustomEndDate.AddDays(1).Date.ToUniversalTime(), StatusSelection.Status, eRecType.Regular,
                    EmployeeSelection.ID, new OceanAsyncCallback<List<CareCallInfo>>(GetCareCallInfosCallback), null);
                }
                else
                {
                    IsContentBusy = false;
                }
            }
            else
            {
                // The presets already end at the midnight after their last day, so no day is added
                // here.
                Data.CareCalls.DataFactory.GetCareCallsAsync(Program.GetOcean(), DateRangeSelection.StartDate.Date.ToUniversalTime(),
                DateRangeSelection.EndDate.Date.ToUniversalTime(), StatusSelection.Status, eRecType.Regular,
                EmployeeSelection.ID, new OceanAsyncCallback<List<CareCallInfo>>(GetCareCallInfosCallback), null);
            }
        }

        /// <summary>
        /// The list is cleared first on every outcome, so a cancelled or null result leaves it
        /// empty and sets HasResults to false.
        /// </summary>
        void GetCareCallInfosCallback(IOceanAsyncResult<List<CareCallInfo>> ar)
        {
            FilteredItemsSource.Clear();
            if (!ar.Cancel && ar.Result != null)
            {
                foreach (var item in ar.Result)
                    FilteredItemsSource.Add(item);

                FilteredItemTemplate = new DataTemplate(typeof(CareCallCell));
                // Thumbnail loading runs over the newly added items of the same collection the
                // view shows.
                _prof_img_loader.Run(FilteredItemsSource);
            }

            HasResults = FilteredItemsSource.Any();

            // Clears the busy flag set in LoadCareCalls.
            IsContentBusy = false;
        }

        #endregion

    }

}
