/*
 * Tests the schedule calendar and the care-call list through their pages after a real log-in. Both
 * pages are pushed directly from home because their licences are not granted, which OpenSchedule
 * and OpenCareCalls assert. Calendar cells, day panes and list rows are read back as "|"-joined
 * label texts (Cell, Rows, Calls and Row), so each expected state is a single string. Some steps
 * go around the UI and act on the server: a day note is added through ScheduleProxy, and care-call
 * rows in _app.Store are removed and reinserted to force a failed save. Those store changes are
 * undone in finally, because the collection shares the store.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MineVik.Data.Ocean;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.CareCalls;
using MineVik.DataModel.Schedule;
using MineVik.MineVik;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;
using CheckBox = MineVik.MobileShared.Views.CheckBox;
using ImageButton = MineVik.MobileShared.Views.ImageButton;
using Security = MineVik.Data.Security.DataFactory;

namespace MineVik.Tests
{
    /// <summary>
    /// The schedule and care-call jobs, after a real log-in. The server grants no licence, so the
    /// home page has neither card: each job starts from the page that card pushes.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ScheduleJobTests
    {
        /// <summary>
        /// The location ID is the one the added day note is filed under; the patient ID is matched
        /// against an appointment and the profile page it opens.
        /// </summary>
        const string MainStreet = "{C0000000-0000-0000-0000-000000000001}", Ben = "{A0000000-0000-0000-0000-000000000002}";
        readonly AppFixture _app;
        public ScheduleJobTests(AppFixture app) { _app = app; }

        /// <summary>
        /// The calendar cells show appointment counts and notes, the day page shows its three
        /// panes, and a note added on the server shows up after the month is reloaded.
        /// </summary>
        [Fact]
        public void The_schedule_shows_a_days_appointments_summary_and_notes_and_a_day_note_added_then_shows_on_its_day()
        {
            // The new note goes two days ahead, on a day that starts with no cell marker of its
            // own.
            DateTime today = DateTime.Today, noted = today.AddDays(2);
            SchedulePage schedule = OpenSchedule();
            var vm = (ScheduleCalendarViewModel)schedule.BindingContext;
            Assert.Equal(today.ToString("MMMM yyyy"), UI.Run(() => vm.MonthYear));
            // A cell reads "day|count|notes". Today has two appointments and notes, so a 14th
            // reads "14|2|notes"; tomorrow has notes but no count.
            Assert.Equal(today.Day + "|2|notes", Cell(schedule, today));
            Assert.Equal(today.AddDays(1).Day + "|notes", Cell(schedule, today.AddDays(1)));

            DayPage day = OpenDay(schedule, today);
            // The title counts the day's appointments in brackets.
            Assert.Equal(Strings.title_day + " (2 " + Strings.schedule_appt_abbrev + ")", UI.Run(() => day.Title));
            // Each row is "time|type|patient|status", in the order the list holds them.
            Assert.Equal(new[] { "9:00 AM|ADJ|Berg, Anna|Scheduled", "10:30 AM|OBS|Berg, Ben|Scheduled" }, Rows<DayListContentView>(day));
            Assert.Equal(new[] { "ADJ|Adjustment|1", "OBS|Observation|1" }, Rows<DaySummaryContentView>(day));
            // The notes pane shows the time span from Time, here 12:00 to 13:00, followed by the
            // text.
            Assert.Equal(new[] { Time(today, 12, 13) + "|Staff meeting over lunch" }, Rows<DayNotesContentView>(day));
            Assert.Contains(Strings.sch_total_patients + "2", UI.Texts(day));
            // An appointment's row opens its patient's profile.
            UI.Select<Appointment>(UI.Find<DayListContentView>(day), a => a.PatientID == Ben);
            Assert.Equal(Ben, UI.WaitForPage<PatientProfilePage>().EntityID);
            UI.Run(() => day.Navigation.PopAsync());
            UI.WaitForPage<DayPage>();

            // The note is written straight to the server through the proxy, not through the UI, so
            // the calendar only shows it after the month is fetched again.
            var note = new DayNote { LocationID = MainStreet, EmployeeID = Security.AuthenticatedEmpID, Date = noted, StartTime = noted.AddHours(13), EndTime = noted.AddHours(14), Text = "Fire drill" };
            // AddDayNote returns true when the server took the note.
            Assert.True(new ScheduleProxy(Program.GetOcean()).AddDayNote(note));
            UI.Run(() => day.Navigation.PopAsync());
            UI.WaitForPage<SchedulePage>();
            // Moving one month forward and back makes the calendar fetch the current month again;
            // each step waits until the month is shown and the fetch has finished.
            foreach ((string arrow, DateTime month) in new[] { ("right_day_selector.png", today.AddMonths(1)), ("left_day_selector.png", today) })
            {
                UI.Tap(Arrow(schedule, arrow));
                UI.WaitFor(() => vm.MonthYear == month.ToString("MMMM yyyy") && !vm.IsContentBusy, "the month of " + month.ToString("d"));
            }
            // The cell has no appointment count, only the notes marker.
            UI.WaitFor(() => Cell(schedule, noted) == noted.Day + "|notes", "the new note on the calendar");
            Assert.Equal(new[] { Time(noted, 13, 14) + "|Fire drill" }, Rows<DayNotesContentView>(OpenDay(schedule, noted)));
        }

        [Fact]
        public void A_care_call_found_by_filter_is_called_texted_and_its_recorded_result_shows_on_reload()
        {
            CareCallsPage page = OpenCareCalls();
            var vm = (CareCallsViewModel)page.BindingContext;
            Filter(page, FilterType.Status, Strings.op_status_open);
            Filter(page, FilterType.DateRange, Strings.op_date_range_last_ninety_days);
            Filter(page, FilterType.Employee, "Doe, John");
            // Rows read "patient|date|employee", with dates in short date format: one 40 days back
            // and one from yesterday.
            Assert.Equal(new[] { "Diaz, David|" + Day(-40) + "|John Doe", "Berg, Anna|" + Day(-1) + "|John Doe" }, Calls(page));

            CareCallsSelectionPage call = OpenCall(page, "Berg, Anna");
            var cvm = (CareCallsSelectionViewModel)call.BindingContext;
            // The page shows the call's notes and its first phone number.
            Assert.Equal(new[] { "Ask how the new wire feels.", "555-0310" }, UI.Run(() => new[] { cvm.Notes, cvm.PhoneNumber }));
            // Several people can be called: the number is chosen first. A text goes to the first number.
            string printed = Printed(() =>
            {
                // With several numbers, the call button first shows a popup, and the number
                // selected there is the one dialled. The text button sends to the first number
                // without asking.
                UI.Tap(UI.Find<CallButton>(call));
                var numbers = UI.Find<ListView>(UI.WaitFind<ChoosePhoneNumberPopup>(call));
                UI.Run(() => numbers.SelectedItem = cvm.PhoneNumbers.SelectMany(g => g).First(n => n.PhoneNumber == "555-0390"));
                UI.Tap(UI.Find<SmsButton>(call));
            });
            Assert.Equal(new[] { "INTENT android.intent.action.DIAL tel:555-0390", "INTENT android.intent.action.SENDTO smsto:555-0310" },
                printed.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("INTENT")));

            UI.Run(() => UI.Find<Editor>(call).Text = "Wire feels fine.");
            // Save & close sets the call to closed and returns to the list.
            UI.Click(call, Strings.btn_save_close_call);
            UI.WaitForPage<CareCallsPage>();
            // The closed call drops out of the open list, leaving one row.
            UI.WaitFor(() => !vm.IsContentBusy && Calls(page).Length == 1, "the open calls reloaded");
            Filter(page, FilterType.Status, Strings.op_status_closed);
            call = OpenCall(page, "Berg, Anna");
            cvm = (CareCallsSelectionViewModel)call.BindingContext;
            // The reopened closed call shows the saved note and a ticked box.
            Assert.Equal(("Wire feels fine.", true), UI.Run(() => (cvm.Notes, UI.Find<CheckBox>(call).IsSelected)));
            // The call is also read through the data layer by its ID, to check the stored status,
            // note and the employee who updated it.
            CareCallInfo stored = global::MineVik.Data.CareCalls.DataFactory.GetCareCall(Program.GetOcean(), "{4A000000-0000-0000-0000-000000000001}", null);
            Assert.Equal((eCareCallStatus.Closed, "Wire feels fine.", Security.AuthenticatedEmpID), (stored.CareCallStatus, stored.Notes, stored.UpdatedByEmpID));
        }

        /// <summary>
        /// Input checks: a day with no entries, custom ranges that run backwards or are too long,
        /// an empty result, a save with no changes, and a save the server rejects that succeeds
        /// when retried.
        /// </summary>
        [Fact]
        public void The_checks_on_input_an_empty_day_a_bad_date_range_nothing_found_a_save_without_changes_and_a_failed_save_tried_again()
        {
            // A day with neither appointments nor notes does not open; one with notes only opens empty lists.
            SchedulePage schedule = OpenSchedule();
            // Four days ahead has neither appointments nor notes, so the tap only raises a toast
            // and the calendar stays current.
            UI.Tap(DayBox(schedule, DateTime.Today.AddDays(4)));
            UI.WaitForToast(schedule, Strings.tm_day_no_appointments);
            Assert.Same(schedule, UI.Current);
            // Tomorrow has notes only, so its day page opens with the appointment and summary
            // panes empty.
            DayPage day = OpenDay(schedule, DateTime.Today.AddDays(1));
            foreach (string empty in new[] { Strings.no_appointments, Strings.no_summary })
                Assert.Contains(empty, UI.Texts(day));

            // A custom range must run forwards and span at most 90 days; one with no calls shows "no results".
            CareCallsPage page = OpenCareCalls();
            var vm = (CareCallsViewModel)page.BindingContext;
            Filter(page, FilterType.Status, Strings.op_all);
            Filter(page, FilterType.Employee, Strings.op_all);
            Filter(page, FilterType.DateRange, Strings.op_custom);
            // The search command is the last tap recognizer on the page's first image button; it
            // is run directly after setting the dates.
            var search = UI.Run(() => UI.Find<ImageButton>(page).GestureRecognizers.OfType<TapGestureRecognizer>().Last().Command);
            // Both cases are refused with a toast: an end two days before its start, and a 100-day
            // span, which is over the 90-day limit.
            foreach ((int from, int to, string toast) in new[] { (-1, -3, "End date must come after start date"), (-100, 0, Strings.cc_ninety_days) })
            {
                UI.Run(() => { vm.CustomStartDate = DateTime.Today.AddDays(from); vm.CustomEndDate = DateTime.Today.AddDays(to); });
                UI.Execute(search);
                UI.WaitForToast(page, toast);
            }
            // A valid ten-day window that holds no calls gives the "no results" state.
            UI.Run(() => { vm.CustomStartDate = DateTime.Today.AddDays(-30); vm.CustomEndDate = DateTime.Today.AddDays(-20); });
            UI.Execute(search);
            UI.WaitFor(() => !vm.IsContentBusy && !vm.HasResults, "no results");
            Assert.Contains(Strings.no_results, UI.Texts(page));

            // Saving an unchanged call writes nothing and leaves the list as it was.
            UI.Run(() => { vm.CustomStartDate = DateTime.Today.AddDays(-3); vm.CustomEndDate = DateTime.Today.AddDays(-3); });
            // A single day three days back holds the one call this test saves without changes.
            UI.Execute(search);
            CareCallsSelectionPage call = OpenCall(page, "Diaz, Clara");
            UI.Click(call, Strings.btn_save);
            UI.WaitForPage<CareCallsPage>();
            // An unchanged save writes nothing to the server, so the row's DateUpdated stays null.
            Assert.Null(_app.Store.Rows("CareCalls").Single(r => (string)r["ID"] == "{4A000000-0000-0000-0000-000000000003}")["DateUpdated"]);

            // A save the server cannot take (its call is gone for the while) keeps the note unsaved: tried again, it is saved.
            UI.Run(() => { vm.CustomStartDate = DateTime.Today; vm.CustomEndDate = DateTime.Today; });
            // Today holds the call used for the failed save.
            UI.Execute(search);
            call = OpenCall(page, "Berg, Ben");
            // This is the store's live list, so removing a row hides the call from the server.
            var calls = _app.Store.Rows("CareCalls");
            JsonObject ben, kept;
            int at;
            // The row is taken out with its index and a deep copy. The object itself is put back
            // for the retry, while the copy restores the original content afterwards.
            lock (_app.Store.Sync)
            {
                ben = calls.Single(r => (string)r["ID"] == "{4A000000-0000-0000-0000-000000000002}");
                kept = (JsonObject)ben.DeepClone();
                at = calls.IndexOf(ben);
                calls.RemoveAt(at);
            }
            try
            {
                UI.Run(() => UI.Find<Editor>(call).Text = "No answer, try again Monday.");
                UI.Click(call, Strings.btn_save);
                // The failed save raises a toast and leaves the call page with its unsaved note.
                UI.WaitForToast(call, Strings.cc_save_error);
                // The same object goes back at the same index, so the retried save updates it and
                // the assertion can read its Notes.
                lock (_app.Store.Sync) calls.Insert(at, ben);
                UI.Click(call, Strings.btn_save);
                UI.WaitForPage<CareCallsPage>();
                lock (_app.Store.Sync) Assert.Equal("No answer, try again Monday.", (string)ben["Notes"]);
            }
            finally
            {
                // The row changed by the retry is swapped for the untouched copy at its old place.
                // If the row was never reinserted, Remove finds nothing and the copy is still
                // inserted.
                lock (_app.Store.Sync)
                {
                    calls.Remove(ben);
                    calls.Insert(at, kept);
                }
            }
        }

        // --- the way in: the page the Schedule / Care calls card pushes, behind its licence ---

        SchedulePage OpenSchedule()
        {
            HomePage home = _app.ReachHome();
            // The feature is not licensed, which is why the page is pushed directly rather than
            // reached through a card.
            Assert.False(UI.Run(() => Program.FeatureSupported(enumAppFeature.Schedule)));
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(SchedulePage)));
            SchedulePage page = UI.WaitForPage<SchedulePage>();
            var vm = (ScheduleCalendarViewModel)page.BindingContext;
            // The month is ready once a layout is selected and the fetch has finished.
            UI.WaitFor(() => vm._SelectedLayout != null && !vm.IsContentBusy, "the month");
            return page;
        }

        static DayPage OpenDay(SchedulePage schedule, DateTime date)
        {
            UI.Tap(DayBox(schedule, date));
            DayPage page = UI.WaitForPage<DayPage>();
            var vm = (DayViewModel)page.BindingContext;
            // The day is ready once all three carousel panes exist and the notes pane is in the
            // tree.
            UI.WaitFor(() => !vm.IsContentBusy && vm.CarouselItems.Count == 3 && UI.Find<DayNotesContentView>(page) != null, "the day");
            return page;
        }

        /// <summary>What the calendar cell of the date shows: day, count and the notes marker.</summary>
        static string Cell(SchedulePage schedule, DateTime date) => UI.Run(() =>
        {
            // The cell is the day box's parent. Its non-empty labels give the day number and
            // count, and its single image is visible only when the day has notes.
            var cell = (DayGridCell)DayBox(schedule, date).Parent;
            var shown = UI.Tree(cell).OfType<Label>().Where(l => !string.IsNullOrEmpty(l.Text)).Select(l => l.Text).ToList();
            if (UI.Tree(cell).OfType<Image>().Single().IsVisible)
                shown.Add("notes");
            return string.Join("|", shown);
        });

        /// <summary>
        /// Dates are compared exactly, so callers pass midnight values such as DateTime.Today plus
        /// days.
        /// </summary>
        static BoxView DayBox(SchedulePage schedule, DateTime date) =>
            UI.Find<BoxView>(schedule, b => b.Parent is DayGridCell c && (c.BindingContext as DayItem)?.Date == date);

        /// <summary>A note's time as the day shows it.</summary>
        static string Time(DateTime day, int from, int to) => day.AddHours(from).ToString("t") + " - " + day.AddHours(to).ToString("t");

        /// <summary>
        /// The arrow is found by its image file name.
        /// </summary>
        static Image Arrow(Page page, string file) => UI.Find<Image>(page, i => (i.Source as FileImageSource)?.File == file);

        /// <summary>The rows the day's pane of this kind shows.</summary>
        static string[] Rows<T>(DayPage day) where T : BaseDayContentView => UI.Run(() =>
        {
            // Each pane holds one list; its items are rendered through Row.
            ListView list = UI.Find<ListView>(UI.Find<T>(day));
            return list.ItemsSource.Cast<object>().Select(item => Row(list, item)).ToArray();
        });

        CareCallsPage OpenCareCalls()
        {
            HomePage home = _app.ReachHome();
            Assert.False(UI.Run(() => Program.FeatureSupported(enumAppFeature.CareCalls)));
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(CareCallsPage)));
            CareCallsPage page = UI.WaitForPage<CareCallsPage>();
            var vm = (CareCallsViewModel)page.BindingContext;
            UI.WaitFor(() => vm.EmployeeOptionList != null && !vm.IsContentBusy, "the care calls");
            return page;
        }

        /// <summary>Opens the filter's drop-down and picks the option with this title.</summary>
        static void Filter(CareCallsPage page, FilterType filter, string title)
        {
            var vm = (CareCallsViewModel)page.BindingContext;
            // Running the command with the filter type opens that filter's drop-down.
            UI.Execute(vm.DownArrowClickedCommand, filter);
            IList options = UI.Run(() => filter == FilterType.Status ? vm.StatusOptionList : filter == FilterType.DateRange ? (IList)vm.DateRangeOptionList : vm.EmployeeOptionList);
            // The radio list is found by reference to the view model's option list for this
            // filter, since all three filters use the same list type.
            var list = UI.Find<RadioButtonListView>(page, l => l.OptionList == options);
            UI.Run(() => list.SelectedItem = list.ItemsSource.Cast<RadioButtonItem>().First(i => i.Title == title));
            UI.WaitFor(() => !vm.IsContentBusy, "the calls of " + title);
        }

        static string[] Calls(CareCallsPage page) => UI.Run(() =>
        {
            // The results list is the one that is not a radio list. While it is hidden there are
            // no results, so an empty array is returned.
            ListView list = UI.Find<ListView>(page, l => l is not RadioButtonListView);
            return list.IsVisible ? list.ItemsSource.Cast<object>().Select(item => Row(list, item)).ToArray() : new string[0];
        });

        static CareCallsSelectionPage OpenCall(CareCallsPage page, string patient)
        {
            var vm = (CareCallsViewModel)page.BindingContext;
            // Waits until the filtered results hold the patient's call before selecting it.
            UI.WaitFor(() => !vm.IsContentBusy && vm.FilteredItemsSource.Any(c => c.IndexName == patient), patient + "'s call");
            UI.Run(() => UI.Find<ListView>(page, l => l is not RadioButtonListView).SelectedItem = vm.FilteredItemsSource.First(c => c.IndexName == patient));
            CareCallsSelectionPage call = UI.WaitForPage<CareCallsSelectionPage>();
            UI.WaitFor(() => !((CareCallsSelectionViewModel)call.BindingContext).IsContentBusy, "the call");
            return call;
        }

        /// <summary>
        /// Short date format, e.g. an offset of -1 gives yesterday as the calendar's list shows it.
        /// </summary>
        static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("d");

        /// <summary>The texts the list's cell for this item shows (on the main thread).</summary>
        static string Row(ListView list, object item)
        {
            // A new cell is built from the list's template and bound to the item, so the row's
            // texts can be read without a realized cell; visible, non-empty labels are joined with
            // "|".
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return string.Join("|", UI.Tree(cell.View).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text));
        }

        /// <summary>What the Android stand-in printed while the action ran.</summary>
        static string Printed(Action action)
        {
            // Console output is captured while the action runs, plus one pass through the main
            // thread so that work the action queued prints as well. The captured text is echoed to
            // the real console before it is returned.
            TextWriter original = Console.Out;
            var copy = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(copy));
            try { action(); UI.Run(() => 0); }
            finally { Console.SetOut(original); }
            original.Write(copy.ToString());
            return copy.ToString();
        }
    }
}
