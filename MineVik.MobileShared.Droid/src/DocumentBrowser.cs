/*
 * Opens the system document picker for shared code and returns the chosen files as in-memory
 * bytes. GetMediaFromGalleryAsync builds the picker intent, launches it and returns a pending
 * task. The hosting activity later passes the picker's result to OnActivityResult, which reads
 * each chosen URI through the content resolver and completes that task. The completion source and
 * the file cap are fields, so they link the request to its result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using MineVik.Utility;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Droid.Utils;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MobileShared.Droid
{
    public class DocumentBrowser : IDocumentBrowser
    {
        /// <summary>
        /// Request code for StartActivityForResult; the hosting activity can compare against it to
        /// route results here, since OnActivityResult does not check it.
        /// </summary>
        public static int DOCUMENT_BROWSER_ACTIVITY_REQUEST_CODE = 9807;

        /// <summary>
        /// Each request replaces this source, so only the most recent request's task is completed.
        /// </summary>
        TaskCompletionSource<List<DeviceMedia>> PickDocumentsTaskCompletionSource;

        int MaxFileCount;

        public DocumentBrowser()
        { }

        public Task<List<DeviceMedia>> GetMediaFromGalleryAsync(string[] ext_types, int max_file_count)
        {
            Android.Content.Intent intent = new Android.Content.Intent();
            intent.SetAction(Android.Content.Intent.ActionOpenDocument);

            // arrange for any kind of file type
            intent.SetType("*/*"); // ex: application/pdf
            intent.AddCategory(Android.Content.Intent.CategoryOpenable);

            if (ext_types != null)
            {
                List<string> mime_types = new List<string>();

                foreach (string ext_type in ext_types)
                {
                    // Extensions are looked up without a leading dot, as in "pdf"; an extension
                    // the map doesn't know adds a null entry.
                    mime_types.Add(MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext_type)); //http://developer.android.com/guide/appendix/media-formats.html
                }

                // specify media mime types to filter file opening dialog, (String array for new api)
                intent.PutExtra(Android.Content.Intent.ExtraMimeTypes, mime_types.ToArray());
            }

            // This only turns on multi-select. The count is not passed to the picker, and reading
            // stops after max_file_count items.
            MaxFileCount = max_file_count;
            if (max_file_count > 1)
            {
                // allow to select multiple files (new api 18)
                intent.PutExtra(Android.Content.Intent.ExtraAllowMultiple, true);
            }

            Android.App.Activity CurrentActivity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            CurrentActivity.StartActivityForResult(
                Android.Content.Intent.CreateChooser(intent, "Documents"),
                DOCUMENT_BROWSER_ACTIVITY_REQUEST_CODE);

            // The task is only completed later, in OnActivityResult, so creating it after the
            // launch still works for a result that comes back afterwards.
            PickDocumentsTaskCompletionSource = new TaskCompletionSource<List<DeviceMedia>>();
            return PickDocumentsTaskCompletionSource.Task;
        }

        public void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            try
            {
                List<DeviceMedia> result = new List<DeviceMedia>();
                Android.App.Activity CurrentActivity = Xamarin.Forms.Forms.Context as Android.App.Activity;

                // A cancelled pick or a missing intent completes the task with null, not with an
                // empty list.
                if (resultCode == Android.App.Result.Ok && data != null)
                {
                    // a file opened
                    if (data.Data != null)
                    {
                        // Single pick: the whole content is copied into memory, and the name is
                        // taken from UriUtils.GetFilename.
                        DeviceMedia m = new DeviceMedia() { Path = UriUtils.GetFilename(data.Data) };
                        
                        Android.Content.ContentResolver cr = CurrentActivity.ContentResolver;
                        using (var inputStream = cr.OpenInputStream(data.Data))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                inputStream.CopyTo(ms);
                                m.Data = ms.ToArray();
                            }
                        }

                        result.Add(m);
                    }
                    // multiple file selected
                    else if (data.ClipData != null)
                    {
                        Android.Content.ClipData clipData = data.ClipData;

                        // At most max_file_count items are read, and further selections are dropped.
                        for (int idx = 0; idx < clipData.ItemCount && idx < MaxFileCount; idx++)
                        {
                            Android.Content.ClipData.Item uiImage = clipData.GetItemAt(idx);
                            DeviceMedia m = new DeviceMedia() { Path = UriUtils.GetFilename(uiImage.Uri) };

                            Android.Content.ContentResolver cr = CurrentActivity.ContentResolver;
                            using (var inputStream = cr.OpenInputStream(uiImage.Uri))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    inputStream.CopyTo(ms);
                                    m.Data = ms.ToArray();
                                }
                            }

                            result.Add(m);
                        }
                    }

                    // A successful result with neither Data nor ClipData completes with an empty
                    // list.
                    PickDocumentsTaskCompletionSource.SetResult(result);
                }
                else
                {
                    PickDocumentsTaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                // TrySetResult avoids a second exception if the task was already completed, and ?.
                // covers a result that arrives when no request has been made.
                PickDocumentsTaskCompletionSource?.TrySetResult(null);
            }
        }
    }
}
