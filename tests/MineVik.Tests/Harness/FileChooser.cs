using System;
using System.IO;

namespace MineVik.Tests.Harness
{
    /// <summary>
    /// What the user picks in the device's file chooser: the Android stand-in answers a request for
    /// content with the files in the folder ANDROID_PICK_DIR (set here, one fresh folder for the run).
    /// </summary>
    public static class FileChooser
    {
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "minevik-pick-" + Guid.NewGuid().ToString("N"));

        static FileChooser()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("ANDROID_PICK_DIR", Folder);
        }

        /// <summary>The user will pick this file (with the others put here).</summary>
        public static void Pick(string name, byte[] content) => File.WriteAllBytes(Path.Combine(Folder, name), content);

        /// <summary>The user picks nothing: the chooser is left.</summary>
        public static void Clear()
        {
            foreach (string file in Directory.GetFiles(Folder))
                File.Delete(file);
        }
    }
}
