/*
 * Shows a month grid of appointment counts and day notes for one schedule layout, plus cards for
 * today and tomorrow. The constructor loads the layouts asynchronously and selects the first one.
 * SelectLayout and the month commands all end in LoadDays, which fetches counts, templates and
 * notes on a worker thread. The results are stored per location in location_days, and the 42
 * reused DayItems are filled on the main thread. The today and tomorrow properties and IsClosed
 * read that stored data through Current, so they reflect the selected layout's last completed
 * load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MineVik.DataModel.Core.Schedule;
using MineVik.DataModel.Locations;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.Utility;
using Xamarin.Forms;
using DataFactory = MineVik.Data.Schedule.DataFactory;
using ILayout = MineVik.DataModel.Core.Schedule.ILayout;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Month calendar of one location's schedule: appointment counts and day notes per day, plus
    /// today and tomorrow shown as cards. Each location's loaded data is kept in a LocationDays.
    /// </summary>
    public class ScheduleCalendarViewModel : BaseViewModel
    {
        /// <summary>
        /// Last loaded data per LocationID; each LoadDays for that location replaces it.
        /// </summary>
        readonly Dictionary<string, LocationDays> location_days = new Dictionary<string, LocationDays>();
        /// <summary>
        /// A fixed set of 42 DayItems (six weeks), created once and refilled in place, so the bound
        /// collection never changes size.
        /// </summary>
        readonly ObservableCollection<DayItem> days = new ObservableCollection<DayItem>();
        /// <summary>
        /// First day of the shown month.
        /// </summary>
        DateTime month;
        string month_year, location_initial;
        Color location_initial_color, location_header_color;

        public ScheduleCalendarViewModel()
        {
            // Date is assigned only here, so the today and tomorrow cards stay on the day the view
            // model was built.
            Date = Program.DateNow.Date;
            month = new DateTime(Date.Year, Date.Month, 1);
            for (int i = 0; i < 42; i++)
                days.Add(new DayItem());

            LeftCommand = new Command(() => ShowMonth(month.AddMonths(-1)));
            RightCommand = new Command(() => ShowMonth(month.AddMonths(1)));
            // Any picked day is turned into the 1st of its month.
            UpdateMonthYearCommand = new Command<DateTime>(d => ShowMonth(new DateTime(d.Year, d.Month, 1)));
            LocationSelectedCommand = new Command<Location>(location =>
            {
                // Picking the location already shown does nothing; otherwise its layout is looked
                // up by LocationID.
                if (_SelectedLayout == null || _SelectedLayout.LocationID != location.ID)
                    SelectLayout(Layouts.Find(x => x.LocationID == location.ID));
            });

            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading_layout;
            DataFactory.GetScheduleLayoutsAsync(Program.GetOcean(), ar =>
            {
                // With no layouts nothing is selected, so LoadDays returns early and the grid
                // stays empty.
                if (ar == null || ar.Result == null || ar.Result.Count == 0)
                {
                    IsContentBusy = false;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Layouts = ar.Result;
                    LocationList = Layouts.Select(x => new Location { ID = x.LocationID, Name = x.Description }).ToList();
                    SelectLayout(Layouts[0]);
                });
            });
        }

        void SelectLayout(ILayout layout)
        {
            _SelectedLayout = layout;
            // First character of the layout's Description.
            LocationInitial = layout.Description.Substring(0, 1);
            LocationHeaderColor = layout.HeaderColor.ToColor();
            // The initial's colour contrasts with the header colour; both outline colours read
            // LocationHeaderColor, which is why they are notified here.
            LocationInitialColor = LocationHeaderColor.GetContrastingColor();
            OnPropertyChanged("TodayOutlineColor");
            OnPropertyChanged("TomorrowOutlineColor");
            LoadDays();
        }

        void ShowMonth(DateTime first)
        {
            month = first;
            LoadDays();
        }

        /// <summary>
        /// The grid starts on the Sunday on or before the 1st and holds 42 days. The counts, templates
        /// and notes of that range and of today and tomorrow are fetched in one pass.
        /// </summary>
        void LoadDays()
        {
            // The layout is captured so that the result is filed under the layout it was fetched
            // for, even if the selection changes meanwhile.
            var layout = _SelectedLayout;
            if (layout == null)
                return;
            MonthYear = month.ToString("MMMM yyyy");
            // DayOfWeek counts from Sunday = 0, so if the 1st is a Wednesday (3) the grid starts
            // three days earlier; end is start + 41, which gives 42 days.
            DateTime start = month.AddDays(-(int)month.DayOfWeek), end = start.AddDays(41);
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    var ocean = Program.GetOcean();
                    // The range is widened to cover today and tomorrow when they fall outside the
                    // grid, so viewing an earlier month still fetches up to tomorrow.
                    DateTime from = start < Date ? start : Date, to = end > Date.AddDays(1) ? end : Date.AddDays(1);
                    var counts = DataFactory.GetAppointmentCounts(ocean, layout, from, to) ?? new List<IAppointmentCount>();
                    var data = new LocationDays
                    {
                        LocationLayout = layout,
                        Templates = DataFactory.GetAppliedTemplates(ocean, layout, from, to) ?? new List<ITemplate>(),
                        Counts = counts.GroupBy(x => x.ScheduleDate.Date).ToDictionary(g => g.Key, g => g.Sum(x => x.Count)),
                        Notes = DataFactory.GetDayNotes(ocean, layout.LocationID, from, to.AddDays(1).AddMinutes(-1)) ?? new List<IDayNote>(),
                        Loaded = true
                    };
                    // Today and tomorrow are built as separate DayItems, whether or not they
                    // appear in the grid.
                    data.today = MakeDay(data, Date);
                    data.tomorrow = MakeDay(data, Date.AddDays(1));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Stored on the main thread, which is where Current reads it.
                        location_days[layout.LocationID] = data;
                        for (int i = 0; i < 42; i++)
                            FillDay(days[i], data, start.AddDays(i));
                        ColorDays();
                        foreach (var name in new[] { "TodayDate", "TodayDay", "TodayTotalApps", "TodayTotalNotes", "TodayClosed",
                                                     "TomorrowDate", "TomorrowDay", "TomorrowTotalApps", "TomorrowTotalNotes", "TomorrowClosed" })
                            OnPropertyChanged(name);
                        IsContentBusy = false;
                    });
                }
                catch (Exception ex)
                {
                    IsContentBusy = false;
                    ExceptionHandler.HandleException(ex, true);
                }
            });
        }

        static DayItem MakeDay(LocationDays data, DateTime date)
        {
            var day = new DayItem();
            FillDay(day, data, date);
            return day;
        }

        static void FillDay(DayItem day, LocationDays data, DateTime date)
        {
            int count;
            // TryGetValue leaves count at 0 for a day with no entry, and that day then shows a
            // blank count.
            data.Counts.TryGetValue(date.Date, out count);
            day.Date = date;
            day.DayNum = date.Day.ToString();
            day.AppointmentCount = count;
            day.AppointmentsCount = count > 0 ? count.ToString() : string.Empty;
            // Notes are matched by calendar day, ignoring the time.
            day.DayNotes = data.Notes.Where(n => n.Date.Date == date.Date).ToList();
        }

        /// <summary>
        /// Grid colours: days of the shown month on white, today in yellow, the rest greyed.
        /// </summary>
        void ColorDays()
        {
            foreach (var day in days)
            {
                // Only the month number is compared; the grid spans six weeks, so its leading and
                // trailing days always fall in other months.
                bool in_month = day.Date.Month == month.Month;
                // Days outside the shown month are greyed even when one of them is today; today is
                // yellow only inside the shown month.
                day.DayBGColor = !in_month ? Color.FromHex(Colors.dayitem_bg__color) : day.Date == Program.DateNow.Date ? Color.Yellow : Color.White;
                day.DayTextColor = in_month ? Color.Black : Color.Gray;
            }
        }

        /// <summary>
        /// Refreshes the counts of the shown month.
        /// </summary>
        public void GetList()
        {
            LoadDays();
        }

        LocationDays Current
        {
            get
            {
                LocationDays data;
                // Between selecting a location and the end of its load, this returns that
                // location's earlier stored data, if there is any.
                if (_SelectedLayout == null || !location_days.TryGetValue(_SelectedLayout.LocationID, out data))
                    return default(LocationDays);
                return data;
            }
        }

        bool IsClosed(DateTime date)
        {
            // A day is closed when any template applied on that date is marked IsClosedDay.
            return Current.Loaded && Current.Templates.Any(t => t.DateApplied.Date == date.Date && t.IsClosedDay);
        }

        string NotesText(DayItem day)
        {
            // Empty for a missing day or one whose Notes is false; otherwise the DayNotes count, a
            // space and the day notes title.
            return day == null || !day.Notes ? string.Empty : day.DayNotes.Count + " " + Strings.title_daynotes;
        }

        public ICommand LeftCommand { get; protected set; }
        public ICommand RightCommand { get; protected set; }
        public ICommand UpdateMonthYearCommand { get; protected set; }
        public ICommand LocationSelectedCommand { get; protected set; }

        public DateTime Date { get; protected set; }
        public List<ILayout> Layouts { get; protected set; }
        public ILayout _SelectedLayout { get; protected set; }

        List<Location> location_list;
        public List<Location> LocationList
        {
            get { return location_list; }
            protected set { location_list = value; OnPropertyChanged("LocationList"); }
        }

        public ObservableCollection<DayItem> DaysSource
        {
            get { return days; }
        }

        public string MonthYear
        {
            get { return month_year; }
            protected set { month_year = value; OnPropertyChanged("MonthYear"); }
        }

        public string LocationInitial
        {
            get { return location_initial; }
            protected set { location_initial = value; OnPropertyChanged("LocationInitial"); }
        }

        public Color LocationInitialColor
        {
            get { return location_initial_color; }
            protected set { location_initial_color = value; OnPropertyChanged("LocationInitialColor"); }
        }

        public Color LocationHeaderColor
        {
            get { return location_header_color; }
            protected set { location_header_color = value; OnPropertyChanged("LocationHeaderColor"); }
        }

        /// <summary>
        /// Both counts stay 0 until that day's data has been loaded.
        /// </summary>
        public int TodayTotalAppCount { get { return Current.today == null ? 0 : Current.today.AppointmentCount; } }
        public int TomorrowTotalAppCount { get { return Current.tomorrow == null ? 0 : Current.tomorrow.AppointmentCount; } }
        /// <summary>
        /// A card's button is enabled when its day has appointments or notes.
        /// </summary>
        public bool FirstDayButtonEnabled { get { return TodayTotalAppCount > 0 || (Current.today != null && Current.today.Notes); } }
        public bool SecondDayButtonEnabled { get { return TomorrowTotalAppCount > 0 || (Current.tomorrow != null && Current.tomorrow.Notes); } }

        public string TodayDate { get { return Date.ToString("MMMM d"); } }
        public string TomorrowDate { get { return Date.AddDays(1).ToString("MMMM d"); } }
        public string TodayDay { get { return Strings.today; } }
        public string TomorrowDay { get { return Date.AddDays(1).ToString("dddd"); } }
        public string TodayTotalApps { get { return Strings.total_appts + TodayTotalAppCount; } }
        public string TomorrowTotalApps { get { return Strings.total_appts + TomorrowTotalAppCount; } }
        public string TodayTotalNotes { get { return NotesText(Current.today); } }
        public string TomorrowTotalNotes { get { return NotesText(Current.tomorrow); } }
        public Color TodayOutlineColor { get { return LocationHeaderColor; } }
        public Color TomorrowOutlineColor { get { return LocationHeaderColor; } }
        public bool TodayClosed { get { return IsClosed(Date); } }
        public bool TomorrowClosed { get { return IsClosed(Date.AddDays(1)); } }
    }
}
