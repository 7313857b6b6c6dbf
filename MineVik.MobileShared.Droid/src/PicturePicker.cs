/*
 * Lets shared code pick images on Android and get them back as JPEG bytes, optionally with
 * thumbnails. A gallery request stores its scale, quality and thumbnail size in fields, opens the
 * system document picker and returns a task. The hosting activity later hands the result to
 * OnActivityResult, which decodes each image, re-encodes it through CreateDeviceImage and
 * completes the task. The camera-roll methods instead query the media store for the newest photos
 * and return them at once, using the same fields and encoder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Droid.Utils;
using MineVik.Utility;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MobileShared.Droid
{
    public class PicturePicker: IPicturePicker
    {
        /// <summary>
        /// Request code used to launch the picker; OnActivityResult does not check it, so the
        /// hosting activity must route results by it.
        /// </summary>
        public static int PICTURE_PICKER_ACTIVITY_REQUEST_CODE = 1000;

        /// <summary>
        /// Settings of the latest request, read when its result arrives, so a newer request changes
        /// how a pending one is encoded.
        /// </summary>
        float scale;
        float compression;
        int thumbnail_width;
        int thumbnail_height;

        /// <summary>
        /// Replaced on every gallery request; only the latest task is completed.
        /// </summary>
        TaskCompletionSource<List<DeviceImage>> PickImageTaskCompletionSource;

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(float scale, float compression)
        {
            // Thumbnail sizes of -1 turn thumbnails off in CreateDeviceImage.
            return GetImagesFromGalleryAsync(scale, compression, -1, -1);
        }

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(float scale, float compression, int thumbnail_width, int thumbnail_height)
        {
            // Uses the default image filter and a count of 10.
            return GetImagesFromGalleryAsync(null, scale, compression, thumbnail_width, thumbnail_height, 10);
        }

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(string[] mime_types, float scale, float compression, int thumbnail_width, int thumbnail_height, int max_img_count)
        {
            this.scale = scale;
            this.compression = compression;
            this.thumbnail_width = thumbnail_width;
            this.thumbnail_height = thumbnail_height;

            Android.Content.Intent intent = new Android.Content.Intent();
            intent.SetAction(Android.Content.Intent.ActionOpenDocument);
            intent.SetType("image/*"); //used image/* as only selected images are required
            intent.AddCategory(Android.Content.Intent.CategoryOpenable);
            
            //files of these types are allowed, if not specified default is "image/*"
            if (mime_types != null)
            {
                intent.PutExtra(Android.Content.Intent.ExtraMimeTypes, mime_types);
            }

            // This count only turns on multi-select; OnActivityResult reads at most a fixed 10
            // items whatever the count is.
            if (max_img_count > 1)
            {
                // allow to select multiple images
                intent.PutExtra(Android.Content.Intent.ExtraAllowMultiple, true);
            }

            Android.App.Activity CurrentActivity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            CurrentActivity.StartActivityForResult(
                Android.Content.Intent.CreateChooser(intent, "Select Picture"),
                MobileShared.Droid.PicturePicker.PICTURE_PICKER_ACTIVITY_REQUEST_CODE);

            PickImageTaskCompletionSource = new TaskCompletionSource<List<DeviceImage>>();
            return PickImageTaskCompletionSource.Task;
        }

        /// <summary>
        /// Decodes each chosen image, at full size or scaled, and completes the pending task with
        /// the list.
        /// </summary>
        public void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            try
            {
                List<DeviceImage> result = new List<DeviceImage>();
                Android.App.Activity CurrentActivity = Xamarin.Forms.Forms.Context as Android.App.Activity;

                if (resultCode == Android.App.Result.Ok && data != null)
                {
                    //a single  image selected
                    if (data.Data != null)
                    {
                        Android.Net.Uri uri = data.Data;

                        Android.Content.ContentResolver cr = CurrentActivity.ContentResolver;
                        using (var inputStream = cr.OpenInputStream(uri))
                        {
                            Bitmap img = null;

                            // Exactly 1.0 decodes at full size; any other value goes through
                            // ImageUtils.ScaleImage.
                            if (scale == 1.0f)
                            {
                                // Decodes bitmap
                                img = BitmapFactory.DecodeStream(inputStream);
                            }
                            else
                            {
                                img = ImageUtils.ScaleImage(inputStream, scale);
                            }

                            // A stream that doesn't decode gives null, and that image is skipped
                            // without an error.
                            if (img != null)
                            {
                                result.Add(CreateDeviceImage(img, UriUtils.GetFilename(uri)));

                                // The bytes are already in the DeviceImage, so the bitmap's native
                                // pixel memory is freed at once.
                                img.Recycle();
                                img.Dispose();
                                img = null;
                            }
                        }
                    }
                    //Multiple images selected
                    else if (data.ClipData != null)
                    {
                        Android.Content.ClipData clipData = data.ClipData;

                        // Selections past the tenth are dropped.
                        for (int idx = 0; idx < clipData.ItemCount && idx < 10; idx++)
                        {
                            Android.Content.ClipData.Item uiImage = clipData.GetItemAt(idx);
                            Android.Net.Uri uri = uiImage.Uri;

                            Android.Content.ContentResolver cr = CurrentActivity.ContentResolver;
                            using (var inputStream = cr.OpenInputStream(uri))
                            {
                                Bitmap img = null;

                                if (scale == 1.0f)
                                {
                                    // Decodes bitmap
                                    img = BitmapFactory.DecodeStream(inputStream);
                                }
                                else
                                {
                                    img = ImageUtils.ScaleImage(inputStream, scale);
                                }
                                
                                if (img != null)
                                {
                                    result.Add(CreateDeviceImage(img, UriUtils.GetFilename(uri)));

                                    img.Recycle();
                                    img.Dispose();
                                    img = null;
                                }
                            }
                        }
                    }

                    PickImageTaskCompletionSource.SetResult(result);
                }
                else
                {
                    // A cancel or a missing intent completes with null.
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                // The error is handled first; TrySetResult then does nothing if the task was
                // already completed.
                PickImageTaskCompletionSource?.TrySetResult(null);
            }
        }



        /// <summary>
        /// Runs synchronously and returns the list directly.
        /// </summary>
        public List<DeviceImage> GetRecentCameraRollAsync(float scale, float compression)
        {
            return GetRecentCameraRollAsync(scale, compression, -1, -1);
        }

        public List<DeviceImage> GetRecentCameraRollAsync(float scale, float compression, int thumbnail_width, int thumbnail_height)
        {
            // Writes the same fields a pending gallery pick relies on; scale is taken from the
            // parameter, not the field.
            this.thumbnail_width = thumbnail_width;
            this.thumbnail_height = thumbnail_height;
            this.compression = compression;

            List<DeviceImage> result = new List<DeviceImage>();

            String[] projection = new[] { MediaStore.Images.ImageColumns.Data, MediaStore.Images.ImageColumns.DateTaken };
            // Newest first by date taken; the Data column holds each image's file path.
            var cursor = Xamarin.Forms.Forms.Context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, projection, null, null, MediaStore.Images.ImageColumns.DateTaken + " DESC");
            if (cursor.MoveToFirst())
            {
                int dataColumn = cursor.GetColumnIndexOrThrow(MediaStore.Images.ImageColumns.Data);
                do
                {
                    string imagePath = cursor.GetString(dataColumn);

                    // Decodes bitmap
                    Bitmap img = null;

                    if (scale == 1.0f)
                    {
                        // Decodes bitmap
                        img = BitmapFactory.DecodeFile(imagePath);
                    }
                    else
                    {
                        img = ImageUtils.ScaleImage(imagePath, scale);
                    }

                    if (img != null)
                    {
                        result.Add(CreateDeviceImage(img, imagePath));

                        img.Recycle();
                        img.Dispose();
                    }
                }
                while (cursor.MoveToNext() && result.Count < 10);
            }
            cursor.Close();

            return result;
        }

        /// <summary>
        /// Re-encodes every image as JPEG whatever its source format, and adds a thumbnail when
        /// both sizes are positive.
        /// </summary>
        DeviceImage CreateDeviceImage(Bitmap image, string filePath)
        {
            DeviceImage reItem = null;

            using (MemoryStream ms = new MemoryStream())
            {
                // Quality is compression × 100 truncated, so compression is expected in 0–1: 0.5
                // gives 50.
                image.Compress(Bitmap.CompressFormat.Jpeg, (int)(this.compression * 100), ms);

                reItem = new DeviceImage()
                {
                    Data = ms.ToArray(),
                    Path = filePath,
                };

                if (thumbnail_width > 0 &&
                   thumbnail_height > 0)
                {
                    // Compress left the stream at its end; rewinding lets the thumbnail be decoded
                    // from the JPEG just written.
                    ms.Position = 0;
                    using (MemoryStream ms2 = new MemoryStream())
                    {
                        Bitmap thumbnail = ImageUtils.DownSampleSizeImage(ms, thumbnail_width, thumbnail_height);
                        thumbnail.Compress(Bitmap.CompressFormat.Jpeg, (int)(this.compression * 100), ms2);

                        reItem.ThumbnailData = ms2.ToArray();
                    }
                }
            }

            return reItem;
        }
    }
}
