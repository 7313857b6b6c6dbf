/*
 * Gives shared code access to the Share folder in the external cache, which MediaPicker fills with
 * copied files. The listing returns full paths, or null when the folder doesn't exist. Reading a
 * file returns its bytes, or null when the file is absent. Clearing deletes every file and
 * subfolder but keeps the folder itself.
 */
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.Interfaces;
using System.IO.Compression;
using MineVik.Utility;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.SharedMedia))]
namespace MineVik.MineVik.Droid
{
    public class SharedMedia : ISharedMedia
    {
        public string[] GetSharedListDirectoryContents()
        {
            Activity context = (Xamarin.Forms.Forms.Context as MainActivity);
            var targetDirName = context.ExternalCacheDir?.ToString() + "/Share/";
            if (Directory.Exists(targetDirName))
            {
                return Directory.GetFiles(targetDirName);
            }
            else
            {
                return null;
            }
        }

        public byte[] GetSharedFile(string file_path)
        {
            if (File.Exists(file_path))
            {
                return File.ReadAllBytes(file_path);
            }
            else
            {
                return null;
            }
        }

        public void ClearSharedDirectory()
        {
            Activity context = (Xamarin.Forms.Forms.Context as MainActivity);
            var targetDirName = context.ExternalCacheDir?.ToString() + "/Share/";
            DirectoryInfo dir_info = new DirectoryInfo(targetDirName);
            // DirectoryInfo.GetFiles throws DirectoryNotFoundException if the folder was never
            // created.
            foreach (FileInfo file in dir_info.GetFiles())
                file.Delete();

            // Subfolders are deleted recursively with all their contents.
            foreach (DirectoryInfo subDirectory in dir_info.GetDirectories())
                subDirectory.Delete(true);
        }
    }
}
