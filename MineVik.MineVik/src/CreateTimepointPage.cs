/*
 * Builds a modal page for adding a timepoint: a header with back and save buttons, a date picker
 * with a calendar icon, a name entry and a list of suggested names bound to the view model. The
 * save button's opacity follows whether the name is empty. Tapping it calls the view model's
 * AddTimepoint with the name and date, but only when a name is present. While visible, the page
 * listens to the view model's TimepointAdded event, closes itself when the add succeeded and shows
 * an error toast when it failed.
 */
using System;

using Xamarin.Forms;
using MineVik.DataModel.Aquarium;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;
using MineVik.Data;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Converters;
using MineVik.Utility;

namespace MineVik.MineVik
{
    public class CreateTimepointPage : BaseContentPage
    {
        Label title;

        AbsoluteLayout header;
        StackLayout page_content;
        DatePicker date_picker;
        BorderedEntry tp_name;
        Image save_btn;

        /// <summary>
        /// The view model is also the binding context, so the name list's binding resolves against
        /// it.
        /// </summary>
        PatientImageCaptureViewModel vm;

        public CreateTimepointPage(PatientImageCaptureViewModel view_model)
        {
            vm = view_model;
            BindingContext = vm;
            // Turns off the hamburger menu's swipe gesture while this page is built.
            HamburgerMenu.mdp.IsGestureEnabled = false;
            SetupLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing on appearing and unsubscribing on disappearing stops the handler from
            // running after the page is gone and from being attached twice when the page
            // reappears.
            this.vm.TimepointAdded += OnTimepointAdded;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.vm.TimepointAdded -= OnTimepointAdded;
        }

        void SetupLayout()
        {
            // Must run first: it creates header and save_btn, which the content stack and the name
            // entry's TextChanged handler use.
            CreateHeader();

            // Limits choices to 1 Jan 2018 through 31 Dec 2100 and starts on today's date with the
            // time part dropped.
            this.date_picker = new DatePicker
            {
                Format = App.Locale.DateTimeFormat.ShortDatePattern,
                MinimumDate = new DateTime(2018, 1, 1),
                MaximumDate = new DateTime(2100, 12, 31),
                Date = DateTime.Now.Date,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Image calendar_icon = new Image { Source = "button_calendar.png", WidthRequest = 40, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 30 };
            TapGestureRecognizer tap_gesture_calendar = new TapGestureRecognizer();
            // Focusing the picker lets the icon open the same date selection as tapping the picker
            // itself.
            tap_gesture_calendar.Tapped += (s, e) =>
            {
                this.date_picker.Focus();
            };
            calendar_icon.GestureRecognizers.Add(tap_gesture_calendar);

            StackLayout datetimepicker_stack = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            datetimepicker_stack.Children.Add(this.date_picker);
            datetimepicker_stack.Children.Add(calendar_icon);

            this.tp_name = new BorderedEntry { Placeholder = "Timepoint Name", FontSize = 20, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions=LayoutOptions.FillAndExpand };
            // Only changes the look of the button (0.5 when empty, 1 otherwise); the save command
            // checks the text again itself.
            this.tp_name.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                if (string.IsNullOrEmpty(this.tp_name.Text))
                {
                    this.save_btn.Opacity = 0.5;
                }
                else
                {
                    this.save_btn.Opacity = 1;
                }
            };
            // Each item is a plain string, and the "." binding shows the string itself as the cell
            // text.
            ListView timepoint_name_list = new ListView{
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings = { { TextCell.TextProperty, new Binding(".")}}
                }
            };
            timepoint_name_list.SetBinding(ListView.ItemsSourceProperty, "TimepointNameItemSource");
            timepoint_name_list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // ignores that second event.
                if (e.SelectedItem == null) return;
                this.tp_name.Text = (string)(e.SelectedItem);
                // Clearing the selection lets the same suggested name be picked again later.
                timepoint_name_list.SelectedItem = null;
            };
            Card tp_name_card = new Card { Content = timepoint_name_list };

            this.page_content = new StackLayout { 
                Margin = 15,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { datetimepicker_stack, tp_name, tp_name_card }
            };

            StackLayout content_stack = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { this.header, this.page_content }
            };

            // The base page's activity indicator wraps the content, so the whole page sits inside
            // it.
            ActivityIndicator.Content = content_stack;
            ActivityIndicator.IsClippedToBounds = true;
            Content = ActivityIndicator;
        }

        void CreateHeader()
        {
            // Every child is placed with a proportional rectangle covering the whole header, so
            // their horizontal options and margins decide where each one appears.
            this.header = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            // The 60-unit left margin keeps the title clear of the back button, which takes 10
            // margin plus a 40 or 50 width.
            this.title = new Label
            {
                Text = "New Timepoint",
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(60, 0, 0, 0),
            };

            ViewButton return_btn = new ViewButton();
            return_btn.BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary);
            return_btn.StrokeWidth = 0;
            return_btn.ShapeType = ShapeType.Circle;
            // Device.OnPlatform takes iOS, Android and Windows Phone values, giving 40 on iOS, 50
            // on Android and 0 on Windows Phone.
            return_btn.WidthRequest = Device.OnPlatform(40, 50, 0);
            return_btn.MinimumWidthRequest = Device.OnPlatform(40, 50, 0);
            return_btn.HeightRequest = Device.OnPlatform(40, 50, 0);
            return_btn.MinimumHeightRequest = Device.OnPlatform(40, 50, 0);
            return_btn.HorizontalOptions = LayoutOptions.Start;
            return_btn.VerticalOptions = LayoutOptions.CenterAndExpand;
            return_btn.Margin = new Thickness(10, 0, 0, 0);
            return_btn.View = new ArrowIcon { IconColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand };
            return_btn.Clicked += (object sender, EventArgs e) =>
            {
                // Navigation is done on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            };

            // Starts dimmed because the name entry starts empty.
            this.save_btn = new Image { Source = "save_icon_new.png", WidthRequest = 35, MinimumWidthRequest = 35, HeightRequest = 35, MinimumHeightRequest = 35, Opacity = 0.5, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 15, 0) };
            this.save_btn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!string.IsNullOrEmpty(this.tp_name.Text))
                    {
                        var time = this.date_picker.Date;
                        // Skips saving if the picker holds the default DateTime value; normally it
                        // holds today or a date the user chose.
                        if (!time.Equals(default(DateTime)))
                        {
                            // The outcome arrives through the TimepointAdded event, not a return
                            // value, so the page is closed in OnTimepointAdded.
                            this.vm.AddTimepoint(this.tp_name.Text, this.date_picker.Date);
                        }
                    }
                })
            });

            header.Children.Add(this.title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            header.Children.Add(return_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            header.Children.Add(this.save_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// The event's Content is read as a boolean success flag.
        /// </summary>
        void OnTimepointAdded(object sender, ContentEventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if ((bool)args.Content)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    var toast = new TextToast(MineVik.Resources.Strings.error_occurred);
                    // Shows the error for 2000 ms in the middle of the screen and leaves the page
                    // open, so the user can retry.
                    ToastLayout.ShowToast(toast, 2000, ToastWrapper.Position.Mid);
                }
            });
        }
    }
}
