/*
 * Shows a popup with a title, a date picker and cancel/confirm buttons, and reports the user's
 * choice through the Confirmed or Cancelled event. The constructor builds the whole layout and
 * wires the picker's month, day and year selection events to flags that EnableConfirm reads.
 * Confirm starts disabled and becomes usable only after every part named as required has been
 * selected at least once. The three bindable text properties push their new values into the
 * matching label or button through static change callbacks.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
    public class DatePickerPopup : BasePopup
    {
        /// <summary>
        /// Defaults to an empty string, and the title label stays hidden until this value changes,
        /// because the change callback is what makes it visible.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title",
          returnType: typeof(string),
          declaringType: typeof(DatePickerPopup),
          defaultValue: string.Empty,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (obj, oldValue, newValue) => OnTitleChanged(obj, oldValue, newValue));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The constructor copies this value into the confirm button, so the default text appears
        /// without the change callback running; later changes go through OnConfirmBtnTextChanged.
        /// </summary>
        public static readonly BindableProperty ConfirmBtnTextProperty = BindableProperty.Create(propertyName: "ConfirmBtnText",
          returnType: typeof(string),
          declaringType: typeof(DatePickerPopup),
          defaultValue: Strings.confirm,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (obj, oldValue, newValue) => OnConfirmBtnTextChanged(obj, oldValue, newValue));

        public string ConfirmBtnText
        {
            get { return (string)GetValue(ConfirmBtnTextProperty); }
            set { SetValue(ConfirmBtnTextProperty, value); }
        }

        public static readonly BindableProperty DenyBtnTextProperty = BindableProperty.Create(propertyName: "DenyBtnText",
          returnType: typeof(string),
          declaringType: typeof(DatePickerPopup),
          defaultValue: Strings.cancel,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (obj, oldValue, newValue) => OnDenyBtnTextChanged(obj, oldValue, newValue));

        public string DenyBtnText
        {
            get { return (string)GetValue(DenyBtnTextProperty); }
            set { SetValue(DenyBtnTextProperty, value); }
        }

        /// <summary>
        /// Raised with the picker's Date as the event content, and only while the confirm button is
        /// enabled.
        /// </summary>
        public event EventHandler<ContentEventArgs> Confirmed;

        /// <summary>
        /// Raised with null content, since the cancel handler passes no argument.
        /// </summary>
        public event EventHandler<ContentEventArgs> Cancelled;

        protected Label title;
        protected Button confirm_btn;
        protected Button cancel_btn;

        /// <summary>
        /// Set to true by the picker's selection events and never reset, so once confirm is enabled
        /// it stays enabled for the life of the popup.
        /// </summary>
        private bool month_changed = false;
        private bool day_changed = false;
        private bool year_changed = false;

        /// <summary>
        /// The three required flags are not stored in fields; the lambdas below capture them and
        /// pass them to EnableConfirm on every selection.
        /// </summary>
        public DatePickerPopup(PopupWrapper PopupLayout, bool month_req = true, bool day_req = true, bool year_req = true)
        {
            title = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };

            // StartYear is this year and EndYear is 100 years earlier, so a run in 2024 sets 2024
            // and 1924.
            var bd_picker = new DatePicker(month_req, day_req, year_req)
            {
                StartYear = DateTime.Now.Year,
                EndYear = DateTime.Now.Year - 100,
                HorizontalOptions = LayoutOptions.Center,
                PopupLayout = PopupLayout
            };

            // Each selection marks its own part as changed and then checks whether all required
            // parts are now set.
            bd_picker.EMonthSelected += (object sender, EventArgs e) => 
            {
                month_changed = true;
                EnableConfirm(month_req, day_req, year_req);
            };

            bd_picker.EDaySelected += (object sender, EventArgs e) => 
            {
                day_changed = true;
                EnableConfirm(month_req, day_req, year_req);
            };

            bd_picker.EYearSelected += (object sender, EventArgs e) => 
            {
                year_changed = true;
                EnableConfirm(month_req, day_req, year_req);
            };

            // Starts disabled at half opacity; EnableConfirm raises both at once.
            confirm_btn = new Button
            {
                Text = ConfirmBtnText,
                FontSize = 16,
                TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR), // Same Hex as the system standard color.
                HeightRequest = Device.OnPlatform(30, 40, 0),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                BorderColor = Color.Transparent,
                IsEnabled = false,
                Opacity = 0.5
            };

            // Checks IsEnabled again, so a click before the required parts are chosen does
            // nothing.
            confirm_btn.Clicked += (object sender, EventArgs e) => 
            {
                if (confirm_btn.IsEnabled)
                    OnConfirmed(bd_picker.Date);
            };

            cancel_btn = new Button
            {
                Text = DenyBtnText,
                FontSize = 16,
                TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR), // Same Hex as the system standard color.
                HeightRequest = Device.OnPlatform(30, 40, 0),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            cancel_btn.Clicked += (object sender, EventArgs e) => 
            {
                OnCancelled();
            };

            // Cancel is added before confirm, so confirm sits rightmost; Device.OnPlatform takes
            // iOS, Android and Windows Phone values in that order, so only iOS gets right padding.
            var buttons = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(0, 0, Device.OnPlatform(10, 0, 0), 0),
                Orientation = StackOrientation.Horizontal,
                Children = { cancel_btn, confirm_btn }
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(20, 15, Device.OnPlatform(20, 15, 0), 15)
            };

            layout.Children.Add(title);
            layout.Children.Add(bd_picker);
            layout.Children.Add(buttons);

            Content = layout;
        }

        /// <summary>
        /// Takes the first branch whose required flags all hold and enables confirm only if every
        /// one of those parts has changed. For example, month_req and day_req true with year_req
        /// false picks the second branch, so selecting month and day is enough and any year
        /// selection is ignored. With all three flags false no branch matches and confirm stays
        /// disabled.
        /// </summary>
        void EnableConfirm(bool month_req, bool day_req, bool year_req)
        {
            if (month_req && day_req && year_req)
            {
                if (month_changed && day_changed && year_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (month_req && day_req)
            {
                if (month_changed && day_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (month_req && year_req)
            {
                if (month_changed && year_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (day_req && year_req)
            {
                if (day_changed && year_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (month_req)
            {
                if (month_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (day_req)
            {
                if (day_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
            else if (year_req)
            {
                if (year_changed)
                {
                    confirm_btn.IsEnabled = true;
                    confirm_btn.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Shows the label on any change, even a change back to an empty string, and never hides it
        /// again.
        /// </summary>
        static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
        {
            var popup = obj as DatePickerPopup;
            if (popup != null)
            {
                popup.title.Text = newValue as string;
                popup.title.IsVisible = true;
            }
        }
                                         
        /// <summary>
        /// The new value replaces whatever text the constructor copied from the default.
        /// </summary>
        static void OnConfirmBtnTextChanged(BindableObject obj, object oldValue, object newValue)
        {
            var popup = obj as DatePickerPopup;
            if (popup != null)
            {
                popup.confirm_btn.Text = newValue as string;
            }
        }

        static void OnDenyBtnTextChanged(BindableObject obj, object oldValue, object newValue)
        {
            var popup = obj as DatePickerPopup;
            if (popup != null)
            {
                popup.cancel_btn.Text = newValue as string;
            }
        }

        /// <summary>
        /// Skips raising the event when no handler is attached; the argument becomes the event's
        /// Content.
        /// </summary>
        protected void OnConfirmed(object obj = null)
        {
            if (Confirmed != null)
            {
                Confirmed(this, new ContentEventArgs() { Content = obj });
            }
        }

        /// <summary>
        /// Mirrors OnConfirmed, wrapping an optional object into ContentEventArgs for Cancelled
        /// subscribers.
        /// </summary>
        protected void OnCancelled(object obj = null)
        {
            if (Cancelled != null)
            {
                Cancelled(this, new ContentEventArgs() { Content = obj });
            }
        }
    }
}
