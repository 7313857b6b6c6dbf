/*
 * Implements IProgram on Android by supplying an AndroidSettingsManager and answering every other
 * query with a fixed value: no file manager, nothing to convert, no legacy passcode and no
 * password for one.
 */
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.Program))]
namespace MineVik.MobileShared.Android
{
    public class Program : IProgram
    {
        public FileManager GetFileManager()
        {
            return null;
        }

        public SettingsManager GetSettingsManager()
        {
            return new AndroidSettingsManager();
        }

        public void ConvertLegacySettingsIfNeeded()
        {
        }

        public bool LegacyPasscodeExists(string serverName, string userName)
        {
            return false;
        }

        public string GetPasswordForLegacyPasscode(string serverName, string userName, string passcode)
        {
            return null;
        }
    }
}
