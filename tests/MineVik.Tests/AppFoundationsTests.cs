/*
 * Tests Program's static facade on two fronts: whether a feature is open given the active server's
 * version and the licence items it sent, and whether settings given to Program reach the platform
 * settings store. Each test first calls ActivateLocalServer, because Program.GetOcean() and the
 * saved LastServerID both depend on the active server. The feature test sets licence items and
 * then the server version on Program's statics before each FeatureSupported call, so every
 * assertion sees exactly the state set just before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Settings;
using MineVik.MineVik;
using MineVik.MobileShared.Interfaces;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The app's facade (Program) over the Android settings store of MineVik.MobileShared.Android and MineVik.Utility, as the app runs it.
    /// </summary>
    /// <remarks>The shared settings store and Program's statics are process-wide: these run with the app's tests.</remarks>
    [Collection(AppCollection.Name)]
    public class AppFoundationsTests
    {
        /// <summary>
        /// Builds a server with a new ClientID on every call and makes it Program's active server;
        /// the settings test relies on the returned object's ServerID being the one saved as
        /// LastServerID.
        /// </summary>
        static Server ActivateLocalServer()
        {
            var server = new Server
            {
                Name = "Practice", Address = "127.0.0.1", Port = 8085, ActivationKey = "ABCDEFGH",
                ClientID = Guid.NewGuid().ToString(), ConnectionType = ServerConnectionType.Standard
            };
            Program.SetActiveServer(server);
            return server;
        }

        [Fact]
        public void Feature_needs_both_the_servers_version_and_an_unexpired_licence_the_server_sent()
        {
            ActivateLocalServer();
            // Care calls: server 5.5.4985 or later, licence DM_Main.
            bool Supported(string licenceValue, DateTime expires, int build)
            {
                // A null licenceValue clears the licence items entirely, which differs from a
                // dictionary without DM_MAIN; the key is upper case while Code keeps its mixed
                // case.
                Program.SetDoliItems(licenceValue == null ? null : new Dictionary<string, IDoliItem>
                {
                    ["DM_MAIN"] = new DoliItem { Code = "DM_Main", Value = licenceValue, ExpDate = expires }
                });
                // The version is set on the active server's ocean object after the licences, so
                // each call to Supported decides on both values just set.
                Program.GetOcean().Version = new WebServiceVersion { Major = 5, Minor = 5, Build = build };
                return Program.FeatureSupported(enumAppFeature.CareCalls);
            }
            // The asserts at 332 show that a licence with this expiry date counts as unexpired,
            // even though the date is long past.
            DateTime never = new DateTime(1899, 12, 30);

            // With build 4984, one below the 5.5.4985 threshold, every case is false; at 4985 the
            // feature is still refused when there is no licence or the licence expired yesterday,
            // and it opens only with a licence expiring in 30 days.
            Assert.False(Supported(null, never, 4984));
            Assert.False(Supported(null, never, 4985));
            Assert.False(Supported("1", DateTime.Today.AddDays(-1), 4984));
            Assert.False(Supported("1", DateTime.Today.AddDays(-1), 4985));
            Assert.False(Supported("1", DateTime.Today.AddDays(30), 4984));
            Assert.True(Supported("1", DateTime.Today.AddDays(30), 4985));
            Assert.True(Supported("1", never, 9000));

            // A licence for another module does not open this one.
            Program.SetDoliItems(new Dictionary<string, IDoliItem> { ["DOMO_AQ"] = new DoliItem { Code = "DOMO_AQ", Value = "1", ExpDate = never } });
            // The same items open Aquarium, so each feature checks its own licence code.
            Assert.False(Program.FeatureSupported(enumAppFeature.CareCalls));
            Assert.True(Program.FeatureSupported(enumAppFeature.Aquarium));
        }

        [Fact]
        public void Settings_set_through_Program_are_stored_in_the_platform_store_and_read_back()
        {
            Server server = ActivateLocalServer();
            Program.GetAppSettings().DeviceName = "Front desk";
            Program.GetAppSettings().Servers.Add(server);
            // Only the settings object is saved here; the prefix and grace-period setters that
            // follow are checked through Program's own getters, not the store.
            Program.SaveAppSettings();
            Program.SetPhoneCallPrefixSetting("9");
            Program.SetPhoneCallPrefixEnabledSetting(true);
            Program.SetPasscodeGracePeriod(45, PasscodeGracePeriodController.PasscodeGracePeriodType.Default);

            // Reads the saved "AppSettings" entry through the platform's settings manager, not
            // Program's copy in memory, so the asserts that follow prove the values were written.
            var stored = DependencyService.Get<IProgram>().GetSettingsManager().GetSetting<Settings>("AppSettings");
            Assert.Equal("Front desk", stored.DeviceName);
            Assert.Equal(server.ServerID, stored.LastServerID);
            // Exactly one stored server has this ID, and it still carries its activation key.
            Assert.Equal(new[] { "ABCDEFGH" }, stored.Servers.Where(s => s.ServerID == server.ServerID).Select(s => s.ActivationKey));
            Assert.Equal("9", Program.GetPhoneCallPrefixSetting());
            Assert.Equal(45, Program.GetPasscodeGracePeriod(PasscodeGracePeriodController.PasscodeGracePeriodType.Default));

            // Switched off, no prefix is dialled.
            Program.SetPhoneCallPrefixEnabledSetting(false);
            // The prefix "9" set above is still there, but the getter gives an empty string while
            // the prefix is switched off.
            Assert.Equal("", Program.GetPhoneCallPrefixSetting());
        }
    }
}
