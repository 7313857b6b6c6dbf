/*
 * Backs the shared IO directory interface on Android. It offers direct calls to System.IO, lookups
 * of the app's cache folders and of the public Downloads and Pictures folders, and a way to open a
 * file in another app. OpenFile picks a MIME type from the extension, turns the path into a URI
 * the other app may read, and sends a view intent; if any of that throws, it opens a store search
 * instead. The byte-array overload writes to the temp folder first and then takes the same path.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MineVik.Utility.IO;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MineVik.MobileShared.Droid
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
            // Without the recursive flag, deleting a directory that still holds entries throws.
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
            // The app's external cache can be unavailable, for example when shared storage is not
            // mounted; null is then passed through instead of a path.
            Java.IO.File dirFile = Android.App.Application.Context.ExternalCacheDir;
            return dirFile == null ? null : dirFile.Path;
        }

        public string GetCacheDir()
        {
            Java.IO.File dirFile = Android.App.Application.Context.CacheDir;
            return dirFile == null ? null : dirFile.Path;
        }

        public string GetDownloadsDir()
        {
            // These are public shared folders on external storage, not app-private ones; as above,
            // a null folder gives a null path.
            Java.IO.File dirFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            return dirFile == null ? null : dirFile.Path;
        }

        public string GetPhotosDir()
        {
            Java.IO.File dirFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            return dirFile == null ? null : dirFile.Path;
        }

        public void OpenFile(string path)
        {
            try
            {
                // A null, empty or missing path is ignored: nothing opens and no error is raised.
                if (String.IsNullOrEmpty(path) == false && File.Exists(path))
                {
                    string mimeType = "application/octet-stream";

                    //https://developer.android.com/guide/appendix/media-formats
                    string ext = System.IO.Path.GetExtension(path);
                    // Matching uses the upper-cased extension with its dot, so "photo.Jpg" maps to
                    // image/jpeg; unknown or missing extensions keep the generic octet-stream
                    // type.
                    switch(ext.ToUpper())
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
                        //google forms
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
                    // The second argument false makes the file readable by everyone, not just its
                    // owner, so the viewing app can open it.
                    file.SetReadable(true, false);

                    Android.Net.Uri pickedUri;
                    // From Android N (API 24) on, plain file URIs can't be handed to other apps,
                    // so a content URI is built through a FileProvider whose authority is the
                    // package name plus ".provider"; that authority must match a provider declared
                    // for the app. Older versions pass a file URI.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
                    {
                        pickedUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.PackageName + ".provider", file);
                    }
                    else
                    {
                        pickedUri = Android.Net.Uri.FromFile(file);
                    }

                    Intent intent = new Intent(Intent.ActionView);
                    
                    intent.SetDataAndType(pickedUri, mimeType);
                    // GrantReadUriPermission gives the receiving app temporary read access to the
                    // content URI.
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset | ActivityFlags.GrantReadUriPermission);

                    Xamarin.Forms.Forms.Context.StartActivity(intent);
                }
            }
            catch (Exception ex)
            {
                // due to lack to display support for the corresponding file type

                //go to google play and allow user to download app for the relavant file type. 

                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(String.Format("market://search?q={0}", 
                    Path.GetExtension(path))));
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);

                Xamarin.Forms.Forms.Context.StartActivity(intent);
            }
        }

        /// <summary>
        /// Writes the bytes into the temp folder under the given name, replacing any file already
        /// there, then opens that path like any other.
        /// </summary>
        public void OpenFile(byte[] data, string filename)
        {
            string tempPath = Path.GetTempPath();
            string path = Path.Combine(tempPath, filename);

            File.WriteAllBytes(path, data);

            OpenFile(path);
        }

        public void MoveFile(string srcPath, string destPath)
        {
            // Directory.Move throws if destPath already exists.
            System.IO.Directory.Move(srcPath, destPath);
        }
    }
}
