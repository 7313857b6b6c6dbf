/*
 * Shows a popup where the user steps a month and a day with arrow images and then confirms or
 * cancels. The constructor sets Date to Program.DateNow, subscribes to the base class's
 * DateTimeChanged event, builds the layout and fills the labels. Each arrow tap assigns a new
 * Date, which raises DateTimeChanged and so refreshes both labels through UpdateLabels. Done
 * passes the current Date to OnSelectionChanged, and Cancel calls OnSelectionCancelled. The year
 * is never shown; it stays the starting year unless a day arrow crosses a year boundary.
 */
using System;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class MonthDayPopup : BaseDatePopup
    {
        /// <summary>
        /// Both labels stay null until SetupLayout creates them, and only UpdateLabels writes their
        /// text.
        /// </summary>
        Label month_lab;
        Label day_lab;

        /// <summary>
        /// An empty message, the default, makes the prompt show the standard select-date title
        /// instead.
        /// </summary>
        public MonthDayPopup(string message = "") : base()
        {
            WidthRequest = Numbers.popup_width_size;
            Date = Program.DateNow;

            // Subscribed after the initial Date is set and before the labels exist, so that first
            // assignment cannot reach UpdateLabels while the labels are still null.
            this.DateTimeChanged += (sender, e) =>
            {
                UpdateLabels();
            };

            SetupLayout(message);
            // Must come after SetupLayout, which creates the labels this fills in.
            UpdateLabels();
        }

        /// <summary>
        /// Each tap handler only assigns Date; the labels are refreshed by the DateTimeChanged
        /// handler that the constructor attaches.
        /// </summary>
        void SetupLayout(string message = "")
        {
            TapGestureRecognizer month_up_tap = new TapGestureRecognizer();
            // AddMonths keeps the day when it fits the new month and otherwise uses that month's
            // last day. For example, 31 Jan up gives 28 or 29 Feb, and going back down gives 28 or
            // 29 Jan, not 31 Jan.
            month_up_tap.Tapped += (s, ev) =>
            {
                // The month arrows wrap within the same year, so December up gives January of that
                // year and the year never changes.
                if (Date.Month == 12)
                    Date = new DateTime(Date.Year, 1, Date.Day);
                else
                    Date = Date.AddMonths(1);
            };

            TapGestureRecognizer day_up_tap = new TapGestureRecognizer();
            day_up_tap.Tapped += (s, ev) =>
            {
                // The day arrows can cross months and years, e.g. 31 Dec up gives 1 Jan of the
                // next year.
                Date = Date.AddDays(1);
            };

            TapGestureRecognizer month_down_tap = new TapGestureRecognizer();
            month_down_tap.Tapped += (s, ev) =>
            {
                // January down goes to December of the same year. Both months have 31 days, so new
                // DateTime always gets a valid day here, as it does in the December-to-January
                // case above.
                if (Date.Month == 1)
                    Date = new DateTime(Date.Year, 12, Date.Day);
                else
                    Date = Date.AddMonths(-1);
            };

            TapGestureRecognizer day_down_tap = new TapGestureRecognizer();
            day_down_tap.Tapped += (s, ev) =>
            {
                Date = Date.AddDays(-1);
            };


            Label prompt_lab = new Label
            {
                Text = (message.Equals(string.Empty)) ? Strings.title_select_date_popup : message,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start
            };

            Image month_up = new Image()
            {
                Source = "up_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
            };
            month_up.GestureRecognizers.Add(month_up_tap);

            month_lab = new Label
            {
                FontSize = 36,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };

            Image month_down = new Image()
            {
                Source = "down_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center
            };
            month_down.GestureRecognizers.Add(month_down_tap);

            // Stacks the up arrow, the label and the down arrow vertically; the day column below
            // repeats the same sizes and spacing.
            StackLayout month_layout = new StackLayout
            {
                WidthRequest = 90,
                Spacing = 10,
                Children = { month_up, month_lab, month_down }
            };

            Image day_up = new Image()
            {
                Source = "up_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center
            };
            day_up.GestureRecognizers.Add(day_up_tap);

            day_lab = new Label
            {
                FontSize = 36,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };

            Image day_down = new Image()
            {
                Source = "down_selector.png",
                WidthRequest = 50,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center
            };
            day_down.GestureRecognizers.Add(day_down_tap);

            StackLayout day_layout = new StackLayout
            {
                WidthRequest = 90,
                Spacing = 10,
                Children = { day_up, day_lab, day_down }
            };

            // Places the month column to the left of the day column, with both centred in the
            // popup.
            StackLayout main_layout = new StackLayout
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 10),
                Children = { month_layout, day_layout }
            };

            global::MineVik.MobileShared.Views.ExtendedButton cancel_button = new global::MineVik.MobileShared.Views.ExtendedButton()
            {
                Text = Strings.btn_cancel_popup,
                FontSize = 18,
                TextColor = Color.Black,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };

            // Cancel reports no date and leaves Date as the arrows last set it.
            cancel_button.Clicked += (object sender, EventArgs e) =>
            {
                OnSelectionCancelled(e);
            };

            global::MineVik.MobileShared.Views.ExtendedButton done_button = new global::MineVik.MobileShared.Views.ExtendedButton()
            {
                Text = Strings.btn_done_popup,
                FontSize = 18,
                TextColor = Color.Black,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };

            done_button.Clicked += (object sender, EventArgs e) =>
            {
                // Only Done reports a date; the arrow taps change Date without confirming it.
                OnSelectionChanged(Date);
            };

            var button_layout = new StackLayout
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Children = { cancel_button, done_button }
            };

            // Puts the prompt on top, the month and day columns in the middle, and the Cancel and
            // Done buttons at the bottom right.
            var layout = new StackLayout
            {
                Padding = new Thickness(20, 20, 20, 15),
                Children = { prompt_lab, main_layout, button_layout }
            };

            Content = layout;
        }

        /// <summary>
        /// Reads Date at the time of the call; it runs once from the constructor and then after
        /// every Date change.
        /// </summary>
        void UpdateLabels()
        {
            // "MMM" gives the abbreviated month name in the current culture, so the text shown
            // depends on the device language.
            var month = Date.ToString("MMM");
            // The abbreviated month name can run past three characters in some cultures, so it is
            // cut to at most three.
            month_lab.Text = month.Substring(0, Math.Min(3, month.Length));
            // "dd" is zero-padded, e.g. day 5 shows as "05".
            day_lab.Text = Date.ToString("dd");
        }
    }
}
