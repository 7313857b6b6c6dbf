/*
 * Exposes file-system and Android storage operations behind IDirectoryWrapper and registers itself
 * with the Xamarin.Forms DependencyService through the assembly attribute, so shared code can
 * resolve it without a platform reference. Most members pass straight to System.IO, while the
 * folder getters read Android context or public storage directories and turn a missing folder into
 * null. Opening a file builds a view intent from an extension-based MIME type and a content or
 * file Uri. The byte-array overload first writes the data to a temporary file and then follows
 * that same path.
 */
using Android.Content;

using MineVik.Utility.IO;

using Java.IO;

using Environment = Android.OS.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.Directory))]
namespace MineVik.MobileShared.Android
{
    public class Directory : IDirectoryWrapper
    {
        public bool Exists(string dir)
        {
            return System.IO.Directory.Exists(dir);
        }

        public void CreateDirectory(string dir)
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        public void Delete(string path)
        {
            // Non-recursive: System.IO throws if the directory still holds files or
            // subdirectories, so use the overload below with recursive set to true to remove
            // contents.
            System.IO.Directory.Delete(path);
        }

        public void Delete(string path, bool recursive)
        {
            System.IO.Directory.Delete(path, recursive);
        }

        public string[] GetFiles(string path)
        {
            return System.IO.Directory.GetFiles(path);
        }

        public string GetExternalCacheDir()
        {
            // ExternalCacheDir is null when shared storage is unavailable, for example when it is
            // unmounted, so callers must handle a null path.
            Java.IO.File OutputDirPath = global::Android.App.Application.Context.ExternalCacheDir;

            return (OutputDirPath != null) ? OutputDirPath.Path : null;
        }

        public string GetCacheDir()
        {
            Java.IO.File OutputDirPath = global::Android.App.Application.Context.CacheDir;

            return (OutputDirPath != null) ? OutputDirPath.Path : null;
        }

        public string GetDownloadsDir()
        {
            // Public Downloads folder on shared storage, not an app-private location.
            Java.IO.File OutputDirPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);

            return (OutputDirPath != null) ? OutputDirPath.Path : null;
        }

        public string GetPhotosDir()
        {
            Java.IO.File OutputDirPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);

            return (OutputDirPath != null) ? OutputDirPath.Path : null;
        }

        public void OpenFile(string path)
        {
            try
            {
                // A null, empty or missing path does nothing and never reaches the catch block, so
                // the caller gets no signal that nothing was opened.
                if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                {
                    // Fallback for any extension not listed below; the match uses only the
                    // upper-cased last extension, so "scan.Jpeg" and "scan.JPG" both give
                    // image/jpeg, while "backup.tar.gz" is matched as ".GZ" and keeps this
                    // default.
                    string mimeType = "application/octet-stream";

                    switch (System.IO.Path.GetExtension(path).ToUpper())
                    {
                        case ".JPG":
                        case ".JPEG":
                            mimeType = "image/jpeg";
                            break;
                        case ".PNG":
                            mimeType = "image/png";
                            break;
                        case ".BMP":
                            mimeType = "image/bmp";
                            break;
                        case ".GIF":
                            mimeType = "image/gif";
                            break;
                        case ".TIFF":
                            mimeType = "image/tiff";
                            break;
                        case ".SVG":
                            mimeType = "image/svg";
                            break;
                        case ".TXT":
                            mimeType = "text/plain";
                            break;
                        case ".XML":
                            mimeType = "text/xml";
                            break;
                        case ".CSV":
                            mimeType = "text/csv";
                            break;
                        case ".PDF":
                            mimeType = "application/pdf";
                            break;
                        case ".DOC":
                        case ".DOCX":
                            mimeType = "application/msword";
                            break;
                        case ".PPT":
                        case ".PPTX":
                            mimeType = "application/vnd.ms-powerpoint";
                            break;
                        case ".XLS":
                        case ".XLSX":
                            mimeType = "application/vnd.ms-excel";
                            break;
                        case ".RTF":
                            mimeType = "application/rtf";
                            break;
                        case ".ZIP":
                        case ".RAR":
                            mimeType = "application/zip";
                            break;
                        case ".WMF":
                            mimeType = "application/x-msmetafile";
                            break;
                        case ".RPT":
                            mimeType = "application/x-rpt";
                            break;
                        case ".STL":
                            mimeType = "application/vnd.ms-pkistl";
                            break;
                        case ".GDOC":
                            mimeType = "application/vnd.google-apps.document";
                            break;
                        case ".GSHEET":
                            mimeType = "application/vnd.google-apps.spreadsheet";
                            break;
                        case ".GSLIDES":
                            mimeType = "application/vnd.google-apps.presentation";
                            break;
                        case ".GDRAW":
                            mimeType = "application/vnd.google-apps.drawing";
                            break;
                        case ".GFORM":
                            mimeType = "application/vnd.google-apps.form";
                            break;
                    }

                    Java.IO.File file = new Java.IO.File(path);
                    file.SetReadable(true, false);

                    global::Android.Net.Uri uri;

                    var intent = new Intent(Intent.ActionView);

                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 24)
                    {
                        uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, (Xamarin.Forms.Forms.Context).PackageName + ".provider", file);
                    }
                    else
                    {
                        uri = global::Android.Net.Uri.FromFile(file);
                    }

                    intent.SetDataAndType(uri, mimeType);

                    // GrantReadUriPermission lets the receiving viewer read the content Uri;
                    // NewTask allows the start from a context that is not an activity.
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

                    (Xamarin.Forms.Forms.Context).StartActivity(intent);
                }
            }
            catch (System.Exception)
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(global::Android.Net.Uri.Parse(string.Format("market://search?q={0}", System.IO.Path.GetExtension(path))));
                intent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);
                (Xamarin.Forms.Forms.Context).StartActivity(intent);
            }
        }

        public void OpenFile(byte[] data, string filename)
        {
            // The file lands in the temp directory under the given name, replacing any earlier
            // file with that name.
            string filepath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);
            System.IO.File.WriteAllBytes(filepath, data);
            OpenFile(filepath);
        }

        public void MoveFile(string srcPath, string destPath)
        {
            // Directory.Move also accepts a file path, so this moves files as well as directories;
            // it throws if destPath already exists.
            System.IO.Directory.Move(srcPath, destPath);
        }
    }
}
