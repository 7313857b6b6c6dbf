/*
 * Lets shared code pick files through an Android chooser and get back local copies of them.
 * GetMediaFromGalleryAsync starts the chooser on MainActivity and returns the task of a fresh
 * TaskCompletionSource. The activity's result is then handed to OnActivityResult, which copies
 * each picked item into the Share folder of the external cache and completes that task with the
 * copied paths. A non-OK result, missing data or a failed copy completes it with null. SharedMedia
 * lists and clears the same Share folder.
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using MineVik.MobileShared.Android.Utils;
using MineVik.Utility;
using MineVik.MineVik.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;

using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.MediaPicker))]
namespace MineVik.MineVik.Droid
{
    public class MediaPicker : IMediaPicker
    {
        /// <summary>
        /// Request code given to StartActivityForResult; OnActivityResult does not check it.
        /// </summary>
        public static int MEDIA_PICKER_ACTIVITY_REQUEST_CODE = 2000;
        

        /// <summary>
        /// Set by each GetMediaFromGalleryAsync call; OnActivityResult completes whichever one is
        /// current.
        /// </summary>
        private TaskCompletionSource<List<String>> PickMediaTaskCompletionSource;

        public Task<List<String>> GetMediaFromGalleryAsync()
        {
            Intent intent = new Intent();
            // Any MIME type, more than one item allowed, and only items that can be opened as a
            // stream.
            intent.SetType("*/*");
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetAction(Intent.ActionGetContent);
            (Xamarin.Forms.Forms.Context as MainActivity).StartActivityForResult(
                Intent.CreateChooser(intent, "Recent"),
                MEDIA_PICKER_ACTIVITY_REQUEST_CODE);

            this.PickMediaTaskCompletionSource = new TaskCompletionSource<List<String>>();

            return this.PickMediaTaskCompletionSource.Task;
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                List<String> files = new List<String>();

                Activity context = (Xamarin.Forms.Forms.Context as Activity);
                // If ExternalCacheDir is null, the concatenation yields just "/Share/".
                var targetDirName = context.ExternalCacheDir?.ToString() + "/Share/";
                Directory.CreateDirectory(targetDirName);

                if (resultCode == Result.Ok && data != null)
                {
                    // A single pick arrives in Data; several picks arrive in ClipData instead.
                    if (data.Data != null)
                    {
                        String filePath = GetTargetPath(targetDirName, data.Data);
                        files.Add(filePath);

                        // FileMode.Create overwrites a file of the same name already in the
                        // folder.
                        using (var stream = context.ContentResolver.OpenInputStream(data.Data))
                        {
                            using (var streamDestination = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                            {
                                stream.CopyTo(streamDestination);
                            }
                        }
                    } else if (data.ClipData != null)
                    {
                        ClipData clipData = data.ClipData;
                        // At most the first ten items are copied; e.g. with 12 picked, indexes 0
                        // to 9 are kept.
                        for (int i = 0; i < clipData.ItemCount && i < 10; i++)
                        {
                            ClipData.Item currentItem = clipData.GetItemAt(i);

                            String filePath = GetTargetPath(targetDirName, currentItem.Uri);
                            files.Add(filePath);

                            using (var stream = context.ContentResolver.OpenInputStream(currentItem.Uri))
                            {
                                using (var streamDestination = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                                {
                                    stream.CopyTo(streamDestination);
                                }
                            }
                        }
                    }

                    

                    PickMediaTaskCompletionSource.SetResult(files);
                }
                else
                {
                    PickMediaTaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                // If copying throws, the task completes with null as for a cancel.
                ExceptionHandler.HandleException(ex, true);
                PickMediaTaskCompletionSource?.TrySetResult(null);
            }
        }

        /// <summary>
        /// Path.GetFileName keeps only the part after the last separator, so "a/b.jpg" becomes
        /// "b.jpg" inside targetDirName. Empty, "." and ".." throw, which OnActivityResult turns
        /// into a null result.
        /// </summary>
        private static String GetTargetPath(String targetDirName, Uri uri)
        {
            String fileName = Path.GetFileName(UriUtils.GetFilename(uri));
            if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                throw new IOException("Invalid file name");
            }
            return targetDirName + fileName;
        }
    }
}
