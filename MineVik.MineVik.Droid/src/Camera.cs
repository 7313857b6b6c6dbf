/*
 * Captures a photo with the system camera app and returns it as recompressed JPEG bytes. Both
 * entry points send the camera's output to one shared temp file through a FileProvider URI. The
 * Task overloads start the camera on MainActivity themselves, while the callback overload raises
 * ShowCameraActivity so a subscriber starts it. Either way the host must forward the activity
 * result to OnActivityResult. That method rotates the photo by its EXIF orientation, scales and
 * recompresses it into the same file, reads the bytes back, and deletes the file. Whether
 * _Callback is set decides if the result goes to the callback or to the pending task.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;

using AndroidX.Core.Content;

using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Models;

using System;
using System.IO;
using System.Threading.Tasks;

using AsyncTask = System.Threading.Tasks.Task;
using Orientation = Android.Media.Orientation;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.Camera))]
namespace MineVik.MineVik.Droid
{
    public class Camera : ICamera
    {
        /// <summary>
        /// OnActivityResult never checks requestCode, so whoever forwards activity results must
        /// filter on this value first.
        /// </summary>
        public static int CAMERA_ACTIVITY_REQUEST_CODE = 10001;
        /// <summary>
        /// Every capture writes to this one file, then rewrites it and deletes it, so a second
        /// capture started before the first result arrives would use the same file.
        /// </summary>
        static readonly Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "tmp.jpg");
        /// <summary>
        /// Pending task for the Task-based overloads, replaced on each such call and completed in
        /// OnActivityResult.
        /// </summary>
        TaskCompletionSource<DeviceImage> TakePhotoTaskCompletionSource;
        eImageCaptureSize _Size;
        eImageCaptureQuality _Quality;
        /// <summary>
        /// scale and compression apply only in task mode; callback mode derives both from _Size and
        /// _Quality instead.
        /// </summary>
        float scale = 1;
        float compression = 1;
        /// <summary>
        /// A thumbnail is made only when neither dimension is -1.
        /// </summary>
        int thumbnail_width = -1;
        int thumbnail_height = -1;

        /// <summary>
        /// When non-null, OnActivityResult is in callback mode and the task source is not touched.
        /// </summary>
        OceanAsyncCallback<byte[]> _Callback;
        public event EventHandler<ContentEventArgs> ShowCameraActivity;
        private void OnShowCameraActivity(Intent activityIntent)
        {
            if (ShowCameraActivity != null)
            {
                ShowCameraActivity(this, new ContentEventArgs { Content = activityIntent });
            }
        }

        public Camera()
        {
        }

        public void DismissCameraIfShowing()
        {
        }

        public Task<DeviceImage> TakePhotoAsync(float scale, float compression)
        {
            return TakePhotoAsync(scale, compression, -1, -1);
        }

        public Task<DeviceImage> TakePhotoAsync(float scale, float compression, int thumbnail_width, int thumbnail_height)
        {
            this.scale = scale;
            this.compression = compression;
            this.thumbnail_width = thumbnail_width;
            this.thumbnail_height = thumbnail_height;
            // Clearing the callback puts OnActivityResult in task mode, so a callback left over
            // from an earlier capture does not receive this photo.
            _Callback = null;

            var intent = new Intent(MediaStore.ActionImageCapture);

            // The authority is the package name plus ".provider", so a FileProvider must be
            // registered under exactly that authority or GetUriForFile throws.
            var photoUri = FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.PackageName + ".provider", file);
            intent.PutExtra(MediaStore.ExtraOutput, photoUri);

            ((MainActivity)Xamarin.Forms.Forms.Context).StartActivityForResult(intent, CAMERA_ACTIVITY_REQUEST_CODE);

            // The task source is created after the camera activity is started; it completes only
            // when the forwarded result reaches OnActivityResult.
            TakePhotoTaskCompletionSource = new TaskCompletionSource<DeviceImage>();
            return TakePhotoTaskCompletionSource.Task;
        }

        /// <summary>
        /// Does not start the camera. It hands the intent to ShowCameraActivity subscribers as
        /// Content, and if nobody is subscribed the callback is never invoked.
        /// </summary>
        public void TakePhotoAsync(OceanAsyncCallback<byte[]> callback, eImageCaptureSize size, eImageCaptureQuality quality)
        {
            _Callback = callback;
            _Size = size;
            _Quality = quality;

            var intent = new Intent(MediaStore.ActionImageCapture);

            var photoUri = FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.PackageName + ".provider", file);
            intent.PutExtra(MediaStore.ExtraOutput, photoUri);

            OnShowCameraActivity(intent);

        }

        public void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                DeviceImage image = new DeviceImage();

                // In task mode, for example, scale 0.5 and compression 0.8 give half-size output
                // at JPEG quality (int)(0.8 * 100) = 80.
                var bsize = _Callback != null ? ImageCaptureSize.ScaleForSize(_Size) : scale;
                var bquality = _Callback != null ? ImageCaptureQuality.CompressionForQuality(_Quality) : compression;

                Bitmap bitmap = ScaleAndRotateImage(file.Path, bsize);

                // The bitmap is already decoded in memory, so FileMode.Create can truncate and
                // overwrite the camera's original file.
                using (var image_stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, (int)(bquality * 100), image_stream);
                }

                // These bytes are the rotated, scaled and recompressed JPEG, not the camera's
                // original output.
                var imageData = File.ReadAllBytes(file.Path);

                image.Data = imageData;
                image.Path = string.Empty;

                // Removing the file leaves no image behind in public Pictures, and the next
                // capture starts from an empty path.
                File.Delete(file.Path);

                if (_Callback != null)
                {
                    _Callback(new OceanAsyncResult<byte[]>(imageData));
                }
                else
                {
                    using (var imageStream = new MemoryStream(image.Data))
                    {
                        using (var thumbnailStream = new MemoryStream())
                        {
                            if (thumbnail_width != -1 && thumbnail_height != -1)
                            {
                                // The thumbnail is decoded from the already recompressed bytes and
                                // is compressed at the same quality as the main image.
                                var thumbnail = ImageUtils.DownSampleSizeImage(imageStream, thumbnail_width, thumbnail_height);

                                thumbnail.Compress(Bitmap.CompressFormat.Jpeg, (int)(bquality * 100), thumbnailStream);

                                image.ThumbnailData = thumbnailStream.ToArray();
                            }
                        }
                    }
                    TakePhotoTaskCompletionSource.SetResult(image);
                }
            }
            else
            {
                // On cancel or failure, callback mode gets a null result with the flag set to
                // true, and task mode completes with null.
                if (_Callback != null)
                {
                    _Callback(new OceanAsyncResult<byte[]>(null, true));
                    return;
                }
                TakePhotoTaskCompletionSource.SetResult(null);
            }
        }

        /// <summary>
        /// Orientation is read from the shared file's EXIF while pixels are decoded from fileName;
        /// every shown caller passes file.Path, so both refer to the same image.
        /// </summary>
        Bitmap ScaleAndRotateImage(string fileName, float scale)
        {
            var image = new ExifInterface(file.Path);
            var orientation = (Orientation)image.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);

            //Create Matrix
            Matrix matrix = new Matrix();

            //Determine Orientation
            switch (orientation)
            {
                // Each rotate tag maps to a clockwise PreRotate by the same angle, so the output
                // bitmap is upright.
                case Orientation.Rotate180:
                    {
                        matrix.PreRotate(180);
                        break;
                    }
                case Orientation.Rotate90:
                    {
                        matrix.PreRotate(90);
                        break;
                    }
                case Orientation.Rotate270:
                    {
                        matrix.PreRotate(270);
                        break;
                    }
                // Mirrored, transposed, normal and missing orientations are left unrotated, with
                // no mirroring applied.
                case Orientation.FlipHorizontal:
                case Orientation.FlipVertical:
                case Orientation.Normal:
                case Orientation.Transpose:
                case Orientation.Transverse:
                case Orientation.Undefined:
                    {
                        break;
                    }
                // Any tag value not listed above is treated as a 90-degree rotation.
                default:
                    {
                        matrix.PreRotate(90);
                        break;
                    }
            }

            // Scale is applied after rotation. For example, a 4000x3000 photo tagged Rotate90 at
            // scale 0.5 becomes a 1500x2000 bitmap.
            matrix.PostScale(scale, scale);

            //Create the bitmap using the original height & width. As all photos that should be taken by this app will be in portrait
            //this will not be a problem
            Bitmap newBitmap;
            // On SDK levels 16 to 18 the decoded source bitmap is kept without a using block; on
            // other levels it is disposed once CreateBitmap has copied it.
            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)
            {
                var srcBmp = BitmapFactory.DecodeFile(fileName);
                newBitmap = Bitmap.CreateBitmap(srcBmp, 0, 0, srcBmp.Width, srcBmp.Height, matrix, true);
            }
            else
            {
                using (var srcBmp = BitmapFactory.DecodeFile(fileName))
                {
                    newBitmap = Bitmap.CreateBitmap(srcBmp, 0, 0, srcBmp.Width, srcBmp.Height, matrix, true);
                }
            }

            // CreateBitmap has already applied the matrix, so it is not needed after this point.
            matrix.Dispose();
            matrix = null;

            return newBitmap;
        }

        /// <summary>
        /// Writes one JPEG for every pair of size and quality values in the two enums, all derived
        /// from the shared capture file.
        /// </summary>
        void SaveAllSizesAndQualities()
        {
            foreach (eImageCaptureSize size in Enum.GetValues(typeof(eImageCaptureSize)))
            {
                foreach (eImageCaptureQuality quality in Enum.GetValues(typeof(eImageCaptureQuality)))
                {
                    SaveWithSizeAndQuality(file.Path, size, quality);
                }
            }
        }

        void SaveWithSizeAndQuality(string filePath, eImageCaptureSize size, eImageCaptureQuality quality)
        {
            int qual = (int)(100.0f * ImageCaptureQuality.CompressionForQuality(quality));
            float fsize = ImageCaptureSize.ScaleForSize(size);

            var bitmap = ScaleAndRotateImage(filePath, fsize);

            // The output name appends the size and quality enum names and ".jpg" to the source
            // path, so each combination gets its own file.
            var fileStream = new FileStream(filePath + size.ToString() + quality.ToString() + ".jpg", FileMode.Create, FileAccess.Write);
            
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, qual, fileStream);
            
            fileStream.Flush();
            fileStream.Close();
            fileStream.Dispose();
            fileStream = null;
            
            // The bitmap is recycled only after Compress has written it out.
            bitmap.Recycle();
            
            bitmap.Dispose();
        }
    }
}
