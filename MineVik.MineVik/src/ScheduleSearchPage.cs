/*
 * Builds a form for searching open appointment slots for one patient, with every control tied to a
 * ScheduleSearchViewModel that this page also hands to the settings page, the type/class search
 * modal and the results page. The constructor creates the view model, makes it the binding
 * context, then calls SetupLayout, which assembles the rows, wires their events and finally sets
 * the page content. Most values travel through bindings by property path, while list picks and the
 * search-by mode are pushed into the view model from event handlers. The two date entries correct
 * each other in their DateChanged handlers, keeping the start no earlier than today, the end no
 * earlier than the start, and the span within 90 days. A search runs only when the view model
 * reports its minimum requirements are met, and its results open modally.
 */
using System;
using System.Collections.Generic;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views;
using MineVik.MobileShared;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// The nav bar item, popup layer, toast layer and activity indicator used below are not
    /// declared in this class; they are reached as members of this page.
    /// </summary>
    public class ScheduleSearchPage : BaseContentPage
    {
        /// <summary>
        /// The one view model shared with every page opened from here; it is also the
        /// BindingContext, so each string path below names one of its properties.
        /// </summary>
        ScheduleSearchViewModel vm;
        /// <summary>
        /// Kept as fields rather than locals so each DateChanged handler can read and correct the
        /// other entry.
        /// </summary>
        DateEntry start_date;
        DateEntry end_date;

        /// <summary>
        /// All three arguments go straight to the view model; nothing here checks them.
        /// </summary>
        public ScheduleSearchPage(string patient_id, string patient_name, List<LocationItem> litems) 
        {
            Title = Strings.title_search;
            this.vm = new ScheduleSearchViewModel(patient_id, patient_name, litems);
            // Every path-based binding created in SetupLayout resolves against this context, which
            // the child views inherit once they are added to the page.
            BindingContext = vm;

            var settings_icon = new Image { Source = "ic_settings_white.png" };
            settings_icon.HeightRequest = 25;
            settings_icon.WidthRequest = 25;
            SetNavBarItem(settings_icon);
            // The settings page receives this page's vm inside the argument array.
            NavBarItemClicked += (sender, e) =>
            {
                NavigateToPage(Navigation, typeof(ScheduleSearchSettingsPage), new object[] { vm });
            };

            SetupLayout();
        }

        /// <summary>
        /// Builds the whole form and finishes by replacing Content; the order of the Children.Add
        /// calls near the end sets the on-screen order of the rows.
        /// </summary>
        public void SetupLayout()
        {
            // This is the "Search by" label and the type/class radio list
            var search_by_label = new Label { Text = Strings.lbl_search_by + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold };
            // SelectedNum starts at 1; the binding on the next line then sets it from SearchByMode
            // once the context applies.
            var type_class_radio_list = new AppointmentTypeClassRadioList {  HorizontalOptions = LayoutOptions.CenterAndExpand, SelectedNum = 1 };
            type_class_radio_list.SetBinding(AppointmentTypeClassRadioList.SelectedNumProperty, "SearchByMode");
            // The user's choice is written back here rather than through the binding; e.Content
            // must be a boxed int, or the cast throws InvalidCastException.
            type_class_radio_list.Clicked += (sender, e) =>
            {
                vm.SearchByMode = (int)e.Content;
            };
            var type_class_list_stacklayout = new StackLayout() { Spacing = 10 };
            type_class_list_stacklayout.Children.Add(search_by_label);
            type_class_list_stacklayout.Children.Add(type_class_radio_list);

            // This is the picker row (the displayed label -> widget)
            var mode_label = new Label { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            // The label text comes from vm, so it changes whenever vm reports a new
            // ModeSelectedLabel.
            mode_label.SetBinding(Label.TextProperty, "ModeSelectedLabel");

            var typePicker = new BorderedEntry { HorizontalOptions = LayoutOptions.FillAndExpand  };

            // Focusing the entry opens a modal search instead of allowing typing;
            // PrepareSearchPage runs first so vm is set up for SearchType.TypeClass before the
            // modal reads it.
            typePicker.Focused += async (sender, e) =>
            {
                vm.PrepareSearchPage(SearchType.TypeClass);
                await Navigation.PushModalAsyncSingle(new SearchModalPage(vm), true);
            };
            // Entry.Text binds two-way by default, so ModeSelection also receives any text that
            // reaches the entry.
            typePicker.SetBinding(Entry.TextProperty, "ModeSelection");

            var tp_all = new StackLayout() { Spacing = 10, Orientation = StackOrientation.Horizontal };
            tp_all.Children.Add(mode_label);
            tp_all.Children.Add(typePicker);

            // This is the location row
            var location_label = new Label { Text = Strings.lbl_location + ":", FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            var location_picker = new DropDownButton() { FontSize = 16, FontAttributes = FontAttributes.Bold , HeightRequest = 35, WidthRequest = 200, TextColor = Color.White, BorderRadius = 5, BackgroundColor = Color.FromHex(Colors.primary) };
            location_picker.SetBinding(DropDownButton.TextProperty, "LocationSelection");
            // A new popup and a new ItemSelected handler are created on every click; the popup's
            // ItemsSource binds to LocationList by path.
            location_picker.Clicked += (sender, e) => 
            {
                var dlp = new BaseListPopup { ItemTemplate = new DataTemplate(typeof(RadioCell)) };
                dlp.SetBinding(BaseListPopup.ItemsSourceProperty, "LocationList");
                dlp.ItemSelected += (sender2, e2) => 
                {
                    // The chosen item must be a SelectableIdItem; it is forwarded to vm, then the
                    // popup layer is closed.
                    vm.LocationSelected((global::MineVik.MobileShared.Models.SelectableIdItem)e2.Content);
                    PopupLayout.DismissLayout();
                };
                PopupLayout.ShowPopup(dlp);
            };

            var lp_all = new StackLayout() { Spacing = 10, Orientation = StackOrientation.Horizontal };
            lp_all.Children.Add(location_label);
            lp_all.Children.Add(location_picker);

            // This is the provider row
            var provider_label = new Label { Text = Strings.lbl_provider + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            var provider_picker = new DropDownButton() { FontSize = 16, FontAttributes = FontAttributes.Bold, HeightRequest = 35, WidthRequest = 200, TextColor = Color.White, BorderRadius = 5, BackgroundColor = Color.FromHex(Colors.primary) };
            provider_picker.SetBinding(DropDownButton.TextProperty, "ProviderSelection");
            // Same pattern as the location picker, but the list comes from ProviderList and the
            // choice goes to ProviderSelected.
            provider_picker.Clicked += (sender, e) =>
            {
                var dlp = new BaseListPopup { ItemTemplate = new DataTemplate(typeof(RadioCell)) };
                dlp.SetBinding(BaseListPopup.ItemsSourceProperty, "ProviderList");
                dlp.ItemSelected += (sender2, e2) =>
                {
                    vm.ProviderSelected((global::MineVik.MobileShared.Models.SelectableIdItem)e2.Content);
                    PopupLayout.DismissLayout();
                };
                PopupLayout.ShowPopup(dlp);
            };

            var pp_all = new StackLayout() { Spacing = 10, Orientation = StackOrientation.Horizontal };
            pp_all.Children.Add(provider_label);
            pp_all.Children.Add(provider_picker);

            // This is the number of minutes row
            var minutes_label = new Label { Text = Strings.lbl_minutes + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            BorderedEntry minbox = new BorderedEntry();
            // Numeric only chooses which on-screen keyboard appears; the entry still passes text
            // to the SearchMinutes binding.
            minbox.Keyboard = Keyboard.Numeric;
            minbox.WidthRequest = 50;
            minbox.MinimumWidthRequest = 50;
            minbox.HorizontalOptions = LayoutOptions.Start;
            minbox.SetBinding(Entry.TextProperty, "SearchMinutes", BindingMode.TwoWay);

            var minbox_all = new StackLayout() { Spacing = 10, Orientation = StackOrientation.Horizontal };
            minbox_all.Children.Add(minutes_label);
            minbox_all.Children.Add(minbox);

            // This is the dates label
            var dates_label = new Label { Text = Strings.lbl_date_range + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };

            // This is the start and end date pickers side by side
            start_date = new DateEntry { HeightRequest = 35, MinimumHeightRequest = 35, HorizontalOptions = LayoutOptions.End, PopupLayout = PopupLayout };
            // Two-way, so the picked value is written back to StartDate in vm.
            start_date.SetBinding(DateEntry.DateTimeProperty, "StartDate", BindingMode.TwoWay);
            start_date.DateChanged += (sender, e) =>
            {
                // A date equal to DateTime.MinValue's date counts as not yet chosen, and no rule
                // runs until both entries hold a date; end_date is the field assigned further down
                // in this method.
                if (start_date.Date != DateTime.MinValue.Date && end_date.Date != DateTime.MinValue)
                {
                    // Start Date cannot be in the past.
                    if (start_date.Date < DateTime.Now.Date)
                    {
                        // A past start is moved to today before the range checks, so those checks
                        // compare against the corrected start.
                        start_date.Date = DateTime.Now.Date;
                        var toast = new TextToast(Strings.toast_not_search_in_past);
                        // Centres the toast in the page; Device.OnPlatform<int> takes iOS, Android
                        // and Windows Phone values in that order, so the toast moves 20 units down
                        // only on Android.
                        ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                            Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                    }
                    // The total range cannot exceed 90 days.
                    if (end_date.Date > start_date.Date.AddDays(90).Date)
                    {
                        // Example: a start on day 10 and an end on day 115 give a limit of day
                        // 100, so the end moves back to day 100.
                        end_date.Date = start_date.Date.AddDays(90).Date;
                        var toast = new TextToast(Strings.toast_within_ninety_days);
                        ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                            Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                    }
                    // The end date cannot be before the start date.
                    else if (start_date.Date > end_date.Date)
                    {
                        // Reached only when the span is already within 90 days; an end before the
                        // start is moved up to the start, which leaves a one-day range.
                        end_date.Date = start_date.Date;
                        var toast = new TextToast(Strings.toast_startdate_before_enddate);
                        ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                            Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                    }
                }
            };

            var dash = new Label {  Text = "-", TextColor = Color.Black, FontAttributes = FontAttributes.Bold,  VerticalOptions = LayoutOptions.Center };
            end_date = new DateEntry { HeightRequest = 35, MinimumHeightRequest = 35, HorizontalOptions = LayoutOptions.End, PopupLayout = PopupLayout };
            end_date.SetBinding(DateEntry.DateTimeProperty, "EndDate", BindingMode.TwoWay);
            // Mirrors the start handler without the past-date rule; every correction here changes
            // end_date only, so editing the end never moves the start.
            end_date.DateChanged += (sender, e) =>
            {
                if (start_date.Date != DateTime.MinValue.Date && end_date.Date != DateTime.MinValue)
                {
                    // The total range cannot exceed 90 days.
                    if (end_date.Date > start_date.Date.AddDays(90).Date)
                    {
                        // Example: with the start on day 5, an end on day 120 becomes day 95.
                        end_date.Date = start_date.Date.AddDays(90).Date;
                        var toast = new TextToast(Strings.toast_within_ninety_days);
                        ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                            Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                    }
                    // The end date cannot be before the start date.
                    else if (start_date.Date > end_date.Date)
                    {
                        // Same rule as the start handler's last branch, but with a message worded
                        // for an edited end date.
                        end_date.Date = start_date.Date;
                        var toast = new TextToast(Strings.toast_enddate_after_startdate);
                        ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                            Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                    }
                }
            };

            var duodate_stack = new StackLayout() { HorizontalOptions = LayoutOptions.End , Orientation = StackOrientation.Horizontal};
            duodate_stack.Children.Add(start_date);
            duodate_stack.Children.Add(dash);
            duodate_stack.Children.Add(end_date);

            // This is the weekdays label
            var weekdays_label = new Label { Text = Strings.lbl_weekdays + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold };

            // This is the patient preferred options checkbox
            var prefered = new CheckBoxTitleRow { Text = Strings.lbl_pat_pref_opts };
            // Two-way, so ticking the row sets UsePatPreferred, which in turn disables the weekday
            // and time controls through the negated bindings below.
            prefered.SetBinding(CheckBoxTitleRow.IsSelectedProperty, "UsePatPreferred", BindingMode.TwoWay);

            // This is the weekdays checkboxes
            var days_pref = new SearchScheduleDayPreferences();
            // NegateBooleanConverter inverts UsePatPreferred: when the patient's preferred options
            // are in use, the manual weekday choices are disabled.
            days_pref.SetBinding(SearchScheduleDayPreferences.EnabledProperty,
                                 new Binding("UsePatPreferred",
                                 BindingMode.Default,
                                 new NegateBooleanConverter(), null));
            // The weekday flags use each property's default binding mode, as declared on
            // SearchScheduleDayPreferences.
            days_pref.SetBinding(SearchScheduleDayPreferences.MondayProperty, "MondayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.TuesdayProperty, "TuesdayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.WednesdayProperty, "WednesdayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.ThursdayProperty, "ThursdayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.FridayProperty, "FridayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.SaturdayProperty, "SaturdayPref");
            days_pref.SetBinding(SearchScheduleDayPreferences.SundayProperty, "SundayPref");

            // This is the AM/PM label
            var am_pm_label = new Label { Text = Strings.lbl_ampm + ":", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold };

            // This is the time of day preferences checkboxes
            var time_pref = new SearchScheduleTimePreferences();
            // Uses the same negated flag as the weekdays, so both preference groups are enabled or
            // disabled together.
            time_pref.SetBinding(SearchScheduleTimePreferences.EnabledProperty, 
                                 new Binding("UsePatPreferred", 
                                 BindingMode.Default, 
                                 new NegateBooleanConverter(), null));
            time_pref.SetBinding(SearchScheduleTimePreferences.MorningProperty, "Morning");
            time_pref.SetBinding(SearchScheduleTimePreferences.AfternoonProperty, "Afternoon");

            // This is the SEARCH button
            var search_button = new ExtendedButton
            {
                Text = Strings.lbl_search,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(Colors.primary),
                FontSize = 20,
                CornerRadius = 5,
                Margin = new Thickness(10, 0, 10, 30),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            search_button.Clicked += async (object sender, EventArgs e) =>
            {
                // If vm reports that its minimum requirements are not met, only a toast appears
                // and no page opens.
                if (vm.MeetsMinimumRequirements())
                {
                    // Search is a plain call, not awaited, and the results page is built on the
                    // same vm instance.
                    vm.Search();
                    var openPage = new OpenReservationsListPage(this.vm);
                    // After a successful booking this removes the two top pages of the navigation
                    // stack and closes the modal. Count is read again for the second removal: with
                    // a stack of A, B, C, index 1 removes B first, and the new Count minus one
                    // then points at C. The stack needs at least two pages, or the index is out of
                    // range.
                    openPage.ScheduleSuccess += async (s, args) => {
                        App.Current.Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        App.Current.Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                        await Navigation.PopModalAsync();
                    };
                    await Navigation.PushModalAsyncSingle(openPage, true);
                }
                else
                {
                    // Shown when the required choices are missing; it uses the same centred
                    // position as the date toasts.
                    var toast = new TextToast(Strings.toast_select_appt_type_class_loc);
                    ToastLayout.ShowToast(toast, Constraint.RelativeToParent((p) => { return (Width - toast.Width) / 2; }),
                        Constraint.RelativeToParent((p) => { return ((Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
                }
            };

            // This is the entire search form, later placed inside the activity indicator overlay.
            var search_stack = new StackLayout { Padding = 15 };
            // The order of these calls is the on-screen order, from the search-by choice down to
            // the AM/PM preferences.
            search_stack.Children.Add(type_class_list_stacklayout);
            search_stack.Children.Add(tp_all);
            search_stack.Children.Add(lp_all);
            search_stack.Children.Add(pp_all);
            search_stack.Children.Add(minbox_all);
            search_stack.Children.Add(dates_label);
            search_stack.Children.Add(duodate_stack);
            search_stack.Children.Add(prefered);
            search_stack.Children.Add(weekdays_label);
            search_stack.Children.Add(days_pref);
            search_stack.Children.Add(am_pm_label);
            search_stack.Children.Add(time_pref);

            // This will contain the card and the search button
            var cardpage_content = new StackLayout();
            // The card holds only the form; the search button sits below it, outside the card.
            var card = new Card { Margin = 15, Padding = 0, CornerRadius = 0, Content = search_stack };
            cardpage_content.Children.Add(card);
            cardpage_content.Children.Add(search_button);

            // Content is assigned last, after every control and handler exists, and the page shows
            // the indicator with the form inside it.
            ActivityIndicator.Content = cardpage_content;

            Content = ActivityIndicator;
        }
    }
}
