/*
 * Lets shared code pick documents through the Android system picker and receive their names and
 * bytes asynchronously. GetMediaFromGalleryAsync launches the picker and returns a task held in a
 * TaskCompletionSource field. The hosting activity must forward its activity result to
 * OnActivityResult on this same instance, which reads each picked Uri into memory and completes
 * that task. The count limit is kept in a field between the two calls, and a new request replaces
 * the pending task.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.App;
using Android.Webkit;

using Xamarin.Forms;

using MineVik.MobileShared.Models;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;
using MineVik.MobileShared.Android.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.DocumentBrowser))]
namespace MineVik.MobileShared.Android
{
    public class DocumentBrowser : IDocumentBrowser
    {
        /// <summary>
        /// Request code the hosting activity can compare before forwarding a result here;
        /// OnActivityResult itself does not check it.
        /// </summary>
        public static int DOCUMENT_BROWSER_ACTIVITY_REQUEST_CODE = 9807;

        private TaskCompletionSource<List<DeviceMedia>> PickDocumentsTaskCompletionSource;

        private int MaxFileCount;

        public DocumentBrowser() { }

        public Task<List<DeviceMedia>> GetMediaFromGalleryAsync(string[] ext_types, int max_file_count)
        {
            Intent i = new Intent();
            i.SetAction(Intent.ActionOpenDocument);
            i.SetType("*/*");
            i.AddCategory(Intent.CategoryOpenable);

            if (ext_types != null)
            {
                List<string> ext_list = new List<string>();
                foreach (string ext in ext_types) ext_list.Add(MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext));
                i.PutExtra(Intent.ExtraMimeTypes, ext_list.ToArray());
            }

            // Multiple selection is enabled only for counts above 1; the cap applied in
            // OnActivityResult is max_file_count.
            MaxFileCount = max_file_count;
            if (max_file_count > 1) i.PutExtra(Intent.ExtraAllowMultiple, true);

            (Xamarin.Forms.Forms.Context as Activity)
                .StartActivityForResult(Intent.CreateChooser(i, "Documents"), DOCUMENT_BROWSER_ACTIVITY_REQUEST_CODE);

            // The task is created after the picker starts, and the field is replaced on each call,
            // so only the latest request receives a result.
            PickDocumentsTaskCompletionSource = new TaskCompletionSource<List<DeviceMedia>>();
            return PickDocumentsTaskCompletionSource.Task;
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                var results = new List<DeviceMedia>();
                var activity = (Xamarin.Forms.Forms.Context as Activity);
                // A cancelled picker or missing data completes the task with null, while a
                // successful pick with no Uris yields an empty list.
                if (resultCode == Result.Ok && data != null)
                {
                    // A single pick arrives in Data and several picks in ClipData; only one of the
                    // two branches is read.
                    if (data.Data != null)
                    {
                        DeviceMedia device_media = new DeviceMedia
                        {
                            Path = UriUtils.GetFilename(data.Data)
                        };

                        // The whole document is copied into memory, so each picked file costs its
                        // full size in the Data array.
                        using (var stream = activity.ContentResolver.OpenInputStream(data.Data))
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            device_media.Data = ms.ToArray();
                        }

                        results.Add(device_media);
                    }
                    else if (data.ClipData != null)
                    {
                        ClipData clipData = data.ClipData;

                        // At most max_file_count items are taken.
                        for (int i = 0; i < clipData.ItemCount && i < MaxFileCount; i++)
                        {
                            ClipData.Item item = clipData.GetItemAt(i);

                            DeviceMedia device_media = new DeviceMedia
                            {
                                Path = UriUtils.GetFilename(item.Uri)
                            };

                            using (var stream = activity.ContentResolver.OpenInputStream(item.Uri))
                            using (var ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                device_media.Data = ms.ToArray();
                            }

                            results.Add(device_media);
                        }
                    }

                    PickDocumentsTaskCompletionSource.SetResult(results);
                }
                else
                {
                    PickDocumentsTaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception e)
            {
                // If reading throws, the exception is handled and the task is completed with null.
                ExceptionHandler.HandleException(e, true);
                // TrySetResult avoids a second exception when the task is already completed, and
                // the null-conditional covers a result arriving before any request created the
                // task.
                PickDocumentsTaskCompletionSource?.TrySetResult(null);
            }
        }
    }
}
