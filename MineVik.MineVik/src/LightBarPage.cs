/*
 * Shows the light-bar chairs for a chosen location and routes touches on them to patient, update
 * and GPS pages. The constructor creates the view model, subscribes to its events and builds the
 * layout; the events later fill the chair views on the main thread. CreateChairs fills a single
 * stacked column and CreateColumnChairs fills a two-column grid; each clears both containers so
 * only one arrangement holds views. App resume and pause messages are forwarded to the view model
 * until OnExit stops the updates and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Locations;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Effects;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.ViewTemplates;
using MineVik.MobileShared.Views;
using MineVik.MineVik.Views.Popups;
using Xamarin.Forms;

using Resource = MineVik.MineVik.Resources;

namespace MineVik.MineVik {
    public class LightBarPage : BaseContentPage {
        LightBarViewModel vm;

        AbsoluteLayout header;
        StackLayout chair_layout;
        Grid chair_grid_layout;
        ScrollView scroll_view;

        /// <summary>
        /// Delegates to the main constructor with no shared GPS data.
        /// </summary>
        public LightBarPage() : this(null) {

        }

        /// <summary>
        /// The view model is created before SetupLayout because BuildHeader binds the location
        /// initials to vm. The event handlers use chair_layout and chair_grid_layout, which are
        /// only assigned by SetupLayout at the end of this constructor.
        /// </summary>
        public LightBarPage(LightBarGpsDataShare shared_data = null) {

            Title = Resource.Strings.label_light_bar;

            HideNavBar = true;
            vm = new LightBarViewModel(shared_data);
            BindingContext = vm;

            // When the view model has loaded locations, a location picker opens with the
            // background gesture turned off. Picking an entry closes the popup and passes that
            // location's ID back to the view model.
            vm.LocationsLoaded += (sender, e) => Device.BeginInvokeOnMainThread(() => {
                var _popup = new ChooseLocationPopup(vm.LocationList);
                _popup.ItemSelected += (s, args) => {
                    PopupLayout.DismissLayout();
                    vm.LocationSelected(((Location)args.Content).ID);
                };

                PopupLayout.SizeChanged += _popup.PageSizeChanged;
                PopupLayout.EnableBackgroundGesture = false;
                PopupLayout.ShowPopup(_popup);

            });

            // Single-column arrangement: both containers and the grid's rows are cleared first, so
            // views from a previous build in either arrangement do not remain.
            vm.CreateChairs += (sender, e) => Device.BeginInvokeOnMainThread(() => {
                chair_layout.Children.Clear();
                chair_grid_layout.Children.Clear();
                chair_grid_layout.RowDefinitions.Clear();

                // e.Content must be a List<LightBarChairItem>; any other type makes this cast
                // throw InvalidCastException.
                foreach (var chair in (List<LightBarChairItem>)e.Content) {
                    var chair_item = new LightBarChairView();
                    // Each view binds to its own chair item, so later changes to that item's
                    // color, flashing or progress update the view without rebuilding it.
                    chair_item.BindingContext = chair;

                    chair_item.SetBinding(LightBarChairView.TextColorProperty, "TextColor");
                    chair_item.SetBinding(LightBarChairView.ChairColorProperty, "ChairColor");
                    chair_item.SetBinding(LightBarChairView.FlashingProperty, "Flashing");
                    chair_item.SetBinding(LightBarChairView.ProgressProperty, "Progress");

                    // The long-press command captures this iteration's chair and shows the options
                    // popup only when the chair is not empty.
                    chair_item.Effects.Add(new LongPressedEffect());
                    LongPressedEffect.SetCommand(chair_item, new Command(() => {
                        if (!chair.IsEmpty) {
                            ShowOptionsPopup(chair.PatientId, chair.PatientName, chair);
                        }
                    }));

                    // iOS opens the update page through a tap recognizer, and other platforms
                    // through ShortPressedEffect. Both push LightBarUpdatePage for this chair's
                    // Id, and both ignore empty chairs.
                    if (Device.RuntimePlatform == Device.iOS) {
                        chair_item.GestureRecognizers.Add(
                            new TapGestureRecognizer {
                                Command = new Command(async () => {
                                    if (!chair.IsEmpty) {
                                        await Navigation.PushAsyncSingle(new LightBarUpdatePage(vm, chair.Id), true);
                                    }
                                })
                            });
                    }
                    else {
                        chair_item.Effects.Add(new ShortPressedEffect());
                        ShortPressedEffect.SetCommand(chair_item, new Command(async () => {
                            if (!chair.IsEmpty) {
                                await Navigation.PushAsyncSingle(new LightBarUpdatePage(vm, chair.Id), true);
                            }
                        }));
                    }

                    chair_layout.Children.Add(chair_item);
                }
            });

            // Two-column arrangement: the grid gets ceil(count / 2) auto-height rows and is filled
            // down one column before moving to the next.
            vm.CreateColumnChairs += (sender, e) => Device.BeginInvokeOnMainThread(() => {
                chair_layout.Children.Clear();
                chair_grid_layout.Children.Clear();
                chair_grid_layout.RowDefinitions.Clear();

                var chairs = (List<LightBarChairItem>)e.Content;

                // The 2d divisor forces floating-point division, so 5 chairs give 3 rows rather
                // than 2. With 0 chairs this is 0, and no rows or views are added.
                var column_max = Math.Ceiling(chairs.Count / 2d);
                var current_column = 0;
                var current_row = 0;

                for (var x = 0; x < column_max; x++) {
                    chair_grid_layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                foreach (var chair in chairs) {
                    var chair_item = new LightBarChairView();
                    chair_item.BindingContext = chair;

                    chair_item.SetBinding(LightBarChairView.TextColorProperty, "TextColor");
                    chair_item.SetBinding(LightBarChairView.ChairColorProperty, "ChairColor");
                    chair_item.SetBinding(LightBarChairView.FlashingProperty, "Flashing");
                    chair_item.SetBinding(LightBarChairView.ProgressProperty, "Progress");

                    chair_item.Effects.Add(new LongPressedEffect());
                    LongPressedEffect.SetCommand(chair_item, new Command(() => {
                        if (!chair.IsEmpty) {
                            ShowOptionsPopup(chair.PatientId, chair.PatientName, chair);
                        }
                    }));

                    if (Device.RuntimePlatform == Device.iOS) {
                        chair_item.GestureRecognizers.Add(
                            new TapGestureRecognizer {
                                Command = new Command(async () => {
                                    if (!chair.IsEmpty) {
                                        await Navigation.PushAsyncSingle(new LightBarUpdatePage(vm, chair.Id), true);
                                    }
                                })
                            });
                    }
                    else {
                        chair_item.Effects.Add(new ShortPressedEffect());
                        ShortPressedEffect.SetCommand(chair_item, new Command(async () => {
                            if (!chair.IsEmpty) {
                                await Navigation.PushAsyncSingle(new LightBarUpdatePage(vm, chair.Id), true);
                            }
                        }));
                    }

                    // Once the row counter reaches column_max, placement moves to the next grid
                    // column and restarts at the top row.
                    if (current_column + 1 > column_max) {
                        ++current_row;
                        current_column = 0;
                    }

                    // Grid.Children.Add takes the column first and the row second, so current_row
                    // picks the column and current_column picks the row. With 5 chairs and
                    // column_max 3, chairs 0–2 fill column 0, rows 0–2, and chairs 3–4 fill column
                    // 1, rows 0–1.
                    chair_grid_layout.Children.Add(chair_item, current_row, current_column);

                    current_column++;
                }
            });

            // Resume and pause messages are sent with a string sender and a string argument. They
            // are forwarded to the view model until OnExit unsubscribes.
            MessagingCenter.Subscribe<string, string>(this, "OnResume", (sender, args) => {
                vm.AppResume();
            });
            MessagingCenter.Subscribe<string, string>(this, "OnPause", (sender, args) => {
                vm.AppSleep();
            });

            SetupLayout();
        }


        /// <summary>
        /// Opens the long-press options list for a chair, but only while no other popup is showing.
        /// </summary>
        public void ShowOptionsPopup(Guid pat_id, string pat_name, LightBarChairItem chair) {
            if (!PopupLayout.IsPopupActive) {
                var popup_items = new List<SelectableIdItem> {
                    new SelectableIdItem {Title = Resource.Strings.popup_pat_info},
                    new SelectableIdItem {Title = Resource.Strings.popup_update_lightbar }
                };
                // The GPS update entry appears only when the PatientGPS feature is supported and
                // the chair's appointment falls on today's local date. Times of day are ignored in
                // this comparison.
                if (Program.FeatureSupported(enumAppFeature.PatientGPS)) {
                    if (chair.AptDate.Date == DateTime.Now.Date) {
                        popup_items.Add(new SelectableIdItem { Title = Resource.Strings.popup_update_gps, });
                    }
                }

                var _popup = new BaseListPopup {
                    ItemsSource = popup_items,
                    ItemTemplate = new DataTemplate(typeof(TextOnlyCell)),
                };
                // The chosen entry is identified by comparing its title with the same resource
                // strings used to build the list.
                _popup.ItemSelected += async (sender, e) => {
                    var _item = (SelectableIdItem)e.Content;
                    if (_item.Title == Resource.Strings.popup_pat_info) {
                        List<EntityListItem> _list = new List<EntityListItem>();
                        // The "B" format writes the Guid inside braces, for example
                        // {00000000-0000-0000-0000-000000000000}.
                        _list.Add(new EntityListItem {
                            ID = pat_id.ToString("B"),
                            Name = pat_name
                        });

                        ProfileNavigator.NavigateToEntity(this.Navigation, _list, 0, enumEntityType.Patient, null);
                    }
                    else if (_item.Title == Resource.Strings.popup_update_lightbar) {
                        await Navigation.PushAsyncSingle(new LightBarUpdatePage(vm, chair.Id), true);
                    }
                    else if (_item.Title == Resource.Strings.popup_update_gps) {
                        await Navigation.PushAsyncSingle(new LightBarPatientGpsUpdatePage(vm, chair.AptId), true);
                    }
                    // The popup is closed only after the awaited navigation returns, and the
                    // background gesture is turned off again.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.DismissLayout();
                };

                // Unlike the location picker, this list can be dismissed with the background
                // gesture.
                PopupLayout.EnableBackgroundGesture = true;
                PopupLayout.ShowPopup(_popup);
            }
        }


        /// <summary>
        /// Stops view-model updates and removes both message subscriptions. The GPS button calls
        /// this before replacing the page, so the subscriptions do not outlive it.
        /// </summary>
        public override void OnExit() {
            base.OnExit();
            vm.AppSleep();
            MessagingCenter.Unsubscribe<string, string>(this, "OnResume");
            MessagingCenter.Unsubscribe<string, string>(this, "OnPause");
        }


        #region Setup Layout

        /// <summary>
        /// Builds the content: the header sits above the activity indicator, which wraps
        /// pull-to-refresh, a scroll view and a holder containing both chair containers. Only one
        /// container is filled at a time.
        /// </summary>
        void SetupLayout() {
            header = BuildHeader();
            chair_layout = new StackLayout {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Two equal star-width columns split the width evenly for the two-column arrangement.
            chair_grid_layout = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };

            var _holder = new StackLayout {
                Spacing = 0,
                Padding = 0,
                Children = {
                   chair_layout,
                   chair_grid_layout
                }
            };
            scroll_view = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = _holder
            };

            var _refresh = new RefreshView {
                Content = scroll_view,
            };
            // The spinner follows the view model's RefreshingChairs, and a pull gesture asks the
            // view model to reload the chairs.
            _refresh.SetBinding(RefreshView.IsRefreshingProperty, "RefreshingChairs");
            _refresh.Refreshing += (sender, args) => {
                vm.RefreshChairs();
            };

            // ActivityIndicator is a content holder on the base page; the refresh view becomes its
            // content so that it can be placed under the header.
            ActivityIndicator.Content = _refresh;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

            var _content = new StackLayout {
                Spacing = 0,
                Children = {
                    header,
                    ActivityIndicator
                }
            };

            Content = _content;
        }


        /// <summary>
        /// Builds the 55-unit primary-colored bar with the menu, title, location, GPS and settings
        /// controls laid out in one horizontal row.
        /// </summary>
        AbsoluteLayout BuildHeader() {

            var _absolute = new AbsoluteLayout {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Resource.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            var _hamburger = new ContentView {
                HeightRequest = 55,
                WidthRequest = 55,
                Content = new Image {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Source = "hamburger_icon.png",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            _hamburger.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(() => {
                        // Opens the side menu of the app's shared master-detail page.
                        HamburgerMenu.mdp.IsPresented = true;
                    })
                });

            var _title = new Label {
                Text = Resource.Strings.label_light_bar,
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var _initials = new HighlightedInitialView {
                HeightRequest = 30,
                WidthRequest = 30,
                BindingContext = vm,
                HorizontalOptions = LayoutOptions.Center
            };
            _initials.SetBinding(HighlightedInitialView.TextProperty, "LocationInitial");
            _initials.SetBinding(HighlightedInitialView.TextColorProperty, "LocationInitialColor");
            _initials.SetBinding(HighlightedInitialView.HighlightColorProperty, "LocationHeaderColor");
            _initials.SetBinding(HighlightedInitialView.StrokeColorProperty, "LocationStrokeColor");

            var _location = new ContentView {
                WidthRequest = 50,
                HeightRequest = 50,
                Content = _initials,
                HorizontalOptions = LayoutOptions.End
            };
            // The location button is shown only while ShowLocBtn is true. Taps are ignored while
            // the view model reports it is busy.
            _location.SetBinding(IsVisibleProperty, "ShowLocBtn");
            _location.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(() => {
                        if (!vm.IsContentBusy) {
                            var _popup = new ChooseLocationPopup(vm.LocationList);
                            _popup.ItemSelected += (s, args) => {
                                PopupLayout.DismissLayout();
                                vm.LocationSelected(((Location)args.Content).ID);
                            };

                            // Same picker flow as the LocationsLoaded handler, opened here on
                            // demand.
                            PopupLayout.SizeChanged += _popup.PageSizeChanged;
                            PopupLayout.EnableBackgroundGesture = false;
                            PopupLayout.ShowPopup(_popup);
                        }
                    })
                });

            // Visibility is decided once, when the header is built, from the PatientGPS feature
            // check.
            var _gps = new ContentView {
                WidthRequest = 50,
                HeightRequest = 50,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = Program.FeatureSupported(enumAppFeature.PatientGPS),
                Content = new Image {
                    Source = "gps_nav.png",
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            _gps.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(async () => {
                        if (!vm.IsContentBusy) {
                            // This page is shut down first, and its shared data is passed to a new
                            // PatientGPSPage. That page is wrapped in a fresh NavigationPage that
                            // replaces the shared menu's detail, instead of being pushed onto the
                            // current stack.
                            OnExit();
                            var _data = vm.GetSharedData();

                            App.NavigationPage = new NavigationPage(await BuildPage<PatientGPSPage>(_data));
                            HamburgerMenu.mdp.Detail = App.NavigationPage;
                        }
                    })
                });

            var _settings = new ContentView {
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                Content = new Image {
                    Source = "ic_settings_white.png",
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            _settings.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(async () => {
                        if (!vm.IsContentBusy) {
                            // Settings open on the current navigation stack and share this page's
                            // view model.
                            await Navigation.PushAsyncSingle(new LightBarSettingsPage(vm), true);
                        }
                    })
                });

            var _hor = new StackLayout {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                Children = {
                    _hamburger,
                    _title,
                    _location,
                    _gps,
                    _settings
                }
            };

            // With AbsoluteLayoutFlags.All the rectangle is proportional, so (0, 0, 1, 1)
            // stretches the row over the whole header.
            _absolute.Children.Add(_hor, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            return _absolute;
        }

        #endregion
    }
}
