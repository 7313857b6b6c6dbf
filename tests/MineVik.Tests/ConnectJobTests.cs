/*
 * Drives the app's connection screens from a fresh install against a locally started OceanServer
 * and checks the results both in the app's saved settings and in the server's store. Every test
 * shares one AppFixture through the xUnit collection, so app and server state can carry from one
 * test to the next. Each test either starts with FreshInstall or relies on a fixture helper such
 * as ReachLogin or ReachHome to get to its starting page. The UI helpers wait for pages, popups
 * and toasts, so each step blocks until the app has reacted to the one before.
 */
using System.Linq;
using System.Net.Sockets;
using MineVik.Data.Security;
using MineVik.DataModel.Settings;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;
using MenuItem = MineVik.MineVik.Models.MenuItem;
using SharedStrings = MineVik.MobileShared.Resources.Strings;

namespace MineVik.Tests
{
    /// <summary>
    /// The connection jobs run from the app's start against the OceanServer stand-in: set up a
    /// server, activate, connect at launch, log in, passcode, change password, switch servers, log out.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ConnectJobTests
    {
        /// <summary>
        /// Shared fixture, injected by xUnit for the whole collection; it owns the running app, the
        /// server port and the server-side store.
        /// </summary>
        readonly AppFixture _app;

        public ConnectJobTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>A four-digit port on this machine where nothing answers.</summary>
        static int DeadPort()
        {
            // Counts down from 9999 and tries a TCP connect on each port; a port that answers is
            // closed again and skipped, and the first one that throws SocketException is returned.
            // If 9999 refuses, the result is 9999.
            for (int port = 9999; ; port--)
                try { new TcpClient("127.0.0.1", port).Dispose(); }
                catch (SocketException) { return port; }
        }

        /// <summary>
        /// Collects the page's Entry controls in visual-tree order, read on the UI side. Callers
        /// index into the array, so the tests depend on that order: on ServerPage, 0 is the name, 1
        /// the address and 2 the port.
        /// </summary>
        static Entry[] Entries(Element page) => UI.Run(() => UI.Tree(page).OfType<Entry>().ToArray());

        [Fact]
        public void Set_up_a_server_tests_the_connection_and_registers_the_device_under_its_name()
        {
            // A fresh install opens with the device-name popup over StartPage, before any server
            // page.
            _app.FreshInstall();
            StartPage start = UI.WaitForPage<StartPage>();
            DeviceNamePopup device = UI.WaitFind<DeviceNamePopup>(start);
            UI.Type(UI.Find<Entry>(device), AppFixture.DeviceName);
            UI.Click(device, Strings.btn_save);
            // The notice shown after the device name is saved must be dismissed before ServerPage
            // appears.
            UI.Click(UI.WaitFind<NotificationPopup>(start), SharedStrings.ok);
            ServerPage page = UI.WaitForPage<ServerPage>();
            Entry[] entries = Entries(page);

            // The page asks for every field before it saves; a test needs address and port.
            UI.Type(entries[1], "127.0.0.1");
            // Only the address is filled in at this point, so pressing OK must produce the 'all
            // entries required' toast and not save.
            UI.Click(page, Strings.btn_okay);
            UI.WaitForToast(page, Strings.tm_direct_req_all_entries);
            // A port that refuses connections makes the Test button report failure; the fixture's
            // port then makes it succeed, so both outcomes are checked on one page.
            UI.Type(entries[2], DeadPort().ToString());
            UI.Click(page, Strings.btn_test);
            UI.WaitForToast(page, Strings.tm_test_connect_fail);
            UI.Type(entries[2], _app.Port.ToString());
            UI.Click(page, Strings.btn_test);
            UI.WaitForToast(page, Strings.tm_test_connect_success);

            // The name goes in last; with all fields filled, OK saves the server and moves on to
            // activation.
            UI.Type(entries[0], AppFixture.ServerName);
            UI.Click(page, Strings.btn_okay);
            UI.WaitForPage<ActivationPage>();
            // Single fails unless the save left exactly one server in the settings.
            Server server = UI.Run(() => Program.GetAppSettings().Servers.Single());
            Assert.Equal((AppFixture.ServerName, "127.0.0.1", _app.Port), (server.Name, server.Address, server.Port));
            // The server-side client record under the saved ClientID carries the typed device
            // name, which shows the device was registered during setup.
            Assert.Equal(AppFixture.DeviceName, _app.Store.Client(server.ClientID).Name);
        }

        [Fact]
        public async System.Threading.Tasks.Task A_server_on_a_five_digit_port_is_set_up()
        {
            // Binding to port 0 lets the OS choose a free port; the real one is read back from the
            // server's first URL.
            var server = OceanServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            try
            {
                int port = new System.Uri(server.Urls.First()).Port;
                // The test is only meaningful for a five-digit port, so it first checks that the
                // chosen port is one.
                Assert.InRange(port, 10000, 65535);
                _app.FreshInstall();
                _app.SetUpServer("Five", port);
                Assert.Equal(port, UI.Run(() => Program.GetActiveServer().Port));
            }
            finally { await server.StopAsync(); }
        }

        [Fact]
        public void Activation_takes_only_the_code_the_server_issued_then_asks_for_the_log_in()
        {
            _app.FreshInstall();
            ActivationPage page = _app.SetUpServer();
            // The ClientID is read before activation so the store's client record can be checked
            // before and after.
            string clientId = UI.Run(() => Program.GetActiveServer().ClientID);

            UI.Click(page, Strings.btn_activate);
            UI.WaitForToast(page, Strings.tm_activate_code_req);
            // An arbitrary code is rejected with a toast, the client stays unactivated and the app
            // stays on ActivationPage.
            UI.Type(UI.Find<Entry>(page), "ABCDEFGH");
            UI.Click(page, Strings.btn_activate);
            UI.WaitForToast(page, Strings.invalid_activation_code_error);
            Assert.False(_app.Store.Client(clientId).Activated);
            Assert.IsType<ActivationPage>(UI.Current);

            _app.Activate();
            Assert.True(_app.Store.Client(clientId).Activated);
            // After a real activation, the key saved with the server equals the code the store
            // issued for that client.
            Assert.Equal(_app.ActivationCode(clientId), UI.Run(() => Program.GetAppSettings().Servers.Single().ActivationKey));
        }

        [Fact]
        public void Log_in_checks_the_fields_shows_the_servers_refusal_and_signs_in_the_user()
        {
            LoginPage page = _app.ReachLogin();

            // An empty password is caught with the 'missing' toast; a wrong one gets the server's
            // refusal and leaves the app unauthenticated.
            _app.LogIn("jdoe", "");
            UI.WaitForToast(page, Strings.LoginUsernamePasswordMissing);
            _app.LogIn("jdoe", "wrong");
            UI.WaitForToast(page, Strings.LoginInvalidUserNameOrPassword);
            Assert.False(UI.Run(() => DataFactory.IsAuthenticated));

            _app.LogIn("jdoe", "secret");
            // Either outcome counts as signed in: the home page, or the notice asking to set a
            // passcode.
            UI.WaitFor(() => UI.Current is HomePage || UI.Find<NotificationPopup>(page) != null, "home page or passcode notice");
            // The employee ID recorded for the session must be the one the server holds for jdoe.
            Assert.Equal("{E0000000-0000-0000-0000-000000000002}", UI.Run(() => DataFactory.AuthenticatedEmpID));
            Assert.Equal("jdoe", UI.Run(() => Program.GetActiveServer().LastUserAuthenticated));
        }

        [Fact]
        public void A_passcode_set_after_the_first_log_in_unlocks_the_app_at_the_next_launch()
        {
            _app.FreshInstall();
            _app.SetUpServer();
            _app.Activate();
            _app.LogIn("jdoe", "secret");
            // Dismissing the notice that follows a first log-in opens passcode setup.
            UI.Click(UI.WaitFind<NotificationPopup>(UI.Current), SharedStrings.ok);
            PasscodeSetupPage setup = UI.WaitForPage<PasscodeSetupPage>();
            // Eight taps make two four-digit entries; 1234 then 1235 do not match, so the mismatch
            // toast appears.
            foreach (char digit in "12341235")
                UI.Click(setup, digit.ToString());
            UI.WaitForToast(setup, Strings.passcode_incorrect);
            // 2468 entered twice matches and sets the passcode.
            foreach (char digit in "24682468")
                UI.Click(setup, digit.ToString());
            UI.WaitForPage<HomePage>();

            // After a relaunch the saved passcode locks the app; 1357 is refused and the app stays
            // on PasscodePage.
            _app.Relaunch();
            PasscodePage unlock = UI.WaitForPage<PasscodePage>();
            foreach (char digit in "1357")
                UI.Click(unlock, digit.ToString());
            UI.WaitForToast(unlock, Strings.tm_invalid_passcode_try_again);
            Assert.IsType<PasscodePage>(UI.Current);
            foreach (char digit in "2468")
                UI.Click(unlock, digit.ToString());
            UI.WaitForPage<HomePage>();
            // Unlocking with 2468 restores the signed-in user without a fresh log-in.
            Assert.Equal("jdoe", UI.Run(() => DataFactory.AuthenticatedUsername));
        }

        /// <summary>The log-in (or the passcode page, if the last user set one) opens only once connected.</summary>
        [Fact]
        public void At_launch_the_app_connects_to_the_saved_server_and_asks_for_the_log_in()
        {
            _app.ReachLogin();
            _app.Relaunch();
            // The lambda returns null until one of the two pages is current, so WaitFor keeps
            // polling until then and returns that page.
            Page page = UI.WaitFor(() => UI.Current is LoginPage || UI.Current is PasscodePage ? UI.Current : null, "the log-in after connecting");
            // The server's name shown on the page confirms the app connected to the saved server.
            Assert.Contains(AppFixture.ServerName, UI.Texts(page));
        }

        [Fact]
        public void An_expiring_password_is_changed_and_the_new_one_logs_in()
        {
            LoginPage login = _app.ReachLogin();
            _app.LogIn("expiring", "expiring1");
            // Logging in with an expiring password offers a change; answering yes opens
            // ChangePasswordPage.
            UI.Click(UI.WaitFind<YesNoPopup>(login), SharedStrings.yes);
            ChangePasswordPage page = UI.WaitForPage<ChangePasswordPage>();
            Entry[] entries = Entries(page);

            // Entries are used as current, new and confirm. Mismatched new and confirm values are
            // caught first, then a matching pair that is too short.
            UI.Type(entries[0], "expiring1");
            UI.Type(entries[1], "new");
            UI.Type(entries[2], "other");
            UI.Click(page, Strings.btn_okay);
            UI.WaitForToast(page, Strings.ChangePasswordFieldsDoNotMatch);
            UI.Type(entries[2], "new");
            UI.Click(page, Strings.btn_okay);
            UI.WaitForToast(page, "The new password must have at least 6 characters.");
            UI.Type(entries[1], "expiring2");
            UI.Type(entries[2], "expiring2");
            UI.Click(page, Strings.btn_okay);
            // A valid change returns to the log-in page with a toast, then logs in: the passcode
            // notice for that user follows.
            UI.WaitForToast(UI.WaitForPage<LoginPage>(), Strings.tm_password_changed);
            // The notice's text is the passcode message followed by the username.
            UI.WaitFind<NotificationPopup>(login, p => p.Message == Strings.msg_passcode + "expiring");

            _app.ReachLogin();
            // Once changed, the old password is refused and the new one logs in.
            _app.LogIn("expiring", "expiring1");
            UI.WaitForToast(UI.Current, Strings.LoginInvalidUserNameOrPassword);
            _app.LogIn("expiring", "expiring2");
            UI.WaitFind<NotificationPopup>(UI.Current, p => p.Message == Strings.msg_passcode + "expiring");
        }

        [Fact]
        public void A_second_server_is_added_from_the_menu_activated_switched_to_and_removed()
        {
            HomePage home = _app.ReachHome();
            // The side menu is the Master of the HamburgerMenu that is the app's MainPage.
            var menu = UI.Run(() => (MenuPage)((HamburgerMenu)_app.App.MainPage).Master);
            // Tapping the header's content shows the server options; the add-server entry is the
            // tappable StackLayout whose label reads pu_add_server.
            UI.Tap(UI.Find<MenuHeader>(menu).Content);
            UI.Tap(UI.WaitFind<StackLayout>(menu, s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == Strings.pu_add_server)));
            // The second server points at the same fixture port under the name 'Second'.
            _app.FillServerPage(UI.WaitForPage<ServerPage>(), "Second", _app.Port);
            UI.WaitForPage<HomePage>();

            // Not yet activated: picking it asks for its activation.
            UI.Select<Server>(menu, s => s.Name == "Second");
            _app.Activate();
            Assert.Equal("Second", UI.Run(() => Program.GetActiveServer().Name));

            // Back to the first one from the log-in page's server list.
            LoginPage login = UI.WaitForPage<LoginPage>();
            // The server picker on the log-in page is matched by its type name.
            UI.Tap(UI.Find<Layout>(login, l => l.GetType().Name == "DropDownPicker"));
            UI.Select<Server>(UI.WaitFind<ChooseServerPopup>(login), s => s.Name == AppFixture.ServerName);
            UI.WaitFor(() => UI.Current is PasscodePage || UI.Current is LoginPage && UI.Texts(UI.Current).Contains(AppFixture.ServerName), "the first server's log-in");
            Assert.Equal(AppFixture.ServerName, UI.Run(() => Program.GetActiveServer().Name));

            // Removed through its edit page.
            _app.ReachLogin();
            login = UI.WaitForPage<LoginPage>();
            UI.Tap(UI.Find<Layout>(login, l => l.GetType().Name == "DropDownPicker"));
            ListView list = UI.Find<ListView>(UI.WaitFind<ChooseServerPopup>(login));
            // Each server row in the chooser carries buttons; the visible one in Second's row
            // opens that server's edit page.
            Button edit = UI.Run(() => UI.Tree(UI.Cell(list, s => ((Server)s).Name == "Second")).OfType<Button>().Single(b => b.IsVisible));
            UI.Click(edit);
            ServerPage server = UI.WaitForPage<ServerPage>();
            UI.Click(server, Strings.btn_delete);
            // Deleting needs a confirmation before the server is removed and the log-in page
            // returns.
            UI.Click(UI.WaitFind<ConfirmPopup>(server), SharedStrings.ok);
            UI.WaitForPage<LoginPage>();
            // Only the first server is left in the saved settings.
            Assert.Equal(new[] { AppFixture.ServerName }, UI.Run(() => Program.GetAppSettings().Servers.Select(s => s.Name).ToArray()));
        }

        [Fact]
        public void Log_out_from_the_menu_returns_to_the_log_in_page()
        {
            _app.ReachHome();
            var menu = UI.Run(() => (MenuPage)((HamburgerMenu)_app.App.MainPage).Master);
            // Picking the logout item returns to the log-in page and clears the session.
            UI.Select<MenuItem>(menu, item => item.Title == Strings.logout);
            UI.WaitForPage<LoginPage>();
            Assert.False(UI.Run(() => DataFactory.IsAuthenticated));
        }
    }
}
