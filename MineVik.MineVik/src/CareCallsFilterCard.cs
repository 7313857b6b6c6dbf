/*
 * Builds a care-call filter card with three sections (status, date range and employee), each made
 * of a tappable header row followed by a radio-button list. The view holds no filter state of its
 * own. Labels, arrow images, list options, the selected value and visibility are all bound to
 * properties of the CareCallsViewModel set as BindingContext. Header taps go to
 * DownArrowClickedCommand and list picks go to ItemSelectedCommand as a FilterOption. The date
 * section also has a custom row with two date pickers and an OK button, which checks the span
 * before calling SetCustomDateRange and reports rejected spans through the ToastMessage event.
 */
using System;

using Xamarin.Forms;

using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Employees;

using MineVik.MineVik.ViewModels;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.MineVik
{
    /// <summary>
    /// BindingContext must be a CareCallsViewModel before the user taps anything. Every handler
    /// casts it with "as" and then calls a member on the result, so any other context gives null
    /// there and the call throws a NullReferenceException.
    /// </summary>
    public class CareCallsFilterCard : ContentView
    {
        /*
         * Event
         */
        public event EventHandler<ContentEventArgs> ToastMessage;

        /// <summary>
        /// Kept as fields because the header tap handlers are created before the lists exist. The
        /// lambdas read these fields at tap time, after SetupLayout has assigned them.
        /// </summary>
        private RadioButtonListView status_list, date_range_list, employee_list;

        /// <summary>
        /// popup_layout is not stored on the card; it is only handed to the two DateEntry pickers
        /// as their PopupLayout.
        /// </summary>
        public CareCallsFilterCard(PopupWrapper popup_layout)
        {
            // The whole visual tree is built once, here, and the layout choices that depend on
            // screen size are fixed at construction.
            SetupLayout(popup_layout);
        }
        /*
         * Setup Layout
         */
        void SetupLayout(PopupWrapper popup_layout)
        {
            /*
             * Status Filter
             */
            // Status Expand Guesture
            var status_tap_guesture = new TapGestureRecognizer();
            // Passes FilterType.Status so the view model knows which section's arrow was tapped.
            // The scroll runs right after the command, with animation off, so the current choice
            // is in view when the list is shown.
            status_tap_guesture.Tapped += (s, e) => {
                (this.BindingContext as CareCallsViewModel).DownArrowClickedCommand.Execute(FilterType.Status);

                // Scroll into view
                status_list.ScrollToSelectedItem(false, ScrollToPosition.MakeVisible);
            };
            // Date Range Expand Guesture
            var date_range_tap_guesture = new TapGestureRecognizer();
            // Same pattern as the status header, with FilterType.DateRange and the date range
            // list.
            date_range_tap_guesture.Tapped += (s, e) => {
                (this.BindingContext as CareCallsViewModel).DownArrowClickedCommand.Execute(FilterType.DateRange);

                // Scroll into view
                date_range_list.ScrollToSelectedItem(false, ScrollToPosition.MakeVisible);
            };
            // Employee Expand Guesture
            var employee_tap_guesture = new TapGestureRecognizer();
            // Same pattern as the status header, with FilterType.Employee and the employee list.
            employee_tap_guesture.Tapped += (s, e) => {
                (this.BindingContext as CareCallsViewModel).DownArrowClickedCommand.Execute(FilterType.Employee);

                // Scroll into view
                employee_list.ScrollToSelectedItem(false, ScrollToPosition.MakeVisible);
            };

            //********* Status Filter Expand Row
            Label status_name_label = new Label {
                Text = MineVik.Resources.Strings.label_status_filter,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Holds the current choice at the right end of the header; a long value is cut off at
            // its tail instead of wrapping the row.
            Label status_label = new Label {
                FontSize = 16,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // StatusSelectionString is also bound to the list's OptionSelected below, so the
            // header text and the checked row come from one property.
            status_label.SetBinding(Label.TextProperty, "StatusSelectionString");
            Image status_image_arrow = new Image {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The view model chooses the arrow image, so the card never decides the arrow itself.
            status_image_arrow.SetBinding(Image.SourceProperty, "StatusArrowImage");

            // Status List
            status_list = new RadioButtonListView {
                Footer = "",
                Margin = new Thickness(0, 5, 0, 5),
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.carecalls_card_bg_color),
                RowHeight = 30
            };
            // For some reason for iphone4s/iphone3 size: device guesture for tapping on an item doesn't work unless there is a defined height for the status list
            // So defining it at 200px in this case
            if(App.PageWidth == 320 && App.PageHeight == 480 || App.PageWidth == 480 && App.PageHeight == 320){
              status_list.HeightRequest = 200;
            }else{
              // Device.OnPlatform takes iOS, Android and Windows Phone values in that order,
              // giving 130 on iOS, 120 on Android and 0 on Windows Phone.
              status_list.HeightRequest = Device.OnPlatform<int>(130, 120, 0);
            }
            status_list.SetBinding(RadioButtonListView.OptionListProperty, "StatusOptionList");
            status_list.SetBinding(RadioButtonListView.OptionSelectedProperty, "StatusSelectionString");
            // Whether the list is open is decided only by the view model through
            // StatusListVisible; the header tap just runs the command.
            status_list.SetBinding(RadioButtonListView.IsVisibleProperty, "StatusListVisible");
            status_list.ItemSelected += (sender, e) => { // Selection Handler
                if (e.SelectedItem == null) {
                    return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
                }

                // Source is the option object behind the row. It is cast to CareCallStatus, so
                // StatusOptionList must hold CareCallStatus values or the cast throws.
                var option = ((RadioButtonItem)e.SelectedItem).Source;
                // Clearing the selection lets the same option be picked again later. The null-item
                // event this raises ends at the guard above.
                status_list.SelectedItem = null; // de-select the row

                // Execute item selected
                var selected_option = new FilterOption { type = FilterType.Status, type_status = (CareCallStatus)option };
                (this.BindingContext as CareCallsViewModel).ItemSelectedCommand.Execute(selected_option);
            };

            // Name label fills and expands, which pushes the value label and arrow to the right
            // edge with 15 units between items.
            var status_row_stack = new StackLayout {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
            };
            status_row_stack.Children.Add(status_name_label);
            status_row_stack.Children.Add(status_label);
            status_row_stack.Children.Add(status_image_arrow);
            StackLayout status_filter_row = status_row_stack;

            // The tap recognizer sits on the whole row, so a tap on the name, the value or the
            // arrow all expand the section.
            status_filter_row.GestureRecognizers.Add(status_tap_guesture);
            //*********

            //********* Date Range Filter Expand Row
            Label date_range_name_label = new Label {
                Text = MineVik.Resources.Strings.label_date_range_filter,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Label date_range_label = new Label {
                FontSize = 16,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Header value for the date section; the same property is bound as the selected option
            // of the date range list.
            date_range_label.SetBinding(Label.TextProperty, "DateRangeSelectionString");
            Image date_range_image_arrow = new Image {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            date_range_image_arrow.SetBinding(Image.SourceProperty, "DateRangeArrowImage");

            // Date Entry Row
            DateEntry start_date = new DateEntry {
              PopupLayout = popup_layout
            };
            // Two-way binding writes each picked date back to CustomStartDate, which the OK
            // handler reads; the end picker below does the same with CustomEndDate.
            start_date.SetBinding(DateEntry.DateTimeProperty, "CustomStartDate", mode: BindingMode.TwoWay);
            DateEntry end_date = new DateEntry {
              PopupLayout = popup_layout
            };
            end_date.SetBinding(DateEntry.DateTimeProperty, "CustomEndDate", mode: BindingMode.TwoWay);

            // Submit Custom Date Range Button
            ImageButton ok_button = new ImageButton { Image = "white_glass.png", WidthRequest = 30, MinimumWidthRequest = 30, HeightRequest = 30, MinimumHeightRequest = 30, CornerRadius = 5 };
            // The OK button only checks the span here; the range itself is applied by the view
            // model in SetCustomDateRange.
            ok_button.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => {
              var view_model = (this.BindingContext as CareCallsViewModel);
              // Subtracting .Date values counts whole calendar days and ignores the time of day.
              // For example, 23:00 one day to 01:00 the next gives 1 day, not 0.
              var date_timespan = (view_model.CustomEndDate.Date - view_model.CustomStartDate.Date);
              // Both ends are inclusive: a start and end on the same day (0) is accepted, as is a
              // 90-day span. A 91-day span falls to the last branch.
              if(date_timespan.Days >= 0 && date_timespan.Days <= 90){ // 90 day limit
                view_model.SetCustomDateRange();
              }else if(date_timespan.Days < 0){ // End must come after start
                // Rejected spans only raise the toast; the view model's dates stay as picked and
                // no range is applied.
                OnToastMessage("End date must come after start date");
              }else{ // 90 day run over
                // Message text comes from the resource strings, unlike the literal used for the
                // reversed-dates case.
                OnToastMessage(MineVik.Resources.Strings.cc_ninety_days);
              }
            })});

            // Row for start and end date pickers and submit button
            StackLayout date_range_row = new StackLayout { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center };
            // The custom row is shown or hidden by CustomDateRangeVisible, independent of the
            // list's own visibility binding.
            date_range_row.SetBinding(StackLayout.IsVisibleProperty, "CustomDateRangeVisible");
            // On a 320 by 480 page in either orientation, the pickers stay on one line and the OK
            // button drops to a second line at the right. Other sizes put all four items in one
            // horizontal row.
            if(App.PageWidth == 320 && App.PageHeight == 480 || App.PageWidth == 480 && App.PageHeight == 320){
              date_range_row.Orientation = StackOrientation.Vertical;
              var date_row = new StackLayout{Orientation = StackOrientation.Horizontal};
              date_row.Children.Add(start_date);
              date_row.Children.Add(new Label{Text = "-", TextColor = Color.Black, FontAttributes = FontAttributes.Bold});
              date_row.Children.Add(end_date);

              date_range_row.Children.Add(date_row);
              ok_button.HorizontalOptions = LayoutOptions.End;
              date_range_row.Children.Add(ok_button);
            }else{
              date_range_row.Orientation = StackOrientation.Horizontal;
              date_range_row.Children.Add(start_date);
              date_range_row.Children.Add(new Label{Text = "-", TextColor = Color.Black, FontAttributes = FontAttributes.Bold});
              date_range_row.Children.Add(end_date);
              date_range_row.Children.Add(ok_button);
            }

            // Date Range List
            date_range_list = new RadioButtonListView {
                Footer = "",
                Margin = new Thickness(0, 5, 0, 5),
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.carecalls_card_bg_color),
                RowHeight = 30
            };
            // For some reason for iphone4s/iphone3 size: device guesture for tapping on an item doesn't work unless there is a defined height for the date range list
            // So defining it at 970px in this case
            if(App.PageWidth == 320 && App.PageHeight == 480 || App.PageWidth == 480 && App.PageHeight == 320){
              date_range_list.HeightRequest = 970;
            }else{
              // 300 on iOS, 230 on Android, 0 on Windows Phone, following the same OnPlatform
              // order as the status list.
              date_range_list.HeightRequest = Device.OnPlatform<int>(300, 230, 0);
            }
            date_range_list.SetBinding(RadioButtonListView.OptionListProperty, "DateRangeOptionList");
            // Shares DateRangeSelectionString with the header label, so picking an option updates
            // the header text through the view model.
            date_range_list.SetBinding(RadioButtonListView.OptionSelectedProperty, "DateRangeSelectionString");
            date_range_list.SetBinding(RadioButtonListView.IsVisibleProperty, "DateRangeListVisible");
            date_range_list.ItemSelected += (sender, e) => { // Selection Handler
                if (e.SelectedItem == null) {
                    return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
                }

                // Options must be CareCallDateRange values, since Source is cast to that type
                // before the command runs.
                var option = ((RadioButtonItem)e.SelectedItem).Source;
                date_range_list.SelectedItem = null; // de-select the row

                // Execute item selected
                var selected_option = new FilterOption { type = FilterType.DateRange, type_dateRange = (CareCallDateRange)option };
                (this.BindingContext as CareCallsViewModel).ItemSelectedCommand.Execute(selected_option);
            };

            var date_range_row_stack = new StackLayout {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
            };
            // Same header layout as the status row: bold name, right-aligned truncating value,
            // then a 15 by 15 arrow.
            date_range_row_stack.Children.Add(date_range_name_label);
            date_range_row_stack.Children.Add(date_range_label);
            date_range_row_stack.Children.Add(date_range_image_arrow);
            StackLayout date_range_filter_row = date_range_row_stack;

            date_range_filter_row.GestureRecognizers.Add(date_range_tap_guesture);
            //*********

            //********* Employee Filter Expand Row
            Label employee_name_label = new Label {
                Text = MineVik.Resources.Strings.label_employee_filter,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Label employee_label = new Label {
                FontSize = 16,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            employee_label.SetBinding(Label.TextProperty, "EmployeeSelectionString");
            Image employee_image_arrow = new Image {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            employee_image_arrow.SetBinding(Image.SourceProperty, "EmployeeArrowImage");

            // Employee List
            employee_list = new RadioButtonListView {
                Footer = "",
                Margin = new Thickness(0, 5, 0, 5),
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.carecalls_card_bg_color),
                RowHeight = 30
            };
            // Unlike the other two lists, no HeightRequest is set here on any screen size.
            employee_list.SetBinding(RadioButtonListView.OptionListProperty, "EmployeeOptionList");
            employee_list.SetBinding(RadioButtonListView.OptionSelectedProperty, "EmployeeSelectionString");
            employee_list.SetBinding(RadioButtonListView.IsVisibleProperty, "EmployeeListVisible");
            employee_list.ItemSelected += (sender, e) => { // Selection Handler
                if (e.SelectedItem == null) {
                    return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
                }

                // Source is cast to Employee, so EmployeeOptionList must supply Employee objects.
                var option = ((RadioButtonItem)e.SelectedItem).Source;
                employee_list.SelectedItem = null; // de-select the row

                // Execute item selected
                var selected_option = new FilterOption { type = FilterType.Employee, type_employee = (Employee)option };
                (this.BindingContext as CareCallsViewModel).ItemSelectedCommand.Execute(selected_option);
            };

            var employee_row_stack = new StackLayout {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
            };
            employee_row_stack.Children.Add(employee_name_label);
            employee_row_stack.Children.Add(employee_label);
            employee_row_stack.Children.Add(employee_image_arrow);
            StackLayout employee_filter_row = employee_row_stack;

            // The whole employee header row is the tap target, as with the other two sections.
            employee_filter_row.GestureRecognizers.Add(employee_tap_guesture);
            //*********

            // Create the Card
            var embedded_layout = new StackLayout();
            // Bottom padding is 10 on iOS, 20 on Android and 0 on Windows Phone; the sides and top
            // are fixed.
            embedded_layout.Padding = new Thickness(15, 10, 15, Device.OnPlatform<int>(10, 20, 0));

            // Each header is followed by its list. The date header is followed first by the custom
            // date row and then its list, and separator lines split the three sections.
            embedded_layout.Children.Add(status_filter_row);
            embedded_layout.Children.Add(status_list);
            embedded_layout.Children.Add(Utilities.Line());
            embedded_layout.Children.Add(date_range_filter_row);
            embedded_layout.Children.Add(date_range_row); // Date range picker
            embedded_layout.Children.Add(date_range_list);
            embedded_layout.Children.Add(Utilities.Line());
            embedded_layout.Children.Add(employee_filter_row);
            embedded_layout.Children.Add(employee_list);

            // Corner radius 0 gives the card square corners.
            Card filter_card = new Card {
                CornerRadius = 0,
                Content = embedded_layout
            };

            StackLayout stack_layout = new StackLayout();
            // Outer padding leaves a 10-unit margin on the top and sides of the card but none
            // below.
            stack_layout.Padding = new Thickness(10, 10, 10, 0);
            stack_layout.Children.Add(filter_card);

            // Add Card to page
            this.Content = stack_layout;
        }

        /*
         * Helper Methods
         */
         /* Send Out a Message */
         void OnToastMessage(string msg){
            // The handler is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot leave a null delegate to invoke.
            EventHandler<ContentEventArgs> handler = ToastMessage;
            if (handler != null)
            {
                // The card is passed as sender, and the message text travels in the Content of the
                // event arguments.
                handler(this, new ContentEventArgs{
                  Content = msg
                });
            }
        }
    }
}
