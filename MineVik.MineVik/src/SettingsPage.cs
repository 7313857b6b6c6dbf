/*
 * Builds the settings screen as a TableView whose sections depend on the active server's name, the
 * enabled app features and the platform. Most cells act on their own, but the push notification
 * cell is held in push_cell so that its tap handler and the iOS message subscription can both
 * update its toggle. On Android the push flag is a stored app setting that each tap flips. On iOS
 * the toggle follows the push service, and the first tap goes through a pre-prompt. OnAppearing
 * subscribes to update messages on iOS and OnExit unsubscribes, so the two must stay paired.
 */
using System;
using System.Linq;
using MineVik.MineVik.ViewModels;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Security;
using Xamarin.Forms;
using System.Threading.Tasks;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
    public class SettingsPage : BaseContentPage
    {
        /// <summary>
        /// Kept as a field because the tap handler and the UpdatePushNotifications subscription
        /// both change its Toggle after layout.
        /// </summary>
        DetailSettingsToggleTableCell push_cell;

        public SettingsPage() : base()
        {
            Title = MineVik.Resources.Strings.title_settings;
            SetupLayout();
        }

        private void SetupLayout()
        {
            TableView table = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true
            };
            TableRoot root = new TableRoot();
            table.Root = root;

            // The check ignores case: a server named "Demo East" upper-cases to "DEMO EAST" and
            // gets the demo section.
            if (Program.GetActiveServer().Name.ToUpper().Contains("DEMO"))
            {
                TableSection demo_section = new TableSection(MineVik.Resources.Strings.ts_demo);
                root.Add(demo_section);

                //Demo Date
                demo_section.Add(new DemoDateCell(PopupLayout));

                //Demo Avoid Passcode
                demo_section.Add(new PasscodeGracePeriodCell());

                //Demo Aquarium
                if (Device.RuntimePlatform == "Android" &&
                    Program.FeatureSupported(enumAppFeature.Aquarium))
                {
                    // Added only when the platform is Android and the Aquarium feature is
                    // supported.
                    demo_section.Add(new AndroidAquariumGracePeriodCell());
                }
            }


            //Image Capture Section
            if (Program.FeatureSupported(enumAppFeature.EntityImages) ||
                Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture))
            {
                // Shown when either image feature is supported; both are not needed.
                root.Add(new TableSection(MineVik.Resources.Strings.ts_image_capture)
                {
                    new ImageSizeCell(),
                    new ImageQualityCell(),
                });
            }

            //General Section
            TableSection general_section = new TableSection(MineVik.Resources.Strings.ts_general);
            root.Add(general_section);

            //Phone Cell
            PhoneCallCell phone_cell = new PhoneCallCell();
            general_section.Add(phone_cell);

            //Server Cell
            ServerToggleCell server_cell = new ServerToggleCell();
            general_section.Add(server_cell);

            //Notification Settings
            bool push_enabled = false;
            // Initial toggle state. Android reads the stored PushNotificationsEnabled setting, and
            // every other platform asks the push service.
            if (Device.RuntimePlatform == "Android")
            {
                push_enabled = DependencyService.Get<MobileShared.Interfaces.IAppSettings>().GetSetting<bool>("PushNotificationsEnabled");
            }
            else
            {
                push_enabled = DependencyService.Get<MobileShared.Interfaces.IPushNotifications>().Enabled();
            }

            push_cell = new DetailSettingsToggleTableCell
            {
                Title = MineVik.Resources.Strings.push_notifications_cell_title,
                Description = MineVik.Resources.Strings.push_notifications_cell_desc,
                Toggle = push_enabled
            };
            general_section.Add(push_cell);
            push_cell.CellTapped += (sender, e) =>
            {
                if (Device.RuntimePlatform == "Android")
                {
                    // Reads the stored value again instead of using the toggle, then saves its
                    // negation and shows it, so each tap flips the stored setting.
                    bool enabled = DependencyService.Get<MobileShared.Interfaces.IAppSettings>().GetSetting<bool>("PushNotificationsEnabled");
                    DependencyService.Get<MobileShared.Interfaces.IAppSettings>().SaveSetting(!enabled, "PushNotificationsEnabled");
                    push_cell.Toggle = !enabled;
                }
                else
                {
                    // The pre-prompt appears until the dialog-shown setting is set, and only
                    // accepting sets it. Declining leaves it unset, so the next tap prompts again.
                    if (!Program.GetShownPushNotificationDialogSetting())
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            bool result = await DisplayAlert(MineVik.Resources.Strings.push_preprompt_title_ios,
                               MineVik.Resources.Strings.push_preprompt_message_ios,
                               MineVik.Resources.Strings.preprompt_give, MineVik.Resources.Strings.preprompt_deny);

                            if (result)
                            {
                                 // Registration runs on a background task that is not awaited, so
                                 // the dialog-shown setting is recorded without waiting for
                                 // registration to finish.
                                 var t = Task.Run(() => { 
                                        DependencyService.Get<MobileShared.Interfaces.IPushNotifications>().Register();
                                    });

                                Program.SetShownPushNotificationDialogSetting(true); 
                            }
                            else
                            {
                                // Declining puts the toggle back to off.
                                push_cell.Toggle = false;
                            }
                        });

                    }
                    else
                    {
                        // After the pre-prompt has been accepted, taps no longer flip anything.
                        // The cell is disabled, the toggle is set again from the push service's
                        // real state, and a permission popup is shown instead.
                        push_cell.DisableRecursive();
                        push_cell.Toggle = DependencyService.Get<MobileShared.Interfaces.IPushNotifications>().Enabled();

                        App.Current.DisplayPermissionDeniedPopup(MineVik.Resources.Strings.push_not_authorized_ios,
                                                                          MineVik.Resources.Strings.push_not_authorized_message_ios);
                    }
                }
            };

            //Build Cache Cell
            SettingsCell build_cache_cell = new SettingsCell
            {
                Title = MineVik.Resources.Strings.btn_clear_cache,
                Description = MineVik.Resources.Strings.desc_clear_cache
            };
            build_cache_cell.Tapped += (sender, e) =>
            {
                Program.GetOceanCache();
                Program.ClearTempCache();

                // The toast is centred horizontally at (page width minus toast width) / 2; a
                // 400-wide page and a 200-wide toast give 100. The vertical offset is a constant
                // worked out once, when the toast is shown.
                TextToast toast = new TextToast(MineVik.Resources.Strings.tm_cache_cleared);

                ToastLayout.ShowToast(
                    toast,
                    Constraint.RelativeToParent((p) => (this.Width - toast.Width) / 2.0),
                    Constraint.Constant((this.Height - toast.Height) / 2.0)
                );
            };
            general_section.Add(build_cache_cell);

            //Change Passcode Cell
            SettingsCell change_passcode_cell = new SettingsCell
            {
                Title = MineVik.Resources.Strings.btn_edit_passcode,
                Description = MineVik.Resources.Strings.desc_edit_passcode
            };
            change_passcode_cell.Tapped += (sender, e) =>
            {
                App.Current.ShowPasscodeSetupPage();
            };
            general_section.Add(change_passcode_cell);

            //Enable Biometrics
            if (DependencyService.Get<MobileShared.Interfaces.IBiometrics>().IsAvailable())
            {
                FingerprintCell fingerprint_cell = new FingerprintCell();
                general_section.Add(fingerprint_cell);
            }

            //Customize Home Screen Layout
            SettingsCell home_screen_layout = new SettingsCell
            {
                Title = MineVik.Resources.Strings.btn_customize_home,
                Description = MineVik.Resources.Strings.desc_customize_home
            };
            // Each tap builds a new ConfigHomePage. Both Saved and Cancelled pop it, so the user
            // returns here either way.
            home_screen_layout.Tapped += async (sender, e) =>
            {
                ConfigHomePage form = await BuildPage<ConfigHomePage>();
                form.Saved += (s, args) =>
                {
                    Navigation.PopAsync();
                };
                form.Cancelled += (s, args) =>
                {
                    Navigation.PopAsync();
                };

                await Navigation.PushAsyncSingle(form, true);
            };
            general_section.Add(home_screen_layout);

            if (Program.FeatureSupported(enumAppFeature.ChangePassword))
            {
                // The description adds the authenticated user's password expiry date, formatted
                // with the app locale's short date pattern.
                SettingsCell change_password = new SettingsCell
                {
                    Title = MineVik.Resources.Strings.btn_change_password,
                    Description = MineVik.Resources.Strings.desc_password_expiration + ":" + 
                    DataFactory.AuthenticatedEmployeePasswordExpirationDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern)
                };
                change_password.Tapped += async (sender, e) =>
                {
                    ChangePasswordPage form = await BuildPage<ChangePasswordPage>(DataFactory.AuthenticatedUsername);
                    form.Cancelled += (s, args) =>
                    {
                        Navigation.PopAsync();
                    };
                    // After popping the form, the confirmation toast is shown on this page's
                    // ToastLayout and centred the same way as the cache toast.
                    form.PasswordChanged += (s, args) =>
                    {
                        Navigation.PopAsync();
                        TextToast toast = new TextToast(MineVik.Resources.Strings.tm_password_changed);

                        ToastLayout.ShowToast(
                            toast,
                            Constraint.RelativeToParent((p) => (this.Width - toast.Width) / 2.0),
                            Constraint.Constant((this.Height - toast.Height) / 2.0)
                        );
                    };

                    await Navigation.PushAsyncSingle(form, true);
                };
                general_section.Add(change_password);

                if (Device.OS == TargetPlatform.iOS)
                {
                    change_password.Height = 60;
                }
            }
        

            // iOS only: cells with descriptions get fixed heights, and the home layout cell is
            // taller on tablets (75 against 60).
            if (Device.OS == TargetPlatform.iOS)
            {
                build_cache_cell.Height = 60;
                change_passcode_cell.Height = 60;

                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    home_screen_layout.Height = 75;
                } else {
                    home_screen_layout.Height = 60;
                }
            }

            Content = table;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == "iOS")
            {
                // Each UpdatePushNotifications message makes the toggle read the push service's
                // state again, on the main thread.
                MessagingCenter.Subscribe<string>(this, "UpdatePushNotifications", (sender) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bool push_enabled = DependencyService.Get<MobileShared.Interfaces.IPushNotifications>().Enabled();
                        push_cell.Toggle = push_enabled;
                    });
                });
            }
        }

        /// <summary>
        /// Removes the iOS subscription added in OnAppearing, so that messages stop reaching this
        /// page once it exits.
        /// </summary>
        public override void OnExit()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Unsubscribe<string>(this, "UpdatePushNotifications");
            }
        }

        /// <summary>
        /// Makes HomePage the root and pops the stack to it, the same way the signature page does
        /// on Android. Returning true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //normal back button transition on iOS is abrupt when going all the way back to root
            Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
            Navigation.PopToRootAsync(true);
            return true;
        }
    }
}
