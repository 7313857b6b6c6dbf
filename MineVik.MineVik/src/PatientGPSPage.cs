/*
 * Shows patient GPS statuses as a horizontally scrolling strip of tabs above a carousel with one
 * page per status, and keeps the two on the same position. The constructor creates the view model
 * from optional shared data and hooks its events: loading locations opens a location chooser, and
 * loading statuses rebuilds the tabs and jumps to the position the event supplies. It then
 * subscribes to resume, pause and press messages and builds the layout. The header below the tabs
 * offers the menu, location choice, the light bar page and GPS settings. OnExit undoes the
 * subscriptions and puts the view model to sleep.
 */
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Locations;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.ViewTemplates;
using MineVik.MineVik.Views.Popups;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.ViewTemplates;
using MineVik.MobileShared.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ResourceLoader = MineVik.MineVik.Resources.SVG.ResourceLoader;
using Tab = MineVik.MobileShared.Views.Tab;

namespace MineVik.MineVik
{
    public class PatientGPSPage : BaseContentPage
    {

        #region Private Variables

        /// <summary>
        /// Serves as the page's BindingContext, so the string bindings in SetupLayout and
        /// BuildHeader resolve against its properties.
        /// </summary>
        PatientGPSViewModel vm;
        ScrollView tab_scroll;
        AbsoluteLayout header;
        CarouselView carousel_view;
        TabContainer tabs;

        #endregion Private Variables

        public PatientGPSPage() : this(null) { }
        public PatientGPSPage(LightBarGpsDataShare shared_data = null)
        {
            this.Title = Strings.label_patient_gps;
            HideNavBar = true;

            vm = new PatientGPSViewModel(shared_data);
            BindingContext = vm;

            // Runs on the main thread because the view model may raise the event from elsewhere.
            // Picking a location closes the popup and passes the chosen ID back to the view model.
            vm.LocationsLoaded += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var loc = new ChooseLocationPopup(vm.LocationList);
                    loc.ItemSelected += (object s, global::MineVik.MobileShared.ContentEventArgs args) =>
                    {
                        PopupLayout.DismissLayout();
                        vm.LocationSelected((args.Content as Location).ID);
                    };

                    PopupLayout.SizeChanged += loc.PageSizeChanged;
                    // With the background gesture off, the popup stays open until a location is
                    // picked.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(loc);
                });
            };

            // These handlers read tabs, carousel_view and tab_scroll, which SetupLayout assigns at
            // the end of the constructor.
            vm.GpsStatusesLoaded += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    List<Tab> tablist = new List<Tab>();
                    // The event's Content carries the index of the status to select, and both the
                    // carousel and the tab strip are moved to it.
                    int selected_pos = (int)e.Content;

                    foreach (var status in vm.GpsStatuses)
                    {
                        tablist.Add(new Tab { Title = status.Title, Color = status.BackgroundColor });
                    }
                    tabs.Pages = tablist;
                    carousel_view.Position = selected_pos;
                    tabs.PageSelected = selected_pos;

                    //wait for render 
                    await Task.Delay(500);

                    //scroll it into view if needed 
                    var scroll_x = tab_scroll.ScrollX;
                    var selected_x = tabs.GetSelectedTabXLocation();

                    // Scrolls only when the selected tab's left edge lies outside the visible
                    // window. For example, with ScrollX 0 and a page width of 360, a tab at x 400
                    // scrolls the strip to 400.
                    if (selected_x < scroll_x || selected_x > (scroll_x + App.PageWidth))
                    {
                        tab_scroll.ScrollToAsync(selected_x, 0, true);
                    }
                });
            };

            // The messages are sent with a string sender, so the type arguments must match those
            // used here for delivery and for the matching Unsubscribe calls.
            MessagingCenter.Subscribe<string, string>(this, "OnResume", (sender, args) =>
            {
                vm.AppResume();
            });

            MessagingCenter.Subscribe<string, string>(this, "OnPause", (sender, args) =>
            {
                vm.AppSleep();
            });

            MessagingCenter.Subscribe<string, GpsAppointmentItem>(this, "GpsLongPress", (sender, item) =>
            {
                // Guid.Parse throws if the item's EntityID is not a valid GUID string.
                ShowOptionsPopup(Guid.Parse(item.EntityID), item.PatientName, item);
            });

            // A short press opens the GPS update page directly only on Android. On other platforms
            // only the long-press options popup is subscribed.
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Subscribe<string, GpsAppointmentItem>(this, "GpsShortPress", async (sender, item) =>
                {
                    await Navigation.PushAsyncSingle(new PatientGpsUpdatePage(vm, item));
                });
            }

            SetupLayout();
        }

        /// <summary>
        /// Does nothing while another popup is showing. The light bar option is offered only when
        /// the entry's GPS status counts as seated, according to the view model.
        /// </summary>
        public void ShowOptionsPopup(Guid pat_id, string pat_name, GpsAppointmentItem entry)
        {
            if (!PopupLayout.IsPopupActive)
            {
                var box_items = new List<SelectableIdItem>();
                box_items.Add(new SelectableIdItem { Title = Strings.popup_pat_info });
                box_items.Add(new SelectableIdItem { Title = Strings.popup_update_gps });

                if (vm.InSeatedStatus(entry.GpsStatusID))
                {
                    box_items.Add(new SelectableIdItem { Title = Strings.popup_update_lightbar });
                }

                var optionsPopup = new BaseListPopup
                {
                    ItemsSource = box_items,
                    ItemTemplate = new DataTemplate(typeof(TextOnlyCell))
                };
                optionsPopup.ItemSelected += async (sender, e) =>
                {
                    var answer = e.Content as SelectableIdItem;
                    // The choice is identified by comparing its title with the localized strings,
                    // so the titles added above must stay distinct.
                    if (answer.Title == Strings.popup_pat_info)
                    {
                        var list = new List<EntityListItem>();
                        // The "B" format writes the GUID inside braces. A one-item list with index
                        // 0 opens that single patient's profile.
                        list.Add(new EntityListItem { ID = pat_id.ToString("B"), Name = pat_name });
                        ProfileNavigator.NavigateToEntity(Navigation, list, 0, enumEntityType.Patient);
                    }
                    else if (answer.Title == Strings.popup_update_gps)
                    {
                        await Navigation.PushAsyncSingle(new PatientGpsUpdatePage(vm, entry));
                    }
                    else if (answer.Title == Strings.popup_update_lightbar)
                    {	
						var update_gps = new GPSLightBarUpdatePage(vm, entry, false);
						// Once the light bar update succeeds, the update page is popped, which
						// returns to this page.
						update_gps.SuccessfullyUpdated += (s, args) =>
						{
							Navigation.PopAsync();
						};
						await Navigation.PushAsyncSingle(update_gps);	
                    }

                    // Runs after any choice, including after the awaited navigation, so the popup
                    // is dismissed whichever option was taken.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.DismissLayout();
                };

                // The background gesture is enabled for this popup, unlike the location chooser.
                PopupLayout.EnableBackgroundGesture = true;
                PopupLayout.ShowPopup(optionsPopup);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The hamburger menu's swipe gesture stays off while this page is shown. OnExit turns
            // it back on.
            HamburgerMenu.mdp.IsGestureEnabled = false;
        }

        /// <summary>
        /// Also called by the light bar button before this page is replaced. It stops message
        /// delivery so the page no longer reacts to resume, pause or presses.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            vm.AppSleep();
            HamburgerMenu.mdp.IsGestureEnabled = true;

            MessagingCenter.Unsubscribe<string, string>(this, "OnResume");
            MessagingCenter.Unsubscribe<string, string>(this, "OnPause");
            MessagingCenter.Unsubscribe<string, GpsAppointmentItem>(this, "GpsLongPress");
            MessagingCenter.Unsubscribe<string, GpsAppointmentItem>(this, "GpsShortPress");
        }

        /// <summary>
        /// On iOS the carousel is hidden during the layout pass and shown again after a short
        /// delay. Because the method is async void, the override returns before the carousel is
        /// visible again.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                carousel_view.IsVisible = false;
            }

            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == Device.iOS)
            {
                //wait for render 
                await Task.Delay(10);
                carousel_view.IsVisible = true;
            }
        }

        #region Private Methods 

        void SetupLayout()
        {
            header = BuildHeader();

            tabs = new TabContainer
            {
                BackgroundColor = Color.FromHex(Colors.primary)
            };

            // The tab strip can be wider than the screen, so it sits in a horizontal ScrollView
            // that the selection handlers scroll.
            tab_scroll = new ScrollView
            {
                Padding = 0,
                Margin = 0,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                BackgroundColor = Color.FromHex(Colors.primary),
                Orientation = ScrollOrientation.Horizontal,
                Content = tabs
            };

            carousel_view = new CarouselView
            {
                Position = 0,
                AnimateTransition = true,
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(GPSContentView))

            };
            // The carousel pages come from the view model's CarouselItems property, and each page
            // is rendered with GPSContentView.
            carousel_view.SetBinding(global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl.ItemsSourceProperty, "CarouselItems");

            // A swipe updates the highlighted tab and tells the view model which status is current
            // before the strip is scrolled.
            carousel_view.PositionSelected += async (sender, e) =>
            {
                var pos = e.NewValue;
                tabs.PageSelected = pos;
                vm.StatusSelected(pos);

                //wait for render 
                await Task.Delay(500);

                //scroll it into view if needed 
                var scroll_x = tab_scroll.ScrollX;

                var selected_x = tabs.GetSelectedTabXLocation();
                // This check also uses the tab's width, so a tab that is only partly cut off on
                // the right scrolls too. For example, with ScrollX 100 and a page width of 360, a
                // tab at 400 that is 80 wide ends at 480, past 460, so the strip scrolls to 400.
                if (selected_x < scroll_x || ((selected_x + tabs.GetTabWidth()) > (scroll_x + App.PageWidth)))
                {
                    tab_scroll.ScrollToAsync(selected_x, 0, true);
                }
            };

            tabs.TabSelected += (sender, e) =>
            {
                // TabContainer sends the tapped tab's index and has already selected it.
                carousel_view.Position = (int)e.Content;
                // Unlike the swipe handler, this reads the tab position straight away with no
                // render delay.
                var tab_x = tabs.GetSelectedTabXLocation();

                //scroll it into view if needed 
                var scroll_x = tab_scroll.ScrollX;
                if (tab_x < scroll_x || ((tab_x + tabs.GetTabWidth()) > (scroll_x + App.PageWidth)))
                {
                    tab_scroll.ScrollToAsync(tab_x, 0, true);
                }
            };

            StackLayout parent = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { tab_scroll, carousel_view }
            };

            // The tab strip and carousel are placed inside the base page's ActivityIndicator
            // container. The header is stacked above it and is not wrapped.
            ActivityIndicator.Content = parent;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

            var sl = new StackLayout
            {
                Spacing = 0,
                Children =  { header, ActivityIndicator }
            };

            this.Content = sl;
        }

        /// <summary>
        /// Builds the 55-unit top bar. From left to right it holds the menu icon, the title, the
        /// location initial, the light bar button and the settings button.
        /// </summary>
        AbsoluteLayout BuildHeader()
        {
            var absolute_layout = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };

            var image = new Image { Source = "hamburger_icon.png", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            var image_layout = new ContentView { HeightRequest = 55, WidthRequest = 55, Content = image };

            image_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Tapping the icon opens the master-detail menu.
                    HamburgerMenu.mdp.IsPresented = true;
                })
            });

            var label = new Label { Text = Strings.label_patient_gps, TextColor = Color.White, FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand };

            //light bar button 

            var loc_icon = new NControl.Controls.SvgImage { SvgAssemblyType = typeof(ResourceLoader), SvgResource = typeof(ResourceLoader).Namespace + ".lightbar.svg", ColorMapping = "#000000=#FFFFFF" };

            // The SVG's black is drawn as white so the icon shows on the primary-coloured bar.
            loc_icon.HeightRequest = 30;
            loc_icon.WidthRequest = 30;
            loc_icon.HorizontalOptions = LayoutOptions.Center;
            loc_icon.VerticalOptions = LayoutOptions.Center;

            var light_layout = new ContentView { HeightRequest = 50, WidthRequest = 50, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End, Content = loc_icon };
            light_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Taps are ignored while the view model reports busy content.
                    if (!vm.IsContentBusy)
                    {
                        // This page is about to be dropped as the navigation root, so it is shut
                        // down first. That stops message delivery and puts the view model to
                        // sleep.
                        OnExit();
                        //sets up shared data
                        var data = vm.GetSharedData();

                        // The light bar page is built from the view model's shared data and
                        // becomes the new root of the menu's detail navigation.
                        App.NavigationPage = new NavigationPage(await BuildPage<LightBarPage>(data));
                        HamburgerMenu.mdp.Detail = App.NavigationPage;
                    }
                })
            });

            var hl_initial = new HighlightedInitialView { HeightRequest = 30, WidthRequest = 30, HorizontalOptions = LayoutOptions.Center };
            // These properties are read from the view model to show the current location's initial
            // and colours.
            hl_initial.BindingContext = vm;
            hl_initial.SetBinding(HighlightedInitialView.TextProperty, "LocationInitial");
            hl_initial.SetBinding(HighlightedInitialView.TextColorProperty, "LocationInitialColor");
            hl_initial.SetBinding(HighlightedInitialView.HighlightColorProperty, "LocationHeaderColor");
            hl_initial.SetBinding(HighlightedInitialView.StrokeColorProperty, "LocationStrokeColor");

            var hl_layout = new ContentView { HeightRequest = 50, WidthRequest = 50, HorizontalOptions = LayoutOptions.End, Content = hl_initial };
            // The location button appears only when ShowLocBtn is true.
            hl_layout.SetBinding(IsVisibleProperty, "ShowLocBtn");
            hl_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!vm.IsContentBusy)
                    {
                        // Opens the same location chooser as the LocationsLoaded handler, with the
                        // same selection behaviour.
                        var loc = new ChooseLocationPopup(vm.LocationList);
                        loc.ItemSelected += (object sender, global::MineVik.MobileShared.ContentEventArgs args) =>
                        {
                            PopupLayout.DismissLayout();

                            vm.LocationSelected((args.Content as Location).ID);
                        };

                        PopupLayout.SizeChanged += loc.PageSizeChanged;
                        PopupLayout.EnableBackgroundGesture = false;
                        PopupLayout.ShowPopup(loc);
                    }
                })
            });

            //settings button
            var settings_view = new Image { Source = "ic_settings_white.png", WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            var settings_layout = new ContentView { HeightRequest = 50, WidthRequest = 50, Content = settings_view, HorizontalOptions = LayoutOptions.End };
            settings_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (!vm.IsContentBusy)
                    {
                        // The settings page is shown modally. Saving refreshes the appointment
                        // items before closing it, while cancelling only closes it.
                        var page = await BuildPage<GpsSettingsPage>();
                        page.Saved += (s, args) =>
                        {
                            vm.RefreshApptsItems();
                            Navigation.PopModalAsync();
                        };
                        page.Cancelled += new EventHandler<EventArgs>((s, args) =>
                        {
                            Navigation.PopModalAsync();
                        });
                        await Navigation.PushModalAsyncSingle(page);
                    }
                })
            });


            var top_parent = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                Children = { image_layout, label, hl_layout, light_layout, settings_layout }
            };

            // AbsoluteLayoutFlags.All makes the rectangle proportional, so (0, 0, 1, 1) stretches
            // the row across the whole header.
            absolute_layout.Children.Add(top_parent, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            return absolute_layout;
        }

        #endregion Private Methods
    }
}
