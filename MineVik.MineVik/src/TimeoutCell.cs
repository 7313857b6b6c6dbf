/*
 * Lets the user pick a logout timeout of 1 to 10 minutes with a slider that snaps to steps of 10.
 * The stored setting is read when the cell is built and written back through Program each time the
 * chosen minute count changes. The slider value is (minutes − 1) × 10, so 0 means 1 minute and 90
 * means 10 minutes.
 */
using Xamarin.Forms;
using System;

namespace MineVik.MineVik
{
    /// <summary>
    /// This a cell used in the settings page that allows users to set the
    /// number of minutes before the application times out
    /// </summary>
    public class TimeoutCell : ViewCell
    {
        /// <summary>
        /// The minute count currently shown and last saved; it starts at 0 until the first value is
        /// set.
        /// </summary>
        private double _selection;

        private Slider _time_slider;
        private Label _time_value_label;

        /// <summary>
        /// Minute count read from the settings when the cell is created.
        /// </summary>
        private double _selected_mins; 

        public TimeoutCell()
        {
            Height = 90;
            _selected_mins = Program.GetTimeoutMinuteSetting();

            var headerText = new Label 
            { 
                Text = Resources.Strings.lbl_logout_timeout, 
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            _time_value_label = new Label 
            { 
                TextColor = Color.Gray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            _time_slider = new Slider
            {
                Minimum = 0,
                Maximum = 90,
                ThumbColor = Color.FromHex(Resources.Colors.primary_dark),
                MinimumTrackColor = Color.FromHex(Resources.Colors.primary),
                MaximumTrackColor = Color.LightGray
            };

            // The handler is attached before the initial value is set, so setting Value in
            // SetInitialValueText can already raise ValueChanged.
            _time_slider.ValueChanged += TimeValueChangedEvent;


            var sliderLayout = new StackLayout
            {                
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { _time_value_label, _time_slider }
            };

            // The negative spacing pulls the slider block up under the header to close the gap.
            var viewLayout = new StackLayout
            {
                Spacing = -10,
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 10, 15, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { headerText, sliderLayout}
            };

            SetInitialValueText();

            View = viewLayout;
        }

        private void SetInitialValueText()
        {
            // For example, 5 stored minutes gives slider value 40. If that differs from the
            // current 0, the handler runs first and saves 5 again.
            _time_slider.Value = (_selected_mins - 1) * 10;
            _selection = _selected_mins;

            if (_selected_mins == 1)
            {
                _time_value_label.Text = _selected_mins.ToString() + " minute";
            }
            else
            {
                _time_value_label.Text = _selected_mins.ToString() + " minutes";
            }
        }

        private void TimeValueChangedEvent(object sender, ValueChangedEventArgs e)
        {
            // Snaps to the nearest step: 34 becomes 3.4, rounds to 3, and moves the thumb to 30,
            // meaning 4 minutes. Math.Round rounds halves to even, so 25 snaps to 20.
            var roundedValue = (int)Math.Round(e.NewValue / 10);
            // Setting Value here raises ValueChanged again with the snapped value. That call
            // rounds to the same step, matches _selection − 1, and does nothing more.
            _time_slider.Value = roundedValue * 10;

            if (roundedValue != (_selection - 1))
            {
                _selection = roundedValue + 1;

                // Step 0 is 1 minute, so it uses the singular label.
                if (roundedValue == 0)
                {
                    _time_value_label.Text = _selection.ToString() + " minute";
                }
                else
                {
                    _time_value_label.Text = _selection.ToString() + " minutes";
                }

                // Saves only when the step really changed, so repeated events within the same step
                // do not write again.
                Program.SetTimeoutMinuteSetting(_selection);
            }

        }
    }
}
