/*
 * App-level contract that supplies the file and settings managers, converts legacy settings when
 * needed, and checks or resolves legacy passcodes for a given server and user.
 */
using MineVik.Utility;

namespace MineVik.MobileShared.Interfaces
{
    public interface IProgram
    {
        MineVik.Utility.FileManager GetFileManager ();
        SettingsManager GetSettingsManager ();
        void ConvertLegacySettingsIfNeeded ();

        bool LegacyPasscodeExists (string serverName, string userName);
        string GetPasswordForLegacyPasscode (string serverName, string userName, string passcode);
    }
}
