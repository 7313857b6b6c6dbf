/*
 * Exercises the home dashboard, settings, help and push notifications by driving the app the way a
 * user does, through AppFixture and UI. Each test starts with ReachHome, which leaves the app
 * logged in with passcode 1234. Tests then open pages from the hamburger menu, change values in
 * cells, and call NewLaunch.Restart with a passcode unlock to check what the app read back from
 * storage. The device side is played here: Firebase messages go straight to
 * MyFirebaseMessagingService, shown notifications are read from the NotificationManager, and
 * intents are checked in captured console output. Every fixture and the data folder are shared by
 * the whole collection, so tests that change stored settings put them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android.App;
using Firebase.Messaging;
using MineVik.DataModel.Settings;
using MineVik.MineVik;
using MineVik.MineVik.Droid;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using Application = Android.App.Application;
using MenuItem = MineVik.MineVik.Models.MenuItem;

namespace MineVik.Tests
{
    /// <summary>
    /// The home dashboard, its customisation, the settings, help and push notifications (J10-J14).
    /// The server stand-in licenses no feature, so the home shows no card and the licensed settings
    /// are driven from the cells and pages the app would show behind their checks.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class HomeSettingsJobTests
    {
        /// <summary>
        /// The one fixture for the collection; app state carries over from earlier tests, so every
        /// test begins by bringing the app to a known page.
        /// </summary>
        readonly AppFixture _app;
        public HomeSettingsJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void The_home_after_log_in_shows_no_card_for_unlicensed_features_and_a_refresh_rebuilds_the_same()
        {
            HomePage home = _app.ReachHome();
            // The ScrollView instance is kept so the refresh below can be detected as a new
            // instance.
            ScrollView shown = UI.WaitFind<ScrollView>(home);
            Assert.Null(UI.Find<Card>(home));

            UI.Execute(((HomeViewModel)home.BindingContext).RefreshCommand);
            // Waiting for a different ScrollView proves the cards were rebuilt; without it, the
            // next assertion could pass against the old, untouched view.
            UI.WaitFor(() => UI.Find<ScrollView>(home) != shown, "the cards rebuilt");
            Assert.Null(UI.Find<Card>(home));
            // Assert.Equal on arrays also checks order: the menu must hold exactly these four
            // titles, in this sequence.
            Assert.Equal(new[] { Strings.label_home, Strings.label_settings, Strings.label_help, Strings.logout },
                UI.Run(() => UI.Find<ListView>(HamburgerMenu.mdp.Master).ItemsSource.Cast<MenuItem>().Select(i => i.Title).ToArray()));
        }

        [Fact]
        public void Customising_the_home_offers_no_unlicensed_card_and_the_saved_choice_is_what_the_home_shows_after_a_restart()
        {
            _app.ReachHome();
            ConfigHomePage config = OpenConfigHome();
            Assert.Empty(UI.Run(() => ((SettingsViewModel)config.BindingContext).OptionItemsSource));
            // Saving goes back to SettingsPage, which is waited for before the restart.
            UI.Click(config, Strings.btn_save);
            UI.WaitForPage<SettingsPage>();

            // The restart drops static state and loaded preference files, so the home is built
            // from what was saved.
            HomePage home = RestartAndUnlock();
            UI.WaitFind<ScrollView>(home);
            Assert.Null(UI.Find<Card>(home));
            config = OpenConfigHome();
            Assert.Empty(UI.Run(() => ((SettingsViewModel)config.BindingContext).OptionItemsSource));
        }

        [Fact]
        public void Settings_are_kept_after_a_restart()
        {
            _app.ReachHome();
            // The active server name is changed and saved here, and the finally block puts the
            // original name back.
            UI.Run(() => { Program.GetActiveServer().Name = AppFixture.ServerName + " DEMO"; Program.SaveAppSettings(); });
            try
            {
                SettingsPage settings = Open<SettingsPage>(Strings.label_settings);
                UI.Run(() => UI.Find<Editor>(UI.Cell<PasscodeGracePeriodCell>(settings).View).Text = "45");
                UI.Run(() => UI.Find<Switch>(UI.Cell<PhoneCallCell>(settings).View).IsToggled = true);
                UI.Type(UI.Find<Entry>(UI.Cell<PhoneCallCell>(settings).View), "9");
                UI.Run(() => UI.Find<Switch>(UI.Cell<ServerToggleCell>(settings).View).IsToggled = true);
                // Push notifications start switched on, which the finally block restores by saving
                // true; the tap below flips them off.
                Assert.True(PushCell(settings).Toggle);
                UI.TapCell(settings, PushCell(settings));
                // Shown only with a fingerprint sensor, images only with an image licence,
                // questionnaire options only from a licensed questionnaire: the cells themselves.
                UI.Run(() => UI.Find<Switch>(new FingerprintCell().View).IsToggled = true);
                // The slider values are checked after the restart through the labels the cells
                // show (Large and Best).
                UI.Run(() => UI.Find<Slider>(new ImageSizeCell().View).Value = 66.66);
                UI.Run(() => UI.Find<Slider>(new ImageQualityCell().View).Value = 100);
                // The page is built directly around a questionnaire view model. Each of its toggle
                // cells is tapped once, and after the restart every one must read on, so all of
                // them start off.
                var questionnaire = UI.Run(() => new QuestionnaireSettingsPage(new QuestionnaireViewModel("P1", "Anna Berg")));
                foreach (var cell in UI.Run(() => UI.Find<TableView>(questionnaire).Root.SelectMany(s => s).ToArray()))
                    UI.TapCell(questionnaire, cell);
                HamburgerHelpPage help = Open<HamburgerHelpPage>(Strings.label_help);
                // The logging button is hidden until the icon has been tapped four times.
                ShowLogging(help);
                // Clicking the button labelled "Logging: Off" turns logging on; after the restart
                // the button must read "Logging: On".
                UI.Click(help, "Logging: Off");

                RestartAndUnlock();
                settings = Open<SettingsPage>(Strings.label_settings);
                Assert.Equal("45", UI.Run(() => UI.Find<Editor>(UI.Cell<PasscodeGracePeriodCell>(settings).View).Text));
                Assert.True(UI.Run(() => UI.Find<Switch>(UI.Cell<PhoneCallCell>(settings).View).IsToggled));
                Assert.Equal("9", UI.Run(() => UI.Find<Entry>(UI.Cell<PhoneCallCell>(settings).View).Text));
                Assert.True(UI.Run(() => UI.Find<Switch>(UI.Cell<ServerToggleCell>(settings).View).IsToggled));
                // The push toggle was tapped off, and that choice must survive the restart.
                Assert.False(PushCell(settings).Toggle);
                // Switched off and on again, the entry shows the stored prefix that calls dial.
                UI.Run(() => UI.Find<Switch>(UI.Cell<PhoneCallCell>(settings).View).IsToggled = false);
                // The page is reopened so the phone cell is rebuilt from the stored settings
                // instead of keeping the text it still holds.
                settings = Open<SettingsPage>(Strings.label_settings);
                UI.Run(() => UI.Find<Switch>(UI.Cell<PhoneCallCell>(settings).View).IsToggled = true);
                // The tuple pairs the entry's text with the stored prefix, so both are checked at
                // once.
                Assert.Equal(("9", "9"), UI.Run(() => (UI.Find<Entry>(UI.Cell<PhoneCallCell>(settings).View).Text, Program.GetPhoneCallPrefixSetting())));
                Assert.True(UI.Run(() => UI.Find<Switch>(new FingerprintCell().View).IsToggled));
                Assert.Equal(new[] { Strings.op_image_size_large, Strings.op_image_quality_best },
                    UI.Run(() => new[] { UI.Texts(new ImageSizeCell().View)[1], UI.Texts(new ImageQualityCell().View)[1] }));
                questionnaire = UI.Run(() => new QuestionnaireSettingsPage(new QuestionnaireViewModel("P1", "Anna Berg")));
                Assert.All(UI.Run(() => UI.Find<TableView>(questionnaire).Root.SelectMany(s => s).Cast<DetailSettingsToggleTableCell>().ToArray()), c => Assert.True(c.Toggle));
                Assert.NotNull(UI.Find<Button>(Open<HamburgerHelpPage>(Strings.label_help), b => b.Text == "Logging: On"));
            }
            finally
            {
                // This runs even when an assertion fails and returns every setting the test
                // touched to its starting value, so later tests in the shared collection see
                // defaults.
                UI.Run(() =>
                {
                    Program.GetActiveServer().Name = AppFixture.ServerName;
                    Program.SaveAppSettings();
                    Program.SetPasscodeGracePeriod(0, PasscodeGracePeriodController.PasscodeGracePeriodType.Default);
                    Program.SetPhoneCallPrefixEnabledSetting(false);
                    Program.SetPhoneCallPrefixSetting(string.Empty);
                    Program.SetShowServerListSetting(false);
                    DependencyService.Get<IAppSettings>().SaveSetting(true, "PushNotificationsEnabled");
                    Program.SetFingerprintEnabledSetting(false);
                    Program.SetImageCaptureSizeSetting(new ImageCaptureSize());
                    Program.SetImageCaptureQualitySetting(new ImageCaptureQuality());
                    Program.SetQuestionnaireExitToHomeSetting(false);
                    Program.SetQuestionnaireSkipToUnansweredSetting(false);
                    Program.LoggingEnabled = false;
                });
            }
        }

        [Fact]
        public void Help_shows_the_device_and_versions_and_hands_support_calls_mails_the_log_and_the_user_guide_on()
        {
            _app.ReachHome();
            HamburgerHelpPage help = Open<HamburgerHelpPage>(Strings.label_help);
            List<string> texts = UI.Texts(help);
            // The texts must include the app version, the activation key and the server's version.
            Assert.Contains("1.0", texts);
            Assert.Contains(UI.Run(() => Program.GetActiveServer().ActivationKey), texts);
            Assert.Contains(UI.Run(() => Program.GetOcean().Version.ToString()), texts);

            var vm = (HamburgerHelpViewModel)help.BindingContext;
            // All four actions run inside one capture, so the asserted lines can come from any of
            // them.
            string printed = Printed(() =>
            {
                UI.Execute(vm.CallCommand, vm.CompanyNumberOne);
                UI.Execute(vm.EmailCommand);
                ShowLogging(help);
                UI.Click(help, "Email Log");
            });
            Assert.Contains("INTENT android.intent.action.DIAL tel:800 555 0100", printed);
            Assert.Contains("INTENT android.intent.action.VIEW mailto:help@vendor.example", printed);
            Assert.Contains("Device Model: Android Phone", printed);
            Assert.Contains("INTENT android.intent.action.SEND_MULTIPLE text/plain", printed);

            // The guide's address is the vendor's: the device's proxy setting points it here.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _app.Port) { BypassProxyOnLocal = true };
            UI.Click(help, Strings.users_guide);
            FilePreviewerPage guide = UI.WaitForPage<FilePreviewerPage>();
            // WaitFor returns the previewer's Path as soon as it is non-null, which means the
            // download has finished.
            string path = UI.WaitFor(() => UI.Find<WebViewFilePreviewer>(guide).Path, "the guide shown");
            Assert.StartsWith("%PDF", File.ReadAllText(path));
        }

        [Fact]
        public void A_push_is_registered_shown_and_its_tap_opens_what_it_points_to_behind_the_licence_check()
        {
            // The home page is kept so the test can later prove that tapping the appointment push
            // did not navigate away.
            HomePage home = _app.ReachHome();
            ClearNotifications();
            // By this point, logging in has already registered the device for push.
            Assert.True(UI.Run(() => DependencyService.Get<IAppSettings>().GetSetting<bool>("RegisteredForPush")));
            string registered = null;
            // The subscription records the device id from the registration message. It is removed
            // right after Register, so the message has to arrive during that call; otherwise
            // registered stays null and the next assertion fails.
            MessagingCenter.Subscribe<string, AndroidPNRegistration>(this, "PushNotificationRegistration", (s, r) => registered = r.DeviceId);
            UI.Run(() => DependencyService.Get<IPushNotifications>().Register());
            MessagingCenter.Unsubscribe<string, AndroidPNRegistration>(this, "PushNotificationRegistration");
            // The registered id must match the deviceID stored in MainActivity's preferences.
            Assert.Equal(UI.Run(() => Application.Context.GetSharedPreferences(nameof(MainActivity), 0).GetString("deviceID", null)), registered);

            // An appointment push: shown, and its tap reaches HandleUrl, where the licence check holds.
            string printed = Printed(() => Receive(new Dictionary<string, string> { { "type", "3" }, { "id", "P1" }, { "message", "Appointment moved" } }));
            Assert.Contains("NOTIFICATION \"New Message\" \"Appointment moved\"", printed);
            // Single also asserts that exactly one notification is showing.
            printed = Printed(() => Tap(Notifications().Single()));
            Assert.Contains("MessageCenter: ?cmd=dl&pageid=appts&pid=P1", printed);
            // Tapping the notification removes it from the status bar.
            Assert.Empty(Notifications());
            // Without a licence, HandleUrl goes nowhere, so the page shown is still the same home.
            Assert.Same(home, UI.Current);

            // A file push, which needs no licence: its tap opens the file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // An 8 by 8 blank PNG is written to a temporary file for the file push to point at.
            using (var bitmap = new SKBitmap(8, 8)) File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            // The notification is built directly with the file path in its data, bypassing
            // Firebase.
            UI.Run(() => PushNotificationUtils.BuildPushNotificationMessage(PushNotificationType.FileOpen, null, "Download complete", new Dictionary<string, string> { { "file_path", file } }));
            Tap(Notifications().Single());
            FilePreviewerPage preview = UI.WaitForPage<FilePreviewerPage>();
            // The preview counts as shown once an Image with a source appears.
            Assert.NotNull(UI.WaitFor(() => UI.Find<Image>(preview, i => i.Source != null), "the file shown"));
        }

        [Fact]
        public void Input_checks_a_grace_period_that_is_no_number_a_guide_that_cannot_be_had_and_pushes_without_a_message()
        {
            _app.ReachHome();
            UI.Run(() => { Program.GetActiveServer().Name = AppFixture.ServerName + " DEMO"; Program.SaveAppSettings(); });
            try
            {
                SettingsPage settings = Open<SettingsPage>(Strings.label_settings);
                // A grace period that is not a number is typed in.
                UI.Run(() => UI.Find<Editor>(UI.Cell<PasscodeGracePeriodCell>(settings).View).Text = "12a");
                settings = Open<SettingsPage>(Strings.label_settings);
                // After the page is reopened, the editor shows 120 instead of the invalid text.
                Assert.Equal("120", UI.Run(() => UI.Find<Editor>(UI.Cell<PasscodeGracePeriodCell>(settings).View).Text));
            }
            finally
            {
                UI.Run(() => { Program.GetActiveServer().Name = AppFixture.ServerName; Program.SaveAppSettings(); });
            }

            // Nothing listens on the proxy's port: the download fails and the page says so.
            HamburgerHelpPage help = Open<HamburgerHelpPage>(Strings.label_help);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1") { BypassProxyOnLocal = true };
            UI.Click(help, Strings.users_guide);
            // The failed download shows a NotificationPopup on the help page rather than a
            // preview.
            NotificationPopup failed = UI.WaitFind<NotificationPopup>(help);
            Assert.Equal(Strings.pu_message_error_download_guide, UI.Run(() => failed.Message));

            // A data-only push shows its data's text; one with no data and one with no text show nothing.
            ClearNotifications();
            // With body null, RemoteMessage carries no notification part, so the text shown comes
            // from the data's message entry.
            Assert.Contains("NOTIFICATION \"New Message\" \"News\"", Printed(() => Receive(new Dictionary<string, string> { { "type", "1" }, { "message", "News" } }, body: null)));
            ClearNotifications();
            // A message with no data is received, along with one with a type but an empty body,
            // and neither may show a notification.
            Receive(new Dictionary<string, string>());
            Receive(new Dictionary<string, string> { { "type", "1" } }, body: "");
            Assert.Empty(Notifications());
        }

        // --- the app's pages ---

        static T Open<T>(string menu_title) where T : Page
        {
            // The item is found in the master list by its title; Single throws if no item, or more
            // than one, has that title.
            UI.Run(() => HamburgerMenu.mdp.NavigateTo(UI.Find<ListView>(HamburgerMenu.mdp.Master).ItemsSource.Cast<MenuItem>().Single(i => i.Title == menu_title)));
            return UI.WaitForPage<T>();
        }

        static ConfigHomePage OpenConfigHome()
        {
            SettingsPage settings = Open<SettingsPage>(Strings.label_settings);
            // The customise-home row is the settings cell whose title is that label.
            UI.TapCell(settings, UI.Cell<SettingsCell>(settings, c => c.Title == Strings.btn_customize_home));
            return UI.WaitForPage<ConfigHomePage>();
        }

        /// <summary>
        /// The push row is picked by its title, because several rows share the
        /// DetailSettingsToggleTableCell type.
        /// </summary>
        static DetailSettingsToggleTableCell PushCell(SettingsPage page) =>
            UI.Cell<DetailSettingsToggleTableCell>(page, c => c.Title == Strings.push_notifications_cell_title);

        /// <summary>The logging row shows after four quick taps on the icon.</summary>
        static void ShowLogging(HamburgerHelpPage help)
        {
            // The icon is the first Image on the page that has a gesture recognizer.
            View icon = UI.Find<Image>(help, i => i.GestureRecognizers.Count > 0);
            for (int i = 0; i < 4; i++)
                UI.Tap(icon);
        }

        /// <summary>
        /// The restart lands on a passcode prompt, and 1234 is the passcode ReachHome sets by
        /// default.
        /// </summary>
        HomePage RestartAndUnlock()
        {
            _app.Restart();
            PasscodePage unlock = UI.WaitForPage<PasscodePage>();
            foreach (char digit in "1234")
                UI.Click(unlock, digit.ToString());
            return UI.WaitForPage<HomePage>();
        }

        // --- the device ---

        /// <summary>Firebase delivering a push: a notification with the body (if any) and the data.</summary>
        static void Receive(Dictionary<string, string> data, string body = "body") =>
            new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage("ocean", data, body == null ? null : "Ocean", body));

        static Android.Service.Notification.StatusBarNotification[] Notifications() =>
            ((NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService)).GetActiveNotifications();

        // Other tests' uploads leave their own notifications behind.
        static void ClearNotifications()
        {
            var manager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            // Each shown notification is cancelled by its id, so the counts and Single checks that
            // follow see only this test's notifications.
            foreach (var shown in manager.GetActiveNotifications()) manager.Cancel(shown.Id);
        }

        /// <summary>The user taps the notification; returns when what it started has run.</summary>
        static void Tap(Android.Service.Notification.StatusBarNotification shown)
        {
            // Sending the ContentIntent does what the platform does when the user taps the
            // notification.
            UI.Run(() => shown.Notification.ContentIntent.Send());
            // An empty main-thread run returns only after the work the tap queued ahead of it has
            // run; the second run covers work which that work queued in turn.
            UI.Run(() => 0);
            UI.Run(() => 0);
        }

        /// <summary>What the app and the Android stand-in printed while the action ran.</summary>
        static string Printed(Action action)
        {
            TextWriter original = Console.Out;
            var copy = new StringWriter();
            TextWriter log = Console.Error;
            // Unlike Output.Printed, this capture also takes error output and does not wait for
            // any particular line.
            Console.SetOut(copy);
            Console.SetError(copy);
            // The empty main-thread run lets output from work the action queued land before the
            // capture ends.
            try { action(); UI.Run(() => 0); }
            finally { Console.SetOut(original); Console.SetError(log); }
            // What was captured is written on to the original console, so it still appears in the
            // test's output.
            original.Write(copy.ToString());
            return copy.ToString();
        }
    }
}
