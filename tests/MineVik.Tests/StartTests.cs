using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using MineVik.MineVik;
using Xamarin.Forms;
using Xunit;
using Settings = MineVik.DataModel.Settings.Settings;

namespace MineVik.Tests
{
    /// <summary>
    /// The app started as stubs/AndroidHost starts it, once per test run and on a first run (nothing
    /// stored); tests that drive the app share it.
    /// </summary>
    public static class StartedApp
    {
        static readonly Lazy<(App App, Page FirstPage)> s_started = new Lazy<(App, Page)>(() =>
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "minevik-app-tests-" + Guid.NewGuid().ToString("N")));
            // Another test class may already have loaded (and changed) the app's settings.
            if (Forms.IsInitialized)
                Program.SaveAppSettings(new Settings());
            App app = Host.Start();
            return (app, Host.OnMainThread(() => app.MainPage));
        });

        public static App App => s_started.Value.App;

        /// <summary>The page the start showed.</summary>
        public static Page FirstPage => s_started.Value.FirstPage;

        /// <summary>The element and everything below it in the Forms tree.</summary>
        public static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
    }

    [Collection(nameof(AppFoundationsTests))]
    public class StartTests
    {
        [Fact]
        public void A_first_run_opens_the_start_page_which_asks_for_the_device_name()
        {
            var page = Assert.IsType<StartPage>(StartedApp.FirstPage);
            Assert.True(Host.OnMainThread(() => page.PopupLayout.IsPopupActive));
            Assert.Single(Host.OnMainThread(() => StartedApp.Tree(page.PopupLayout).OfType<DeviceNamePopup>().ToList()));
        }
    }
}
