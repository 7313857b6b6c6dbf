/*
 * Checks that on a first run the app's first page is the start page, with its popup layout active
 * and holding exactly one device-name popup.
 */
using System.Linq;
using MineVik.MineVik;
using MineVik.Tests.Harness;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The collection shares one AppFixture among its test classes.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void A_first_run_opens_the_start_page_which_asks_for_the_device_name()
        {
            var page = Assert.IsType<StartPage>(_app.FirstPage);
            Assert.True(UI.Run(() => page.PopupLayout.IsPopupActive));
            // Single fails on zero or on several device-name popups in the popup layout's tree.
            Assert.Single(UI.Run(() => UI.Tree(page.PopupLayout).OfType<DeviceNamePopup>().ToList()));
        }
    }
}
