/*
 * Builds the side menu list. Home always comes first, then one entry for each feature that
 * Program.FeatureSupported reports, and Settings, Help and Logout always come last. Each entry
 * pairs a title and icon with the page type to open, and rows are drawn by MenuCell. Selecting a
 * row hands the item to HamburgerMenu.mdp.NavigateTo, but a selection within one second of the
 * last navigation only hides the menu. The selection is cleared each time so the same row can be
 * picked again. PopulateMenuItems must run before SetupLayout, because the list takes menu_items
 * as its source when it is created.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.MineVik.Models;
using System.Collections.ObjectModel;
using MineVik.MineVik.ViewModels;
using MineVik.VoiceCommand;
using MineVik.Utility;
using MineVik.Data;
using MineVik.DataModel;
using MineVik.DataModel.Core.Licensing;
using MineVik.Data.Ocean;
using MenuItem = MineVik.MineVik.Models.MenuItem;


namespace MineVik.MineVik
{
    public class MenuOptions : BaseContentView
    {
        /// <summary>
        /// Filled once, in the constructor; the order of the Add calls is the order on screen.
        /// </summary>
        private ObservableCollection<MenuItem> menu_items;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first selection always navigates.
        /// </summary>
        private DateTime _last_tapped;

        public MenuOptions()
        {
            PopulateMenuItems();
            SetupLayout();
        }

        private void PopulateMenuItems()
        {
            menu_items = new ObservableCollection<MenuItem>();
            menu_items.Add(new MenuItem { 
                Title = MineVik.Resources.Strings.label_home,
                IconSource = "ic_home.png",
                TargetType = typeof(HomePage)
            });

            // Feature rows keep this fixed order; when a feature is off its row is dropped and the
            // rows after it move up.
            if (Program.FeatureSupported(enumAppFeature.PatientSignIn))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.patient_sign_in,
                    IconSource = "ic_patient_signin.png",
                    TargetType = typeof(PatientSignInPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.Patient))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_patients,
                    IconSource = "b_patients.png",
                    TargetType = typeof(SearchPatientsPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.BillingParty))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_billing_party,
                    IconSource = "b_billingparty.png",
                    TargetType = typeof(SearchBillingPartiesPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.Doctor))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_doctors,
                    IconSource = "b_doctors.png",
                    TargetType = typeof(SearchDoctorsPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.Schedule))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_schedule,
                    IconSource = "b_schedule.png",
                    TargetType = typeof(SchedulePage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.SuperQuestionnaire)) 
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_questionnaire,
                    IconSource = "b_questionnaire.png",
                    TargetType = typeof(SearchQPatientsPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.Aquarium))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_aquarium,
                    IconSource = "b_aquarium.png",
                    TargetType = typeof(AquariumPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.CareCalls))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_care_calls,
                    IconSource = "b_carecall.png",
                    TargetType = typeof(CareCallsPage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_treatment_card_image_capture,
                    IconSource = "b_tx_image_cap.png",
                    TargetType = typeof(TreatmentCardImageCapturePage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.CaptureSignature))
            {
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.label_capture_signature,
                    IconSource = "cap_signature.png",
                    TargetType = typeof(CaptureSignaturePage)
                });
            }

            if (Program.FeatureSupported(enumAppFeature.ScanPatientBadge))
            {
                // The badge-scan entry alone has a null target type, so NavigateTo receives a menu
                // item with no page type for it.
                menu_items.Add(new MenuItem
                {
                    Title = MineVik.Resources.Strings.scan_badge_title,
                    IconSource = "qrcode.png",
                    TargetType = null
                });              
            }

            menu_items.Add(new MenuItem
            {
                Title = MineVik.Resources.Strings.label_settings,
                IconSource = "ic_settings.png",
                TargetType = typeof(SettingsPage)
            });

            menu_items.Add(new MenuItem
            {
                Title = MineVik.Resources.Strings.label_help,
                IconSource = "ic_help.png",
                TargetType = typeof(HamburgerHelpPage)
            });

            // Logout is a navigation to the login page type and has no separate handler here.
            menu_items.Add(new MenuItem
            {
                Title = MineVik.Resources.Strings.logout,
                IconSource = "ic_logout.png",
                TargetType = typeof(LoginPage)
            });
        }

        private void SetupLayout()
        {
            ListView list = new ListView
            {
                ItemsSource = menu_items,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(MenuCell)),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Debounce: if the last navigation was at 12.0 s, a selection at 12.6 s compares
                // 12.0 < 11.6 (false) and only closes the menu, while one at 13.2 s compares 12.0
                // < 12.2 and navigates.
                if(_last_tapped < DateTime.Now.AddSeconds(-1)){
                    HamburgerMenu.mdp.NavigateTo(e.SelectedItem as MenuItem);
                    // Updated only when navigation happens, so rejected taps do not extend the
                    // one-second window.
                    _last_tapped = DateTime.Now;
                }
                else
                {
                    HamburgerMenu.mdp.IsPresented = false;
                }
                // Clearing the selection lets the same row trigger ItemSelected again on the next
                // tap.
                list.SelectedItem = null;
            };

            Content = list;
        }
    }
}
