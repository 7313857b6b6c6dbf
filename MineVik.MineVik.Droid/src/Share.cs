/*
 * Implements the shared IShare interface on Android, and the assembly attribute registers it with
 * the Xamarin.Forms DependencyService so shared code can obtain it there. Both methods build an
 * ACTION_SEND intent with a URI in EXTRA_STREAM and start it through a chooser from Forms.Context.
 * ShareFileFromPath points that URI at an existing file and picks a MIME type from the file's
 * extension. ShareImageFromBytes first writes the bytes into a new MediaStore image and then
 * shares that image's content URI. The methods share no state.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;

using MineVik.MobileShared.Interfaces;
using MineVik.Utility;

using System;
using System.IO;

using AndroidUri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.Share))]
namespace MineVik.MineVik.Droid
{
    public class Share : IShare
    {
        /// <summary>
        /// Opens the share chooser for an existing file. A null or empty path or a missing file
        /// does nothing; exceptions go to ExceptionHandler.
        /// </summary>
        public void ShareFileFromPath(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    var fi = new FileInfo(path);
                    if (fi.Exists)
                    {
                        var mimetype = "application/octet-stream";

                        // The extension match ignores case; anything unlisted is sent as
                        // application/octet-stream.
                        switch (fi.Extension.ToUpper())
                        {
                            case ".PDF":
                                mimetype = "application/pdf";
                                break;

                            // A file named "scan.Jpeg" has the Extension ".Jpeg", which ToUpper
                            // turns into ".JPEG", so it matches here and is sent as image/jpeg.
                            case ".JPG":
                            case ".JPEG":
                                mimetype = "image/jpeg";
                                break;

                            case ".PNG":
                                mimetype = "image/png";
                                break;

                            case ".BMP":
                                mimetype = "image/bmp";
                                break;

                            case ".GIF":
                                mimetype = "image/gif";
                                break;

                            case ".TXT":
                                mimetype = "text/plain";
                                break;

                            case ".XML":
                                mimetype = "text/xml";
                                break;

                            case ".DOC":
                            case ".DOCX":
                                mimetype = "application/msword";
                                break;
                        }

                        var intent = new Intent(Intent.ActionSend);
                        intent.SetType(mimetype);

                        var file = new Java.IO.File($@"{path}");
                        // The false argument makes the file readable by every app, not only its
                        // owner, so a receiving app can open it through a plain file URI.
                        file.SetReadable(true, false);

                        AndroidUri outputUri;

                        if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
                        {
                            outputUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.PackageName + ".provider", file);
                        }
                        else
                        {
                            outputUri = AndroidUri.FromFile(file);
                        }

                        intent.PutExtra(Intent.ExtraStream, outputUri);

                        // CreateChooser shows the app picker on every call instead of reusing a
                        // default target.
                        Xamarin.Forms.Forms.Context.StartActivity(Intent.CreateChooser(intent, "Share via"));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Decodes the bytes and re-encodes them as PNG into a new MediaStore image, so each call
        /// adds an image to the shared gallery. Nothing here catches exceptions; they reach the
        /// caller.
        /// </summary>
        public void ShareImageFromBytes(byte[] data)
        {
            // Decoding first means any format BitmapFactory reads is accepted and then stored as
            // PNG. A null array throws at data.Length.
            var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);

            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("image/png");

            ContentValues values = new ContentValues();
            values.Put(MediaStore.Images.Media.InterfaceConsts.Title, "title");
            values.Put(MediaStore.Images.Media.InterfaceConsts.MimeType, "image/png");

            // Insert creates the gallery row and returns its content URI. That same URI is written
            // to and then shared, so the receiving app reads it through the content resolver.
            AndroidUri uri = Xamarin.Forms.Forms.Context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);

            Stream outstream = Xamarin.Forms.Forms.Context.ContentResolver.OpenOutputStream(uri);
            // PNG is lossless, so the quality value 100 has no effect.
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, outstream);
            // The stream is closed before the chooser opens so the PNG bytes are fully written
            // before another app reads the URI.
            outstream.Close();

            intent.PutExtra(Intent.ExtraStream, uri);

            Xamarin.Forms.Forms.Context.StartActivity(Intent.CreateChooser(intent, "Share Image"));
        }
    }
}
