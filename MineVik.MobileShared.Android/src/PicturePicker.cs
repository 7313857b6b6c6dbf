/*
 * Lets the user pick images through the system document picker, or reads the newest images from
 * the device media store, and returns each one as JPEG bytes with an optional thumbnail. Picking
 * is split across two calls: GetImagesFromGalleryAsync stores the scale, quality and thumbnail
 * size in fields, launches the picker and hands back a pending task, and OnActivityResult later
 * decodes the chosen images and completes that task. CreateDeviceImage reads the same fields, so
 * every result uses the settings of the most recent call. Both paths return at most ten images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.PicturePicker))]
namespace MineVik.MobileShared.Android
{
    public class PicturePicker : IPicturePicker
    {
        /// <summary>
        /// Kept between the request and OnActivityResult; a second request made before the result
        /// arrives overwrites them.
        /// </summary>
        private float scale;
        private float compression;
        private int thumbnail_width;
        private int thumbnail_height;

        /// <summary>
        /// Passed to StartActivityForResult; OnActivityResult does not check the request code, so
        /// the match has to be made before it is called.
        /// </summary>
        public static int PICTURE_PICKER_ACTIVITY_REQUEST_CODE = 1000;

        /// <summary>
        /// Replaced on each request, so OnActivityResult completes only the most recent task.
        /// </summary>
        TaskCompletionSource<List<DeviceImage>> PickImageTaskCompletionSource { set; get; }

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(float scale, float compression)
        {
            // A size of -1 turns thumbnails off, because CreateDeviceImage makes one only when
            // both sizes are positive.
            return GetImagesFromGalleryAsync(scale, compression, -1, -1);
        }

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(float scale, float compression, int thumbnail_width, int thumbnail_height)
        {
            // No MIME filter, and a count of 10, which turns on multiple selection.
            return GetImagesFromGalleryAsync(null, scale, compression, thumbnail_width, thumbnail_height, 10);
        }

        public Task<List<DeviceImage>> GetImagesFromGalleryAsync(string[] mime_types, float scale, float compression, int thumbnail_width, int thumbnail_height, int max_img_count)
        {
            this.scale = scale;
            this.compression = compression;
            this.thumbnail_width = thumbnail_width;
            this.thumbnail_height = thumbnail_height;

            var currentActivity = Forms.Context as Activity;

            Intent intent = new Intent();
            intent.SetAction(Intent.ActionOpenDocument);
            intent.SetType("image/*");
            intent.AddCategory(Intent.CategoryOpenable);

            if (mime_types != null)
                intent.PutExtra(Intent.ExtraMimeTypes, mime_types);

            // Multiple selection is offered only when more than one image is wanted; a count of 1
            // or less gives a single-pick picker.
            if (max_img_count > 1)
                intent.PutExtra(Intent.ExtraAllowMultiple, true);

            currentActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), PICTURE_PICKER_ACTIVITY_REQUEST_CODE);

            // The result arrives later through OnActivityResult, after this method has returned
            // the task.
            PickImageTaskCompletionSource = new TaskCompletionSource<List<DeviceImage>>();
            return PickImageTaskCompletionSource.Task;
        }

        /// <summary>
        /// Result.Ok with data completes the task with a list, which is empty if nothing decodes; a
        /// cancel or missing data completes it with null rather than an empty list.
        /// </summary>
        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                var ImagesPicked = new List<DeviceImage>();

                var currentActivity = Forms.Context as Activity;

                if (resultCode == Result.Ok && data != null)
                {
                    var uri = data.Data;
                    var clipData = data.ClipData;

                    // A single pick arrives in Data and a multiple pick in ClipData; when Data is
                    // set, ClipData is ignored.
                    if (uri != null)
                    {
                        // single image
                        using (Stream stream = currentActivity.ContentResolver.OpenInputStream(uri))
                        {
                            Bitmap bitmap = null;
                            // At scale 1 the stream is decoded as it is; any other scale goes
                            // through ImageUtils.ScaleImage.
                            if (scale == 1F)
                            {
                                bitmap = BitmapFactory.DecodeStream(stream);
                            }
                            else
                            {
                                bitmap = ImageUtils.ScaleImage(stream, scale);
                            }

                            if (bitmap != null)
                            {
                                ImagesPicked.Add(CreateDeviceImage(bitmap, UriUtils.GetFilename(uri)));
                                // The bitmap is freed as soon as its JPEG bytes exist, so only one
                                // decoded bitmap is held at a time.
                                bitmap.Recycle();
                                bitmap.Dispose();
                                bitmap = null;
                            }
                        }
                    }
                    else if (clipData != null)
                    {
                        // multiple ftiles
                        for (int n = 0; n < clipData.ItemCount; ++n)
                        {
                            // Fixed cap of 10 items regardless of max_img_count; an 11th or later
                            // selection is dropped.
                            if (n >= 10)
                                break;

                            global::Android.Net.Uri _uri = clipData.GetItemAt(n).Uri;

                            using (Stream stream = currentActivity.ContentResolver.OpenInputStream(_uri))
                            {
                                Bitmap bitmap = null;
                                if (scale == 1F)
                                {
                                    bitmap = BitmapFactory.DecodeStream(stream);
                                }
                                else
                                {
                                    bitmap = ImageUtils.ScaleImage(stream, scale);
                                }

                                if (bitmap != null)
                                {
                                    ImagesPicked.Add(CreateDeviceImage(bitmap, UriUtils.GetFilename(_uri)));
                                    bitmap.Recycle();
                                    bitmap.Dispose();
                                    bitmap = null;
                                }
                            }
                        }
                    }

                    PickImageTaskCompletionSource.SetResult(ImagesPicked);
                }
                else
                {
                    // Cancelled
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                // TrySetResult does not throw if the task was already completed, and ?. covers the
                // case where no request has run.
                PickImageTaskCompletionSource?.TrySetResult(null);
            }
        }

        /// <summary>
        /// Uses the same -1 sentinel as the gallery overload, so no thumbnails are made.
        /// </summary>
        public List<DeviceImage> GetRecentCameraRollAsync(float scale, float compression)
        {
            return GetRecentCameraRollAsync(scale, compression, -1, -1);
        }

        /// <summary>
        /// Unlike the gallery path, scale comes straight from the parameter and is not stored;
        /// compression and thumbnail size are stored because CreateDeviceImage reads them from the
        /// fields. It runs synchronously and returns a finished list.
        /// </summary>
        public List<DeviceImage> GetRecentCameraRollAsync(float scale, float compression, int thumbnail_width, int thumbnail_height)
        {
            this.thumbnail_width = thumbnail_width;
            this.thumbnail_height = thumbnail_height;
            this.compression = compression;

            List<DeviceImage> imagesFound = new List<DeviceImage>();
            string[] projection = {
                MediaStore.Images.Media.InterfaceConsts.Data,
                MediaStore.Images.ImageColumns.DateTaken
            };

            // Rows come newest first by DateTaken, and only the file path column is read.
            var cursor = Xamarin.Forms.Forms
                  .Context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri,
                                      projection, // Which columns to return
                                      null,       // Which rows to return (all rows)
                                      null,       // Selection arguments (none)
                                      MediaStore.Images.Media.InterfaceConsts.DateTaken + " DESC" // Ordering
                                      );
            // An empty result skips the loop and returns an empty list.
            if (cursor.MoveToFirst())
            {
                do
                {
                    int dataColumn = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);

                    string filePath = cursor.GetString(dataColumn);

                    Bitmap bitmap = null;
                    if (scale == 1F)
                    {
                        // Decodes by file path; a file that cannot be decoded gives null and is
                        // skipped without counting.
                        bitmap = BitmapFactory.DecodeFile(filePath);
                    }
                    else
                    {
                        bitmap = ImageUtils.ScaleImage(filePath, scale);
                    }

                    // The loop condition stops once 10 images have been added: after the 10th add,
                    // Count is 10 and no further row is processed.
                    if (bitmap != null)
                    {
                        imagesFound.Add(CreateDeviceImage(bitmap, filePath));
                        bitmap.Recycle();
                        bitmap.Dispose();
                    }
                } while (cursor.MoveToNext() && imagesFound.Count < 10);
            }

            cursor.Close();

            return imagesFound;
        }

        /// <summary>
        /// Encodes the bitmap as JPEG at quality compression × 100, so 0.5 gives 50. Path holds a
        /// file name for picked images and a full file path for camera-roll images.
        /// </summary>
        private DeviceImage CreateDeviceImage(Bitmap image, string filePath)
        {
            DeviceImage result = null;

            using (var stream = new MemoryStream())
            {
                image.Compress(Bitmap.CompressFormat.Jpeg, (int)(compression * 100), stream);

                result = new DeviceImage
                {
                    Data = stream.ToArray(),
                    Path = filePath
                };

                if (thumbnail_width > 0 && thumbnail_height > 0)
                {
                    using (var thumbStream = new MemoryStream())
                    {
                        // Rewinds so the downsampler reads the JPEG just written from its start;
                        // the thumbnail is therefore made from the compressed image rather than
                        // the original bitmap, and it is compressed again at the same quality.
                        stream.Position = 0;
                        Bitmap downsizeImage = ImageUtils.DownSampleSizeImage(stream, thumbnail_width, thumbnail_height);
                        downsizeImage.Compress(Bitmap.CompressFormat.Jpeg, (int)(compression * 100), thumbStream);

                        result.ThumbnailData = thumbStream.ToArray();
                    }
                }
            }
            return result;
        }
    }
}
