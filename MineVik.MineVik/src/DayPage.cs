/*
 * Shows one day's schedule, bound to a DayViewModel: a date header with left and right arrows, a
 * three-tab strip kept in step with a swipeable carousel, and a patient count label. The title
 * shows the appointment count. It starts from the constructor argument and is later rebuilt from
 * vm.DayListCount when the view model raises DayChange or the page appears. Arrow taps, the date
 * header and the nav bar location button all end in view-model commands. The last two go through
 * popups that dismiss themselves once a choice is made.
 */
using CarouselView.FormsPlugin.Abstractions;

using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;

using System;
using System.Collections.Generic;

using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.DataModel.Locations;
using Tab = MineVik.MobileShared.Views.Tab;

namespace MineVik.MineVik
{
    public class DayPage : BaseContentPage
    {
        /// <summary>
        /// Assigned in the constructor before SetupLayout runs, because the lambdas wired up there
        /// read it.
        /// </summary>
        MineVik.ViewModels.DayViewModel vm;
        CarouselView carousel_view;
        /// <summary>
        /// appointment_count only feeds the first title. Every later title uses vm.DayListCount.
        /// </summary>
        public DayPage(DayViewModel view_model, int appointment_count)
        {
            Title = Strings.title_day + " (" + appointment_count + " " + Strings.schedule_appt_abbrev + ")";
            vm = view_model;
            // Title and nav bar are changed inside BeginInvokeOnMainThread, so the update runs on
            // the UI thread whichever thread raises DayChange.
            vm.DayChange += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Title = Strings.title_day + " (" + vm.DayListCount + " " + Strings.schedule_appt_abbrev + ")";
                    UpdateNavbar();
                });
            };

            // Set before the bindings below, so string paths such as "LocationInitial" resolve
            // against vm. A misspelt or renamed path only leaves the control unbound and raises no
            // error.
            BindingContext = vm;

            HighlightedInitialView locationButton = new HighlightedInitialView
            {

            };

            locationButton.SetBinding(HighlightedInitialView.TextProperty, "LocationInitial");
            locationButton.SetBinding(HighlightedInitialView.TextColorProperty, "LocationInitialColor");
            locationButton.SetBinding(HighlightedInitialView.HighlightColorProperty, "LocationHeaderColor");

            SetNavBarItem(locationButton);

            NavBarItemClicked += (sender, e) =>
            {
                // While the view model reports busy content, taps on the location button are
                // ignored and no popup opens.
                if (!vm.IsContentBusy)
                {
                    // A new popup is built on each tap from the current LocationList. The chosen
                    // item is cast to Location, passed to the command, and the popup is dismissed.
                    ChooseLocationPopup chooseLocation = new ChooseLocationPopup(vm.LocationList);
                    chooseLocation.ItemSelected += (s, args) =>
                    {
                        vm.LocationSelectedCommand.Execute((Location)args.Content);
                        PopupLayout.DismissLayout();
                    };

                    // Lets the popup respond when PopupLayout changes size while it is shown.
                    PopupLayout.SizeChanged += chooseLocation.PageSizeChanged;
                    PopupLayout.ShowPopup(chooseLocation);
                }
            };

            SetupLayout();
        }

        private void SetupLayout()
        {
            ExtendedButton dateHeader = new ExtendedButton
            {
                TextColor = Color.White,
                FontSize = 18,
                Padding = 0,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            dateHeader.SetBinding(Button.TextProperty, "DateString");
            dateHeader.Clicked += (sender, e) =>
            {
                // Seeded with vm.Date so the picker opens on the day already on screen.
                DatePopup popup = new DatePopup
                {
                    Date = vm.Date
                };

                // Cancelling only closes the popup and leaves the date unchanged.
                popup.SelectionCancelled += (s, args) =>
                {
                    PopupLayout.DismissLayout();
                };

                popup.SelectionChanged += (s, args) =>
                {
                    // The popup's Content is cast to DateTime. A different type would throw here.
                    vm.UpdateDateCommand.Execute((DateTime)args.Content);
                    PopupLayout.DismissLayout();
                };

                // present to user
                PopupLayout.ShowPopup(popup);
            };

            TapGestureRecognizer left_tap = new TapGestureRecognizer();
            // The tap event args are passed through as the command parameter.
            left_tap.Tapped += (s, ev) => vm.LeftCommand.Execute(ev);
            TapGestureRecognizer right_tap = new TapGestureRecognizer();
            right_tap.Tapped += (s, ev) => vm.RightCommand.Execute(ev);

            Image left_img = new Image
            {
                Source = "left_day_selector.png",
                WidthRequest = 15,
            };
            left_img.GestureRecognizers.Add(left_tap);

            Image right_img = new Image
            {
                Source = "right_day_selector.png",
                WidthRequest = 15,
            };
            right_img.GestureRecognizers.Add(right_tap);

            StackLayout stack = new StackLayout
            {
                Padding = 0,
                Spacing = Device.OnPlatform(15, 5, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { left_img, dateHeader, right_img }
            };

            ContentView headerView = new ContentView
            {
                Content = stack,
                BackgroundColor = Color.FromHex(Colors.primary)
            };

            Tab dayList = new Tab
            {
                Title = Strings.title_daylist,
                Color = Color.Transparent
            };
            Tab daySummary = new Tab
            {
                Title = Strings.title_daysummary,
                Color = Color.Transparent
            };
            Tab dayNotes = new Tab
            {
                Title = Strings.title_daynotes,
                Color = Color.Transparent
            };

            // Tabs and carousel are linked only by index. The list order here (0 list, 1 summary,
            // 2 notes) must match the order of CarouselItems.
            TabContainer tabs = new TabContainer
            {
                Pages = new List<Tab> { dayList, daySummary, dayNotes },
                BackgroundColor = Color.FromHex(Colors.primary),
            };

            // Position 0 starts the carousel on the day list, matching the first tab.
            carousel_view = new CarouselView
            {
                Position = 0,
                AnimateTransition = true,

                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DayTemplateSelector(),
            };

            if(Device.RuntimePlatform == Device.iOS)
            {
                carousel_view.HeightRequest = 200;   // carousel doesn't like expanding in FillAndExpand, so we have to give it a real height
            }

            carousel_view.SetBinding(CarouselViewControl.ItemsSourceProperty, "CarouselItems");
            // Swiping to carousel position 1 sets tabs.PageSelected to 1, so the summary tab is
            // highlighted.
            carousel_view.PositionSelected += (object sender, global::CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e) =>
            {
                var id = e.NewValue;
                tabs.PageSelected = id;
            };

            tabs.TabSelected += (object sender, ContentEventArgs e) =>
            {
                // Tapping the third tab gives Content 2, which moves the carousel to Position 2.
                // The cast expects an int index.
                var id = (int)e.Content;
                carousel_view.Position = id;
            };

            Label patientCount = new Label
            {
                BackgroundColor = Color.White,

                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 5, 0, 5)
            };
            patientCount.SetBinding(Label.TextProperty, "PatientCount");

            // The carousel is the only child set to FillAndExpand, so it takes the space left
            // between the tabs and the patient count.
            StackLayout mainLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { headerView, tabs, carousel_view, patientCount }
            };

            // The layout goes inside the base page's ActivityIndicator wrapper, and that wrapper
            // becomes the page content.
            ActivityIndicator.Content = mainLayout;
            Content = ActivityIndicator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt on each appearance, so the title shows the view model's current count rather
            // than the count given at construction.
            Title = Strings.title_day + " (" + vm.DayListCount + " " + Strings.schedule_appt_abbrev + ")";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The base handler runs first, then the view model is told the page has left the
            // screen.
            vm.OnDisappearing();
        }
    }
}
