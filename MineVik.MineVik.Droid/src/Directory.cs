/*
 * Implements IDirectoryWrapper for Android by passing most calls straight to System.IO.Directory
 * and reading the app's cache folders from the Android application context. OpenFile is the one
 * method with real logic. It picks a MIME type from the file extension and builds a content or
 * file URI depending on the OS version. It then asks another app to view the file, and falls back
 * to a store search for the extension when anything in that path throws. The download, photo and
 * byte-array members are not supported on this platform.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;

using MineVik.Utility.IO;

using Xamarin.Forms;

using FileProvider = Android.Support.V4.Content.FileProvider;

namespace MineVik.MineVik.Droid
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
        /// <summary>
        /// Non-recursive delete; System.IO throws if the directory still holds entries, so use the
        /// two-argument overload to remove a populated tree.
        /// </summary>
        public void Delete(string path)
        {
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
        /// <summary>
        /// ExternalCacheDir can be null when shared storage is unavailable, so the null-conditional
        /// makes this return null rather than throw, and callers must check for it.
        /// </summary>
        public string GetExternalCacheDir()
        {
            return Android.App.Application.Context.ExternalCacheDir?.Path;
        }

        public string GetCacheDir()
        {
            return Android.App.Application.Context.CacheDir?.Path;
        }

        /// <summary>
        /// Does nothing for a null, empty or missing path; otherwise starts an ACTION_VIEW activity
        /// for the file in a new task.
        /// </summary>
        public void OpenFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // Kept when the extension matches no case below, including files with no
                    // extension at all.
                    string Type = "application/octet-stream";

                    // Upper-casing makes the match case-insensitive: "Scan.Jpeg" gives ".JPEG" and
                    // so image/jpeg. Only the last extension counts, so "data.tar.gz" yields ".GZ"
                    // and stays application/octet-stream.
                    switch (Path.GetExtension(path).ToUpper())
                    {
                        case ".JPG":
                        case ".JPEG":
                            Type = "image/jpeg";
                            break;
                        case ".PNG":
                            Type = "image/png";
                            break;
                        case ".BMP":
                            Type = "image/bmp";
                            break;
                        case ".GIF":
                            Type = "image/gif";
                            break;
                        case ".TIFF":
                            Type = "image/tiff";
                            break;
                        case ".SVG":
                            Type = "image/svg+xml";
                            break;
                        case ".TXT":
                            Type = "text/plain";
                            break;
                        case ".XML":
                            Type = "text/xml";
                            break;
                        case ".CSV":
                            Type = "text/csv";
                            break;
                        case ".PDF":
                            Type = "application/pdf";
                            break;
                        case ".DOC":
                        case ".DOCX":
                            Type = "application/msword";
                            break;
                        case ".PPT":
                        case ".PPTX":
                            Type = "application/vnd.ms-powerpoint";
                            break;
                        case ".XLS":
                        case ".XLSX":
                            Type = "application/vnd.ms-excel";
                            break;
                        case ".RTF":
                            Type = "application/rtf";
                            break;
                        case ".ZIP":
                        case ".RAR":
                            Type = "application/zip";
                            break;
                        case ".WMF":
                            Type = "application/x-msmetafile";
                            break;
                        case ".RPT":
                            Type = "application/x-rpt";
                            break;
                        case ".STL":
                            Type = "application/vnd.ms-pkistl";
                            break;
                        case ".GDOC":
                            Type = "application/vnd.google-apps.document";
                            break;
                        case ".GSHEET":
                            Type = "application/vnd.google-apps.spreadsheet";
                            break;
                        case ".GSLIDES":
                            Type = "application/vnd.google-apps.presentation";
                            break;
                        case ".GDRAW":
                            Type = "application/vnd.google-apps.drawing";
                            break;
                        case ".GFORM":
                            Type = "application/vnd.google-apps.form";
                            break;
                    }

                    Java.IO.File file = new Java.IO.File(path);
                    // ownerOnly is false, so the file becomes readable by all users and the file
                    // URI used on older versions can be opened by the receiving app.
                    file.SetReadable(true, false);
                    Android.Net.Uri uriPath;
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        uriPath = FileProvider.GetUriForFile(Forms.Context, Forms.Context.PackageName + ".provider", file);
                    }
                    else
                    {
                        uriPath = Android.Net.Uri.FromFile(file);
                    }

                    var intent = new Intent(Intent.ActionView);
                    intent.SetDataAndType(uriPath, Type);
                    // GrantReadUriPermission lets the viewer read the content URI; NewTask is
                    // required because Forms.Context need not be an Activity.
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument | ActivityFlags.NewTask);
                    Forms.Context.StartActivity(intent);

                }
            }
            catch
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(string.Format("market://search?q={0}", Path.GetExtension(path))));
                intent.SetFlags(ActivityFlags.NewDocument | ActivityFlags.NewTask);
                Forms.Context.StartActivity(intent);
            }
        }

        /// <summary>
        /// Directory.Move also moves a single file, so this serves files and folders alike; it
        /// throws if the destination already exists.
        /// </summary>
        public void MoveFile(string srcPath, string dstPath)
        {
            System.IO.Directory.Move(srcPath, dstPath);
        }

        /// <summary>
        /// This and the next two members are not implemented on Android and always throw
        /// NotSupportedException.
        /// </summary>
        public string GetDownloadsDir()
        {
            throw new NotSupportedException();
        }

        public string GetPhotosDir()
        {
            throw new NotSupportedException();
        }

        public void OpenFile(byte[] data, string filename)
        {
            throw new NotSupportedException();
        }
    }
}
