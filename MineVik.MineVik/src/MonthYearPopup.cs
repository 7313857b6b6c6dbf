/*
 * Builds a popup for picking a month and a year. Up and down arrow images step the inherited Date
 * by one month or one year, and each change refreshes two large labels showing a month
 * abbreviation and a four-digit year. The constructor sets the size and starting date, subscribes
 * to the base DateTimeChanged event, builds the controls and then fills the labels once. The
 * bottom-right buttons either pass the chosen Date to OnSelectionChanged or report cancellation
 * through OnSelectionCancelled, both from the base class.
 */
using System;
using Xamarin.Forms;
using MineVik.Data.Core;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    /// <summary>
    /// Represents UI class which shows select month and year popup.
    /// </summary>
    /// <remarks>
    /// All places named "Date.ToString("MMM").Substring(0,3);" because in Asian languages MMM format not works
    /// </remarks>
    public class MonthYearPopup : BaseDatePopup
    {
        /// <summary>
        /// These two labels are created in SetupLayout and are null until then, so UpdateLabels
        /// must not run before it.
        /// </summary>
        private Label month_lab;
        private Label year_lab;

        /// <summary>
        /// Initializes a new instance of the MonthYearPopup class.
        /// </summary>
        public MonthYearPopup()
        {
            WidthRequest = Numbers.popup_width_size;
            HeightRequest = 250;
            // Date is set before the handler is attached, so any change event raised here cannot
            // reach UpdateLabels while the labels are still null.
            Date = Program.DateNow;
            //update labels when date was changed
            DateTimeChanged += delegate
            {
                UpdateLabels();
            };

            //init layout of popup
            SetupLayout();

            //update labels with initial date values
            UpdateLabels();
        }

        /// <summary>
        /// Setup all controls inside of popup
        /// </summary>
        private void SetupLayout()
        {
            #region control of months
            var up_recognizer = new TapGestureRecognizer();
            up_recognizer.Tapped += delegate(object s, EventArgs ev)
            {
                // Month stepping wraps inside the same year: December goes to January of that
                // year, not the next, and keeps Date.Day. Otherwise AddMonths clamps the day to
                // the target month's length, so 31 March becomes 30 April.
                if (Date.Month == 12)
                    Date=new DateTime(Date.Year,1,Date.Day);
                else
                    Date = Date.AddMonths(1);

            };
            Label top_month_label = new Label()
            {
                Text = MineVik.Resources.Strings.title_select_date_popup,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 20, 0, 0)
            };
            Image up_month = new Image()
            {
                Source = "up_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { up_recognizer }
            };
            var down_recognizer = new TapGestureRecognizer();
            down_recognizer.Tapped += delegate(object s, EventArgs ev)
            {
                // This mirrors the up arrow: January goes to December of the same year. Any day
                // from 1 to 31 is valid in both months, so the constructed date keeps Date.Day.
                if (Date.Month == 1)
                    Date = new DateTime(Date.Year, 12, Date.Day);
                else
                    Date = Date.AddMonths(-1);
            };
            month_lab = new Label()
            {
                FontSize = 36,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };
            Image down_month = new Image()
            {
                Source = "down_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { down_recognizer }
            };

            StackLayout month_stack = new StackLayout()
            {
                Spacing = 10,
                WidthRequest = 90,
                Children = { up_month, month_lab, down_month }
            };
            #endregion
            #region control of years
            var up_year_recognizer = new TapGestureRecognizer();
            up_year_recognizer.Tapped += delegate(object s, EventArgs ev)
            {
                // AddYears keeps the month and day, except that 29 February becomes 28 February
                // when the target year is not a leap year.
                Date = Date.AddYears(1);
            };
            Image up_year = new Image()
            {
                Source = "up_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { up_year_recognizer }
            };
            var down_year_recognizer = new TapGestureRecognizer();
            down_year_recognizer.Tapped += delegate(object s, EventArgs ev)
            {
                Date = Date.AddYears(-1);
            };
            year_lab = new Label()
            {
                FontSize = 36,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };
            Image down_year = new Image()
            {
                Source = "down_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { down_year_recognizer }
            };

            StackLayout year_stack = new StackLayout()
            {
                Spacing = 10,
                WidthRequest = 90,
                Children = { up_year, year_lab, down_year }
            };
            #endregion
            #region choose layout of months & years
            // The month and year columns, each 90 wide, sit side by side and are centred in the
            // space left between the title and the buttons.
            StackLayout stack_lay = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                Children = { month_stack, year_stack }
            };
            #endregion
            #region cancel and all buttons layout
            // Despite its name, this button shows the done text and commits the current Date
            // through OnSelectionChanged.
            ExtendedButton cancel_btn = new ExtendedButton()
            {
                Text = MineVik.Resources.Strings.btn_done_popup,
                FontSize = 18,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            cancel_btn.Clicked += (sender, e) =>
            {
                OnSelectionChanged(Date);
            };
            // This button shows the cancel text and reports cancellation with the click's event
            // arguments; the selected Date is not passed on.
            ExtendedButton done_btn = new ExtendedButton()
            {
                Text = MineVik.Resources.Strings.btn_cancel_popup,
                FontSize = 18,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            done_btn.Clicked += (sender, e) =>
            {
                OnSelectionCancelled(e);
            };

            // done_btn is listed first, so the cancel text appears to the left of the done text at
            // the bottom right.
            StackLayout stack_but = new StackLayout()
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 20, 10),
                Children = { done_btn, cancel_btn }
            };
            #endregion
            //And add it all in a common stack that will be the content of the popup
            Content = new StackLayout()
            {
                Children = { top_month_label, stack_lay, stack_but }
            };
        }

        /// <summary>
        /// Update month & year labels values, which shows on popup
        /// </summary>
        private void UpdateLabels()
        {
            var month = Date.ToString("MMM");
            // The abbreviated month name depends on the current culture. If it is longer than
            // three characters, only its first three are kept, so a four-letter abbreviation loses
            // its last letter. Shorter names are shown unchanged.
            month_lab.Text = month.Length > 3 ? month.Substring(0, 3) : month;
            // The "yyyy" format always gives at least four digits, so year 5 shows as 0005.
            year_lab.Text = Date.ToString("yyyy");
        }
    }

}
