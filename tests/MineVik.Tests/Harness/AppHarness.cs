// The shared harness for tests that drive the app against the OceanServer stand-in.
//
//   [Collection(AppCollection.Name)]                 every test that touches the app or the Forms
//   public class MyJobTests                          platform joins this one non-parallel collection
//   {                                                and gets the one fixture:
//       readonly AppFixture _app;
//       public MyJobTests(AppFixture app) { _app = app; }
//   }
//
// AppFixture (started once per run): the OceanServer stand-in in-process on 127.0.0.1:Port (a free
// port of four digits, as the server page takes), and the app started as stubs/AndroidHost starts it
// (Host.Start). The whole run uses one fresh data folder (ANDROID_DATA_DIR, set before anything
// touches the platform), so nothing depends on the machine; the Forms platform stand-in is started
// once when the test assembly loads (tests outside the collection need no Forms.Init of their own).
//   App, FirstPage              the app and the page its first start showed
//   Server, Port, Store         the stand-in (Store: its seeded in-memory data)
//   ActivationCode(clientId)    what the practice admin reads off the server (/_admin/activation)
// Bringing the app to a known state, through the app's own pages (each returns the page reached):
//   FreshInstall()              settings wiped (as a new install), app started: StartPage asking
//                               for the device name
//   Relaunch()                  the app started again over what it stored (App.OnStart)
//   Settle()                    waits for the app's background queue to empty (FreshInstall and
//                               ReachLogin do it first, so an earlier test's work cannot land)
//   SetUpServer(name, port)     StartPage: device name, notice, ServerPage (127.0.0.1, port),
//                               save -> the ActivationPage
//   FillServerPage(page, name, port)  a ServerPage: name, 127.0.0.1, port typed, Okay
//   Activate(code = issued)     ActivationPage: type the code, Activate -> LoginPage
//   LogIn(user, password)       LoginPage: type both, sign in (no wait for the outcome)
//   SetPasscode(digits)         passcode notice, PasscodeSetupPage (twice) -> HomePage
//   ReachLogin()                from any state: our server set up and activated (fresh install if
//                               the active server is not), logged out -> LoginPage
//   ReachHome(user, password)   ReachLogin, log in, set a passcode if the user has none -> HomePage
//   Search<T>(name, home)       the search page T a home card pushes (patients, doctors, billing
//                               parties), the name searched
//                               for (home: ReachHome unless given), waited for results or none
//   OpenPatientProfile(name, home)  that search's first patient found -> PatientProfilePage
// UI (UI.cs): Run (main thread), Current (page shown), WaitFor / WaitForPage<T> / WaitFind<T>,
//   Tree / Find<T>, Button / Click, Type / Complete (Entry), Tap (TapGestureRecognizer), Select<T>
//   (a ListView row) / Cell (its cell), Execute (ICommand), Toasts / WaitForToast, Texts (labels).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xunit;
using Settings = MineVik.DataModel.Settings.Settings;

namespace MineVik.Tests.Harness
{
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }

    public sealed class AppFixture : IDisposable
    {
        public const string DeviceName = "Front desk";
        public const string ServerName = "Practice";

        readonly HttpClient _admin = new HttpClient();

        /// <summary>
        /// Before any test runs: one fresh data folder for the whole run, and the Forms platform
        /// stand-in up once (tests outside the collection use its services; the app's start then
        /// makes MainActivity the platform's context).
        /// </summary>
        [ModuleInitializer]
        internal static void StartPlatform()
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "minevik-tests-" + Guid.NewGuid().ToString("N")));
            Forms.Init(new Android.App.Activity(), null);
        }

        public AppFixture()
        {
            var random = new Random();
            for (int attempt = 0; Server == null; attempt++)
            {
                int port = random.Next(5000, 10000);
                WebApplication server = OceanServer.Program.Build(new[] { "--urls", "http://127.0.0.1:" + port });
                try
                {
                    server.StartAsync().GetAwaiter().GetResult();
                    (Server, Port) = (server, port);
                }
                catch (IOException) when (attempt < 20)
                {
                    ((IDisposable)server).Dispose();
                }
            }
            App = Host.Start();
            FirstPage = UI.Run(() => App.MainPage);
        }

        public WebApplication Server { get; }
        public int Port { get; }
        public OceanServer.Store Store => Server.Services.GetRequiredService<OceanServer.Store>();
        public App App { get; }
        public Page FirstPage { get; }

        public string ActivationCode(string clientId) =>
            _admin.GetStringAsync($"http://127.0.0.1:{Port}/_admin/activation/{clientId}").GetAwaiter().GetResult();

        /// <summary>
        /// Waits until the app's background queue (MineVik.Utility.ThreadPool, one item a second)
        /// is empty, so what an earlier test started cannot land in this one.
        /// </summary>
        public void Settle() =>
            UI.WaitFor(() => global::MineVik.Utility.ThreadPool.QueueCount() == 0 && !global::MineVik.Utility.ThreadPool.QueueRunning(), "the app's background work");

        public StartPage FreshInstall()
        {
            Settle();
            UI.Run(() => { Program.SaveAppSettings(new Settings()); Program.SetActiveServer(null); });
            return Relaunch();
        }

        public StartPage Relaunch()
        {
            UI.Run(() => App.SendStart());
            return UI.WaitForPage<StartPage>();
        }

        public ActivationPage SetUpServer(string name = ServerName, int? port = null)
        {
            StartPage start = UI.WaitForPage<StartPage>();
            DeviceNamePopup device = UI.WaitFind<DeviceNamePopup>(start);
            UI.Type(UI.Find<Entry>(device), DeviceName);
            UI.Click(device, Strings.btn_save);
            UI.Click(UI.WaitFind<NotificationPopup>(start), global::MineVik.MobileShared.Resources.Strings.ok);
            FillServerPage(UI.WaitForPage<ServerPage>(), name, port ?? Port);
            return UI.WaitForPage<ActivationPage>();
        }

        /// <summary>Name, 127.0.0.1 and the port typed into a ServerPage, then Okay.</summary>
        public void FillServerPage(ServerPage page, string name, int port)
        {
            Entry[] entries = UI.Run(() => UI.Tree(page).OfType<Entry>().ToArray());
            UI.Type(entries[0], name);
            UI.Type(entries[1], "127.0.0.1");
            UI.Type(entries[2], port.ToString());
            UI.Click(page, Strings.btn_okay);
        }

        public LoginPage Activate(string code = null)
        {
            ActivationPage page = UI.WaitForPage<ActivationPage>();
            UI.Type(UI.Find<Entry>(page), code ?? ActivationCode(UI.Run(() => Program.GetActiveServer().ClientID)));
            UI.Click(page, Strings.btn_activate);
            return UI.WaitForPage<LoginPage>();
        }

        public void LogIn(string user, string password)
        {
            LoginPage page = UI.WaitForPage<LoginPage>();
            Entry[] entries = UI.Run(() => UI.Tree(page).OfType<Entry>().ToArray());
            UI.Type(entries[0], user);
            UI.Type(entries[1], password);
            UI.Click(page, Strings.btn_signin);
        }

        public HomePage SetPasscode(string digits)
        {
            UI.Click(UI.WaitFind<NotificationPopup>(UI.WaitForPage<LoginPage>()), global::MineVik.MobileShared.Resources.Strings.ok);
            PasscodeSetupPage setup = UI.WaitForPage<PasscodeSetupPage>();
            foreach (char digit in digits + digits)
                UI.Click(setup, digit.ToString());
            return UI.WaitForPage<HomePage>();
        }

        public LoginPage ReachLogin()
        {
            Settle();
            bool ours = UI.Run(() =>
            {
                var server = Program.GetActiveServer();
                return server != null && server.Port == Port && server.Address == "127.0.0.1" && server.ActivationKey?.Length == 8
                    && Store.Client(server.ClientID)?.Activated == true;
            });
            if (!ours)
            {
                FreshInstall();
                SetUpServer();
                return Activate();
            }
            UI.Run(() => App.Logout());
            return UI.WaitForPage<LoginPage>();
        }

        public HomePage ReachHome(string user = "admin", string password = "admin123", string passcode = "1234")
        {
            ReachLogin();
            LogIn(user, password);
            UI.WaitFor(() => UI.Current is HomePage || UI.Find<NotificationPopup>(UI.Current) != null, "home page or passcode notice");
            return UI.Current is HomePage home ? home : SetPasscode(passcode);
        }

        public T Search<T>(string name, HomePage home = null) where T : SearchPage
        {
            home = home ?? ReachHome();
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(T)));
            T page = UI.WaitForPage<T>();
            var vm = (BaseSearchViewModel)page.BindingContext;
            var bar = UI.Find<BaseSearchBar>(page);
            UI.Run(() => { bar.Text = name; bar.OnSearchButtonPressed(); });
            UI.WaitFor(() => vm.NoResults || vm.ItemsSource.Any(i => !i.IsHistory), "search results");
            return page;
        }

        public PatientProfilePage OpenPatientProfile(string name, HomePage home = null)
        {
            SearchPatientsPage search = Search<SearchPatientsPage>(name, home);
            var vm = (PatientSearchViewModel)search.BindingContext;
            UI.Run(() => UI.Find<ListView>(search).SelectedItem = vm.ItemsSource.First(i => !i.IsHistory));
            return UI.WaitForPage<PatientProfilePage>();
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            _admin.Dispose();
        }
    }
}
