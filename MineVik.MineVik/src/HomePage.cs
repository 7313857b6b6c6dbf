/*
 * Builds a home screen of tappable cards, each of which navigates to another page, and shows only
 * the cards that the view model lists. The constructor creates a HomeViewModel and subscribes to
 * its RefreshCards event before SetupLayout executes RefreshCommand. When the event fires,
 * CreateCards rebuilds every card and an empty `_layout`. The cards named in the event content are
 * then added in order on the main thread, and the result is placed in a ScrollView inside
 * ActivityIndicator. Each appearance runs a one-time fingerprint question when biometrics are
 * available, and then the notification-permission flow, which is itself guarded by a stored flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Settings;

using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.VoiceCommand.DataModel.Core;
using MineVik.VoiceCommand.DataModel;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MineVik
{
    public class HomePage : BaseContentPage
    {
        // Cards
        private Card _patient_card;
        /// <summary>
        /// Each card field is reassigned on every CreateCards call. A card placed on screen is
        /// therefore always one from the latest refresh.
        /// </summary>
        private Card _billingparty_card;
        private Card _doctor_card;
        private Card _schedule_card;
        private Card _questionnaire_card;
        private Card _aquarium_card;
        private Card _carecalls_card;
        private Card _tximage_capture_card;
        private Card _capture_signature_card;
        private Card _voice_command_card;

        /// <summary>
        /// Replaced with a new, empty StackLayout at the end of each CreateCards call. Only the
        /// RefreshCards handler adds children to it, so cards from an earlier refresh are dropped
        /// rather than duplicated.
        /// </summary>
        private StackLayout _layout;
        /// <summary>
        /// The same instance becomes the BindingContext. The voice command handler reaches it by
        /// casting BindingContext back to HomeViewModel, so replacing BindingContext with another
        /// type would break that cast.
        /// </summary>
        private HomeViewModel vm;
        
        
        /// <summary>
        /// The RefreshCards subscription is attached before SetupLayout runs RefreshCommand. If the
        /// view model raised the event synchronously during that command, a later subscription
        /// would miss the first card list.
        /// </summary>
        public HomePage() : base()
        {
            this.Title = global::MineVik.MineVik.Resources.Strings.title_home;
            vm = new HomeViewModel();
            // CreateCards and the menu refresh run on whichever thread raised the event. Only the
            // layout mutation and the Content swap are marshalled to the main thread, after fresh
            // cards and an empty `_layout` already exist.
            vm.RefreshCards += (sender, e) => {
                CreateCards();
                HamburgerMenu.mdp.RefreshMenu();
                Device.BeginInvokeOnMainThread(() => {
                    // The event content must be an ObservableCollection of enumHomePageItem, or
                    // the cast throws. The order of the items is the top-to-bottom order of the
                    // cards, and a value with no case below adds nothing.
                    foreach (enumHomePageItem item in (ObservableCollection<enumHomePageItem>)e.Content)
                    {
                        switch(item)
                        {
                            case enumHomePageItem.Patient:
                                _layout.Children.Add(_patient_card); break;
                            case enumHomePageItem.BillingParty:
                                _layout.Children.Add(_billingparty_card); break;
                            case enumHomePageItem.Doctor:
                                _layout.Children.Add(_doctor_card); break;
                            case enumHomePageItem.Schedule:
                                _layout.Children.Add(_schedule_card); break;
                            case enumHomePageItem.Questionnaire:
                                _layout.Children.Add(_questionnaire_card); break;
                            case enumHomePageItem.Aquarium:
                                _layout.Children.Add(_aquarium_card); break;
                            case enumHomePageItem.CareCalls:
                                _layout.Children.Add(_carecalls_card); break;
                            case enumHomePageItem.TxCardImageCapture:
                                _layout.Children.Add(_tximage_capture_card); break;
                            case enumHomePageItem.CaptureSignature:
                                _layout.Children.Add(_capture_signature_card); break;
                        }
                    }
                    // The rebuilt layout is wrapped in a new ScrollView on every refresh,
                    // replacing the previous one inside ActivityIndicator. The page Content is
                    // then pointed at ActivityIndicator again.
                    ActivityIndicator.Content = new Xamarin.Forms.ScrollView {
                        Content = _layout
                    };
                    Content = ActivityIndicator;
                });
            };
            this.BindingContext = vm;
               
            SetupLayout();
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be popped that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed ()
        {
            return true;
        }
        private void SetupLayout()
        {
            // Adds a 25x25 settings image to the navigation bar. Tapping it raises
            // NavBarItemClicked, handled just below.
            SetNavBarItem(new Xamarin.Forms.Image
            {
                Source = "ic_settings_white.png",
                HeightRequest = 25,
                WidthRequest = 25
            });
            // The settings icon opens ConfigHomePage modally. Both Saved and Cancelled close it, and
            // nothing on this page is refreshed afterwards.
            NavBarItemClicked += async (object sender, EventArgs e) =>
            {
                ConfigHomePage page = new ConfigHomePage();
                page.Saved += (s, args) => {
                    Navigation.PopModalAsync();
                };
                page.Cancelled += (s, args) => Navigation.PopModalAsync();
                await Navigation.PushModalAsyncSingle(page, true);
            };
            // Executed once from the constructor. The cards appear only after the view model
            // answers by raising RefreshCards.
            vm.RefreshCommand.Execute(null);

        }
        /// <summary>
        /// Unsubscribes itself together with the popup's size handler. One ShowMenu call therefore
        /// gets at most one background-exit cleanup.
        /// </summary>
        void PopupBGExit(object sender, EventArgs args)
        {
            this.SizeChanged -= PopupLayout.Popup.PageSizeChanged;
            PopupLayout.BackgroundExit -= PopupBGExit;
        }
        private void ShowMenu(object sender, EventArgs e)
        {
            // The popup is sized once here. The SizeChanged lambda then re-adjusts it on each
            // later page resize, and enabling the background gesture lets a tap outside the popup
            // raise BackgroundExit.
            MenuPopup popup = new MenuPopup();
            popup.SetSize();
            this.SizeChanged += (s, args) => {
                popup.AdjustDimensions();
            };
            PopupLayout.EnableBackgroundGesture = true;
            PopupLayout.BackgroundExit += PopupBGExit;
            PopupLayout.ShowPopup(popup);
        }
        /// <summary>
        /// Closes the open popup before asking the view model to refresh.
        /// </summary>
        private void DoliClicked()
        {
            PopupLayout.DismissLayout();
            vm.RefreshDoli();
        }
        /// <summary>
        /// Same modal flow as the settings icon, except that Saved re-executes RefreshCommand
        /// before popping. A saved change in ConfigHomePage is thereby reflected in the cards.
        /// Because the method is async void, a caller cannot await it or observe its exceptions.
        /// </summary>
        private async void ConfigClicked()
        {
            PopupLayout.DismissLayout();

            ConfigHomePage page = await BuildPage<ConfigHomePage>();
            page.Saved += (s, args) => {
                vm.RefreshCommand.Execute(null);
                Navigation.PopModalAsync();
            };
            page.Cancelled += (s, args) => Navigation.PopModalAsync();
            await Navigation.PushModalAsyncSingle(page, true);
        }
        /// <summary>
        /// Runs on every appearance of the page. The stored flags below keep the fingerprint
        /// question and the push registration flow from repeating.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Check for fingerprint settings
            var biometric = DependencyService.Get<IBiometrics>();
            // Requires an IBiometrics implementation to be registered with DependencyService,
            // because the result of Get is used without a null check. When biometrics are
            // unavailable, the flow goes straight to the notification prompt.
            if(biometric.IsAvailable())
            {
                OceanFileCache cache = Program.GetOceanCache();
                Server server = Program.GetActiveServer();
                // The flag key combines the active server's ActivationKey with a fixed suffix, so
                // the question is asked once per activation key. The flag is written before the
                // popup is shown, so reappearing before the user answers does not ask again.
                if (!cache.GetTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Application, server.ActivationKey + "FirstPasscode"))
                {
                    cache.SetTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Application, server.ActivationKey + "FirstPasscode", true);

                    // Both answers store the fingerprint setting, restore the background gesture,
                    // close the popup and continue to the notification prompt. Either way, that
                    // prompt follows only after a choice is made.
                    YesNoPopup popup = new YesNoPopup();
                    popup.SetMessage(MineVik.Resources.Strings.fingerprints_confirm);
                    popup.SelectionConfirmed += (object s, EventArgs args) => {
                        Program.SetFingerprintEnabledSetting(true);
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.DismissLayout();
                        PromptForNotificationPermission();
                    };
                    popup.SelectionCancelled += (object s, EventArgs args) => {
                        Program.SetFingerprintEnabledSetting(false);
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.DismissLayout();
                        PromptForNotificationPermission();
                    };
                    // The background gesture is turned off while this popup is open, so tapping
                    // outside cannot close it without an answer.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(popup);
                }
                else
                {
                    PromptForNotificationPermission();
                }
            }
            else
            {
                PromptForNotificationPermission();
            }
        }
        /// <summary>
        /// The RegisteredForPush setting is saved as true before any dialog or registration. The
        /// whole body therefore runs once for as long as that setting stays true, whatever the user
        /// answers. On platforms other than iOS and Android, only the flag is set.
        /// </summary>
        public async void PromptForNotificationPermission()
        {
            if (!DependencyService.Get<IAppSettings>().GetSetting<bool>("RegisteredForPush"))
            {
                DependencyService.Get<IAppSettings>().SaveSetting(true, "RegisteredForPush");

                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the app's own pre-prompt appears only the first time, and that fact
                    // is recorded at once. Accepting it records ShownPushNotificationDialog and
                    // registers for push. Declining it registers nothing.
                    if (Program.GetShownPreConfirmationDialogSetting() == false)
                    {
                        Program.SetShownPreConfirmationDialogSetting(true);

                        if (await DisplayAlert(MineVik.Resources.Strings.push_preprompt_title_ios,
                                               MineVik.Resources.Strings.push_preprompt_message_ios,
                                               MineVik.Resources.Strings.preprompt_give,
                                               MineVik.Resources.Strings.preprompt_deny) == true)
                        {
                            Program.SetShownPushNotificationDialogSetting(true);

                            // Register runs on a thread-pool thread via Task.Run and is awaited,
                            // so the UI thread is not blocked while the platform registration
                            // runs.
                            await Task.Run(() =>
                            {
                                DependencyService.Get<IPushNotifications>().Register(); // <-- this is our custom interface that will be registered and called into each device (e.g. Android, iOS)
                            });

                        }
                    }
                    else
                    {
                        // Reached when the pre-prompt was already shown earlier. Registration
                        // happens only if the user accepted at that time.
                        if (Program.GetShownPushNotificationDialogSetting() == true)
                        {
                            await Task.Run(() =>
                            {
                                DependencyService.Get<IPushNotifications>().Register(); // <-- this is our custom interface that will be registered and called into each device (e.g. Android, iOS)
                            });
                        }
                    }
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    // Android shows no pre-prompt. On the first pass it stores
                    // PushNotificationsEnabled as true, and registration follows unconditionally
                    // in this branch.
                    if (Program.GetShownPreConfirmationDialogSetting() == false)
                    {
                        Program.SetShownPreConfirmationDialogSetting(true);

                        // Auto default to ON since Android does not provide a confirmation dialog
                        DependencyService.Get<IAppSettings>().SaveSetting(true, "PushNotificationsEnabled");
                    }

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IPushNotifications>().Register(); // <-- this is our custom interface that will be registered and called into each device (e.g. Android, iOS)
                    });
                }
            }
        }
        /// <summary>
        /// Builds ten cards from scratch on every call, each with a new TapGestureRecognizer
        /// attached to its inner horizontal StackLayout rather than to the Card. Every card uses a
        /// 56x56 icon, a bold 24-point black label and a Card of height 100 with corner radius 0.
        /// The method finishes by replacing `_layout` with an empty vertical StackLayout, and the
        /// caller fills it afterwards.
        /// </summary>
        private void CreateCards()
        {
            // Create Cards
            var patient_tgr = new TapGestureRecognizer();
            // Each tap handler passes this page's Navigation and the target page type to
            // NavigateToPage.
            patient_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SearchPatientsPage));
            };
            var billingparty_tgr = new TapGestureRecognizer();
            billingparty_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SearchBillingPartiesPage));
            };
            var doctor_tgr = new TapGestureRecognizer();
            doctor_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SearchDoctorsPage));
            };
            var schedule_tgr = new TapGestureRecognizer();
            schedule_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SchedulePage));
            };
            var questionnaire_tgr = new TapGestureRecognizer();
            questionnaire_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SearchQPatientsPage));
            };
            var aquarium_tgr = new TapGestureRecognizer();
            aquarium_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(AquariumPage));
            };
            var carecalls_tgr = new TapGestureRecognizer();
            carecalls_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(CareCallsPage));
            };
            var tximage_capture_tgr = new TapGestureRecognizer();
            // The handler is async so it can await the camera and external storage permission
            // check. When the check returns false, the tap does nothing.
            tximage_capture_tgr.Tapped += async (s, e) => {
                if (await App.Current.CheckCameraExternalStoragePermissions())
                {
                    NavigateToPage(this.Navigation, typeof(TreatmentCardImageCapturePage));
                }
            };
            var capture_signature_tgr = new TapGestureRecognizer();
            capture_signature_tgr.Tapped += (s, e) => {
                NavigateToPage(this.Navigation, typeof(CaptureSignaturePage));
            };
            var voice_command_tgr = new TapGestureRecognizer();
            // Sets the page busy message, then starts device voice capture with two callbacks. The
            // first updates the prompt text with the partial result appended. The second handles
            // the final result.
            voice_command_tgr.Tapped += (s, e) => {
                ((HomeViewModel)BindingContext).IsPageBusy = true;
                ((HomeViewModel)BindingContext).PageIndicatorMessage = MineVik.Resources.Strings.speak_to_me;
                // Start listening process
                DependencyService.Get<global::MineVik.MobileShared.Interfaces.IDeviceHelper>().StartVoiceCommand(new OceanAsyncCallback<string>(result =>
                {
                    ((HomeViewModel)BindingContext).PageIndicatorMessage = MineVik.Resources.Strings.speak_to_me + result.Result;
                }),
                new OceanAsyncCallback<string>(result =>
                {
                    // A null result, a null text or an empty text falls through to the busy reset
                    // below. Any non-empty text returns early instead.
                    if (result != null && result.Result != null && result.Result.Length > 0)
                    {
                        ((HomeViewModel)BindingContext).PageIndicatorMessage = MineVik.Resources.Strings.sending_command;
                        // The command is classified by its text. Text starting with CHAIR in any
                        // letter case becomes a ChairTiming command, and any other text becomes a
                        // Times command holding the full text.
                        global::MineVik.VoiceCommand.DataModel.VoiceCommand command = new global::MineVik.VoiceCommand.DataModel.VoiceCommand();
                        // ToUpper is used only for the prefix test. Substring(5) is taken from the
                        // original text, so "Chair 4" gives the parameters " 4", leading space
                        // kept.
                        if (result.Result.ToUpper().StartsWith("CHAIR"))
                        {
                            command.CommandType = enumVoiceCommandType.ChairTiming;
                            command.Parameters = result.Result.Substring(5);
                        }
                        else
                        {
                            command.CommandType = enumVoiceCommandType.Times;
                            command.Parameters = result.Result;
                        }
                        // Because of this return, the IsPageBusy reset below runs only on the
                        // empty-result path.
                        return;
                    }
                    // Resume normal function
                    ((HomeViewModel)BindingContext).IsPageBusy = false;
                }));
            };

            // --------------------------------------------------------------------

            var patient_icon = new Xamarin.Forms.Image
            {
                Source = "patients_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            // Patient and billing party labels sit above a search bar. The later cards without a
            // search bar center their label vertically instead.
            var patient_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.patients,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            // The search bar acts as a link. Focusing it navigates to the patient search page
            // instead of accepting typed input here.
            var patient_searchBar = new BaseSearchBar
            {
                Placeholder = MineVik.Resources.Strings.ph_search_patients,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The bar is disabled on focus so it cannot raise another focus-driven navigation.
            // Nothing re-enables it, so it stays disabled until CreateCards builds a new one.
            patient_searchBar.Focused += (s, e) => {
                patient_searchBar.IsEnabled = false;
                NavigateToPage(this.Navigation, typeof(SearchPatientsPage));
            };
            // Device.OnPlatform takes values in iOS, Android, Windows Phone order. The
            // label-to-search-bar spacing is therefore 5 on iOS and 0 elsewhere.
            var patient_inner_stack_view = new StackLayout
            {
                Spacing = Device.OnPlatform<int>(5, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    patient_label,patient_searchBar
                }
            };
            // The top padding comes from Device.OnPlatform: 10 on iOS, 5 on Android and 0 on
            // Windows Phone. Left, right and bottom stay 10, 20 and 10.
            var patient_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 5, 0), 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    patient_icon, patient_inner_stack_view
                }
            };
            // The tap recognizer is attached to the whole horizontal row, so tapping the icon or
            // the label navigates just like the search bar does.
            patient_stack_view.GestureRecognizers.Add(patient_tgr);
            _patient_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = patient_stack_view
            };

            // Billing Party
            var billingparty_icon = new Xamarin.Forms.Image
            {
                Source = "billingparty_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var billingparty_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.billingparties,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            // Mirrors the patient search bar. Focusing disables it and opens
            // SearchBillingPartiesPage.
            var billingparty_searchBar = new BaseSearchBar
            {
                Placeholder = MineVik.Resources.Strings.ph_search_billing_parties,
                Margin = new Thickness(0, 10, 0, 0)
            };
            billingparty_searchBar.Focused += (s, e) => {
                billingparty_searchBar.IsEnabled = false;
                NavigateToPage(this.Navigation, typeof(SearchBillingPartiesPage));
            };
            var billingparty_inner_stack_view = new StackLayout
            {
                Spacing = Device.OnPlatform<int>(5, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    billingparty_label,billingparty_searchBar
                }
            };
            var billingparty_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 5, 0), 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    billingparty_icon, billingparty_inner_stack_view
                }
            };
            billingparty_stack_view.GestureRecognizers.Add(billingparty_tgr);
            _billingparty_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = billingparty_stack_view
            };

            // Doctors
            var doctor_icon = new Xamarin.Forms.Image
            {
                Source = "doctors_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var doctor_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.doctors,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            var doctor_searchBar = new BaseSearchBar
            {
                Placeholder = MineVik.Resources.Strings.ph_search_doctors,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // This focus handler only navigates and leaves the bar enabled. Unlike the patient and
            // billing party bars, it can raise navigation again on a later focus.
            doctor_searchBar.Focused += (s, e) => {
                NavigateToPage(this.Navigation, typeof(SearchDoctorsPage));
            };
            var doctor_inner_stack_view = new StackLayout
            {
                Spacing = Device.OnPlatform<int>(5, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    doctor_label,doctor_searchBar
                }
            };
            var doctor_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 5, 0), 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    doctor_icon, doctor_inner_stack_view
                }
            };
            doctor_stack_view.GestureRecognizers.Add(doctor_tgr);
            _doctor_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = doctor_stack_view
            };

            // Schedule
            var schedule_icon = new Xamarin.Forms.Image
            {
                Source = "schedule_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var schedule_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.schedule,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Icon-and-label cards use a top padding of 10 on iOS and 0 elsewhere. VerticalOptions
            // is set to FillAndExpand so the centered label fills the row height.
            var schedule_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    schedule_icon, schedule_label
                }
            };
            // The schedule card's recognizer opens SchedulePage.
            schedule_stack_view.GestureRecognizers.Add(schedule_tgr);
            _schedule_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = schedule_stack_view
            };

            // Questionnaires
            var pqa_icon = new Xamarin.Forms.Image
            {
                Source = "questionnaire_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            // The questionnaire card's views use the pqa prefix. Its tap recognizer opens
            // SearchQPatientsPage.
            var pqa_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.questionnaire,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var pqa_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    pqa_icon, pqa_label
                }
            };
            // The recognizer named questionnaire_tgr is attached to the pqa row.
            pqa_stack_view.GestureRecognizers.Add(questionnaire_tgr);
            _questionnaire_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = pqa_stack_view
            };

            // Aquarium
            var aquarium_icon = new Xamarin.Forms.Image
            {
                Source = "aquarium_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var aquarium_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.aquarium,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var aquarium_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    aquarium_icon, aquarium_label
                }
            };
            // The aquarium row opens AquariumPage when tapped.
            aquarium_stack_view.GestureRecognizers.Add(aquarium_tgr);
            _aquarium_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = aquarium_stack_view
            };

            // Care Calls
            var care_calls_icon = new Xamarin.Forms.Image
            {
                Source = "carecalls_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var care_calls_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.care_calls,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var care_calls_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    care_calls_icon, care_calls_label
                }
            };
            // The care calls row opens CareCallsPage when tapped.
            care_calls_stack_view.GestureRecognizers.Add(carecalls_tgr);
            _carecalls_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = care_calls_stack_view
            };

            // TxCard Image Capture
            var tximage_capture_icon = new Xamarin.Forms.Image
            {
                Source = "txcard_capture_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var tximage_capture_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.txcard_image_capture,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var tximage_capture_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    tximage_capture_icon, tximage_capture_label
                }
            };
            // This row's recognizer is the async handler that checks camera and storage
            // permissions before navigating.
            tximage_capture_stack_view.GestureRecognizers.Add(tximage_capture_tgr);
            _tximage_capture_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = tximage_capture_stack_view
            };

            // Capture signature
            var capture_signature_icon = new Xamarin.Forms.Image
            {
                Source = "signature_capture_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var capture_signature_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.capture_signature,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var capture_signature_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    capture_signature_icon, capture_signature_label
                }
            };
            // The signature row opens CaptureSignaturePage when tapped.
            capture_signature_stack_view.GestureRecognizers.Add(capture_signature_tgr);
            _capture_signature_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = capture_signature_stack_view
            };

            // Voice command
            var voice_command_icon = new Xamarin.Forms.Image
            {
                Source = "voice_command_icon.png",
                HeightRequest = 56,
                WidthRequest = 56
            };
            var voice_command_label = new Xamarin.Forms.Label
            {
                Text = MineVik.Resources.Strings.voice_command,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center
            };
            var voice_command_stack_view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 20, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    voice_command_icon, voice_command_label
                }
            };
            // The voice command row gets the recognizer that starts voice capture. It does not
            // navigate to another page.
            voice_command_stack_view.GestureRecognizers.Add(voice_command_tgr);
            _voice_command_card = new global::MineVik.MobileShared.Views.Card
            {
                HeightRequest = 100,
                CornerRadius = 0,
                Content = voice_command_stack_view
            };

            // Assign Layout
            _layout = new StackLayout
            {
                Spacing = 5,
                Padding = new Thickness(10, 10, 10, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }
    }                                         
}
