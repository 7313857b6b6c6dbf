/*
 * Hosts a TextureView that shows a live Android camera preview, and adds still capture,
 * tap-to-focus, zoom, flash, face cropping and QR-code scanning on top of it. SetupCamera opens
 * and configures the camera for the chosen facing. Once the TextureView reports its surface,
 * PrepareAndStartCamera binds the camera to it, starts the preview and starts the detectors.
 * Photos, face crops and barcode scans each fetch a frame through GetCurrentVideoFrame, which
 * makes one camera request and blocks on a shared wait handle until OnPictureTaken, OnPreviewFrame
 * or ReleaseCamera signals it. ProcessImage rotates and mirrors every frame to match the display
 * before it is encoded or scanned, and results leave through the FaceRectangles, BarCodeContent
 * and TapCoordinates events.
 */
using System;
using System.Timers;
using System.Linq;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Vision.Barcodes;
using static Android.Hardware.Camera;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Camera = Android.Hardware.Camera;
using Activity = Android.App.Activity;

namespace MineVik.MobileShared.Android
{
    /// <summary>
    /// The view passes itself as the callback for pictures, preview frames, the shutter, the
    /// surface texture, face detection and autofocus, so each driver notification lands back in
    /// this same object.
    /// </summary>
    public class CameraPreviewView : ViewGroup, IPictureCallback, IPreviewCallback, IShutterCallback, TextureView.ISurfaceTextureListener, IFaceDetectionListener, IAutoFocusCallback
    {
        //#################################################################
        // PRIVATE MEMBERS
        //#################################################################

        // required objects for operation
        private Camera camera;
        /// <summary>
        /// Chosen in OnMeasure for the measured width by height. It is used by
        /// PrepareAndStartCamera, and by UpdateOrientationAndPreviewSize in Rotation0.
        /// </summary>
        private Camera.Size previewSize;
        /// <summary>
        /// Chosen the same way as previewSize but with width and height swapped.
        /// UpdateOrientationAndPreviewSize uses it for the two landscape rotations.
        /// </summary>
        private Camera.Size otherPreviewSize;
        /// <summary>
        /// Cached parameter set. Edits reach the driver only when passed back through
        /// SetParameters, and SetupCamera, PrepareAndStartCamera and doTouchFocus replace it with a
        /// fresh copy.
        /// </summary>
        private Camera.Parameters camera_parameters;
        private Activity activity;
        private global::Android.Views.Display display;
        private CameraFacing camera_type;
        private TextureView texture_view;
        private SurfaceTexture surface_texture;
        /// <summary>
        /// Null until SetupCamera succeeds, and OnMeasure skips preview size selection while it is
        /// null.
        /// </summary>
        private IList<Camera.Size> supportedPreviewSizes;
        private IList<Camera.Size> supportedPictureSizes;
        private BarcodeDetector detector;

        // control variables
        private bool flash_on;
        private bool face_detection_on;
        private bool barcode_detection_on;
        /// <summary>
        /// Minimum Face.Score a detected face needs to be kept in OnFaceDetection.
        /// </summary>
        private int confidence_score;
        /// <summary>
        /// A fraction, not a percentage: 0.05 keeps faces covering at least 5% of the preview area.
        /// </summary>
        private float face_area_percent;
        private MediaActionSound sound;
        /// <summary>
        /// Handoff buffer. The capture callbacks write it, and GetCurrentVideoFrame reads and
        /// clears it under its lock.
        /// </summary>
        private byte[] photo_result;
        private int phone_pixel_width;
        private int phone_pixel_height;
        private int photo_pixel_width;
        private int photo_pixel_height;
        /// <summary>
        /// Interval of face_detection_timer. Each tick lets OnFaceDetection handle one more batch
        /// of faces.
        /// </summary>
        private int face_detection_millisecs;
        private int barcode_detection_millisecs;
        /// <summary>
        /// Set by each face timer tick and cleared as soon as OnFaceDetection accepts a batch, so
        /// at most one batch is processed per tick.
        /// </summary>
        private bool face_detection_enabled;
        private Timer face_detection_timer;
        private Timer barcode_detection_timer;
        /// <summary>
        /// Auto-reset handle that frees the single waiter in GetCurrentVideoFrame when a frame
        /// arrives or the camera is released.
        /// </summary>
        private System.Threading.EventWaitHandle wh = new System.Threading.AutoResetEvent(false);

        //#################################################################
        // PUBLIC MEMBERS
        //#################################################################

        // events
        public event EventHandler<ContentEventArgs> FaceRectangles;
        /// <summary>
        /// Content is the raw string of the first QR code found in a scanned frame.
        /// </summary>
        public event EventHandler<ContentEventArgs> BarCodeContent;
        /// <summary>
        /// Content is a Tuple&lt;double, double&gt; giving the tap position as a fraction of the
        /// view size, so a tap at x 540 in a 1080-wide view gives 0.5.
        /// </summary>
        public event EventHandler<ContentEventArgs> TapCoordinates;

        // status
        public bool IsPreviewing { get; protected set; }
        /// <summary>
        /// Mirrors whether the driver was told to start face detection. It is cleared wherever the
        /// preview restarts, so StartFaceDetection issues a fresh start.
        /// </summary>
        public bool FaceDetectionRunning { get; protected set; }
        public bool BarcodeDetectionRunning { get; protected set; }

        //#################################################################
        // PROTECTED/PUBLIC METHODS
        //#################################################################

        public CameraPreviewView(IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base(a, b) { }

        /// <summary>
        /// The context is expected to be an Activity, because its window manager supplies the
        /// display used for every rotation decision here.
        /// </summary>
        public CameraPreviewView(Context context) : base(context)
        {
            // default media actions
            activity = context as Activity;
            display = activity.WindowManager.DefaultDisplay;
            IsPreviewing = false;
            FaceDetectionRunning = false;
            BarcodeDetectionRunning = false;
            camera_type = CameraFacing.Back;
            flash_on = false;
            // Created with a one-second interval but not started here. StartBarCodeDetection
            // starts it, and the Elapsed handler that scans frames is attached only by
            // UpdateBarcodeDetectionsMSTimer.
            barcode_detection_timer = new Timer(1000);

            // barcode detection
            detector = new BarcodeDetector.Builder(activity).SetBarcodeFormats(BarcodeFormat.QrCode).Build();
            if (!detector.IsOperational)
            {
                // the Gms Vision options may actively need requesting using manifest options:
                // https://www.partbarcodelabels.com/android-21-no-barcode-scan-apis-installed-need-gps/
            }

            // default playing shutter sound
            sound = new MediaActionSound();

            // work out phone pixel sizing
            DisplayMetrics dm = new DisplayMetrics();
            display.GetMetrics(dm);
            // Stores portrait dimensions whatever the current orientation: a 1920×1080 landscape
            // display gives a width of 1080 and a height of 1920.
            if (dm.HeightPixels > dm.WidthPixels)
            {
                phone_pixel_width = dm.WidthPixels;
                phone_pixel_height = dm.HeightPixels;
            }
            else
            {
                phone_pixel_width = dm.HeightPixels;
                phone_pixel_height = dm.WidthPixels;
            }

            // setup the texture output
            texture_view = new TextureView(activity);
            texture_view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            texture_view.SurfaceTextureListener = this;
            texture_view.Touch += (s, ev) =>
            {
                // Masking strips the pointer-index bits from the action, so only a first-finger
                // press matches Down.
                switch (ev.Event.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:
                        {
                            float x = ev.Event.GetX();
                            float y = ev.Event.GetY();
                            // Focus is requested before the tap is reported, using a square mapped
                            // into camera driver coordinates.
                            this.doTouchFocus(CalculateTapArea(x, y));
                            OnTapCoordinates(new Tuple<double, double>((double)(x / Width), (double)(y / Height)));
                            break;
                        }
                }
            };
            // The texture view is the only child, and OnLayout stretches it over this whole view.
            AddView(texture_view);

            // finally setup the camera
            SetupCamera();
        }

        // based on the device tapped coordinates, work out the bounds of the active light area
        private Rect CalculateTapArea(float x, float y)
        {
            // The tap square's side is one eighth of the larger view dimension. For a 1080×1920
            // view it is 240 px, and a tap at (50, 1000) gives left clamp(-70, 0, 840) = 0 and top
            // 880, which keeps the square inside the view.
            int areaSize = Math.Max(texture_view.Width, texture_view.Height) / 8;
            int left = Math.Clamp(Convert.ToInt32(x) - areaSize / 2, 0, texture_view.Width - areaSize);
            int top = Math.Clamp(Convert.ToInt32(y) - areaSize / 2, 0, texture_view.Height - areaSize);
            var rectYUItouch = new RectF(left, top, left + areaSize, top + areaSize);
            var matrix = new Matrix();
            // Builds the mapping from driver coordinates (-1000..1000 on each axis) to view
            // pixels: mirror for the front camera, rotate for the display, scale 2000 units to the
            // view size, then move the origin to the centre. Rotation180 falls through to a 0°
            // rotation.
            matrix.SetScale(camera_type == CameraFacing.Front ? -1 : 1, 1);
            matrix.PostRotate(display.Rotation == SurfaceOrientation.Rotation0 ? 90 : (display.Rotation == SurfaceOrientation.Rotation270 ? 180 : 0));
            matrix.PostScale(texture_view.Width / 2000f, texture_view.Height / 2000f);
            matrix.PostTranslate(texture_view.Width / 2f, texture_view.Height / 2f);
            var inverse = new Matrix();
            // Inverting the mapping turns the touch square back into driver space, so a square
            // centred in the view lands around (0, 0).
            matrix.Invert(inverse);
            inverse.MapRect(rectYUItouch);
            // Rounding to whole units gives the integer Rect that Camera.Area requires.
            return new Rect((int)Math.Round(rectYUItouch.Left), (int)Math.Round(rectYUItouch.Top), (int)Math.Round(rectYUItouch.Right), (int)Math.Round(rectYUItouch.Bottom));
        }

        /// <summary>
        /// zoom is a driver zoom index, not a ratio. It is clamped to 0..MaxZoom and then
        /// truncated: 7.8 with MaxZoom 5 becomes 5, -2 becomes 0, and 3.9 becomes 3.
        /// </summary>
        public void ZoomCamera(double zoom)
        {
            if (camera == null)
            {
                return;
            }

            // When the camera has no zoom support, the call does nothing.
            if (camera_parameters.IsZoomSupported)
            {
                camera_parameters.Zoom = (int)Math.Max(0, Math.Min(zoom, camera_parameters.MaxZoom));
                camera.SetParameters(camera_parameters);
            }
        }

        public double MinZoomFactor()
        {
            return 1.0d;
        }

        /// <summary>
        /// Returns the driver's highest zoom index, or 1 when no camera is open.
        /// </summary>
        public double MaxZoomFactor()
        {
            if (camera == null)
            {
                return 1.0d;
            }
            return camera_parameters.MaxZoom;
        }

        /// <summary>
        /// quality runs from 0 to 1 and scale multiplies the output size. The result is null when
        /// there is no camera, the preview is stopped, no frame arrives or anything throws.
        /// </summary>
        public async Task<byte[]> TakePhoto(float scale, float quality)
        {
            try
            {
                if ((camera == null) || (!IsPreviewing))
                {
                    return null;
                }

                // Passing false requests a full still through TakePicture rather than a preview
                // frame.
                byte[] image_data = await GetCurrentVideoFrame(false);
                if (image_data != null)
                {
                    // For example, scale 0.5 on a 1920×1080 JPEG in Rotation0 is rotated to
                    // 1080×1920 and then scaled to a 540×960 bitmap.
                    using (Bitmap bitmap = ProcessImage(image_data, scale))
                    {
                        using (var stream = new MemoryStream())
                        {
                            // A quality of 0.85 becomes JPEG quality 85.
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, (int)(quality * 100), stream);
                            image_data = stream.ToArray();
                        }
                    }
                }
                return image_data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The JPEG callback from TakePicture. Capture halts the preview, so it is restarted and
        /// face detection is started again.
        /// </summary>
        public void OnPictureTaken(byte[] data, Camera camera)
        {
            camera.StartPreview();
            IsPreviewing = true;
            FaceDetectionRunning = false;
            StartFaceDetection();
            // The frame is stored before the handle is set, so the woken waiter in
            // GetCurrentVideoFrame reads it.
            photo_result = data;
            wh.Set();
        }

        /// <summary>
        /// Target of SetOneShotPreviewCallback. It fires once per request with a raw frame in the
        /// current preview format.
        /// </summary>
        public void OnPreviewFrame(byte[] data, Camera camera)
        {
            // notes - the format is hard coded for bar codes anyway, and currently 
            // bar code detection relies on taking a photo of the device output screen

            var img_format = camera_parameters.PreviewFormat;
            // Only these YUV formats are converted. For any other format nothing is stored and the
            // handle is not set.
            if ((img_format == ImageFormatType.Nv21) || (img_format == ImageFormatType.Yuy2) || (img_format == ImageFormatType.Nv16))
            {
                int w = camera_parameters.PreviewSize.Width;
                int h = camera_parameters.PreviewSize.Height;
                using (YuvImage yv = new YuvImage(data, img_format, w, h, null))
                {
                    Rect rect = new Rect(0, 0, w, h);
                    using (var stream = new MemoryStream())
                    {
                        // The whole frame is encoded as a quality-100 JPEG, so ProcessImage can
                        // decode it exactly like a still photo.
                        yv.CompressToJpeg(rect, 100, stream);
                        photo_result = stream.ToArray();
                    }
                }
                wh.Set();
            }
        }

        /// <summary>
        /// The driver's own shutter sound is turned off in SetupCamera, so the click is played here
        /// instead.
        /// </summary>
        public void OnShutter()
        {
            sound.Play(MediaActionSoundType.ShutterClick);
        }

        /// <summary>
        /// true asks for one preview frame and false asks for a full still picture. The work runs
        /// on the thread pool so the blocking wait does not hold the caller's thread. Any exception
        /// yields null.
        /// </summary>
        private async Task<byte[]> GetCurrentVideoFrame(bool preview)
        {
            try
            {
                return await Task.Run(() =>
                {
                    byte[] img_data = null;

                    // taking a photo can fail on some devices (Surface Pro 2 for example, internal camera) since the devices only support PreviewFrame
                    // approach discussed here - https://forums.xamarin.com/discussion/24039/taking-a-picture-fails-on-some-devices-android#latest
                    // therefore to get around this we have to try and get a photo, but if we don't get one, grab an image from the preview frame instead

                    lock (wh)
                    {
                        // A release wakes a waiter with no frame, so a signal left by one is
                        // cleared before the request.
                        wh.Reset();
                        if (preview)
                        {
                            // switch to a preview callback: IPreviewCallback interface functions
                            camera.SetOneShotPreviewCallback(this);
                        }
                        else
                        {
                            // switch to a capture callback: IPictureCallback interface functions
                            camera.TakePicture(this, null, this);
                        }

                        // wait for an image to be captured
                        wh.WaitOne();

                        // return the image
                        img_data = photo_result;
                        // Clearing the buffer means a frame read here is never handed to a later
                        // caller.
                        photo_result = null;
                        return img_data;
                    }
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose. The image is rotated for the display
        /// orientation, mirrored for the front camera and scaled by scale.
        /// </summary>
        private Bitmap ProcessImage(byte[] image_data, float scale)
        {
            Bitmap bitmap;

            // rotate the image to suit the current device orientation
            int degree_rotation = 0;
            var matrix = new Matrix();
            var rotation = display.Rotation;
            // Rotation180 matches no case and keeps a 0° rotation.
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    degree_rotation = 90;
                    break;
                case SurfaceOrientation.Rotation90:
                    degree_rotation = 0;
                    break;
                case SurfaceOrientation.Rotation270:
                    degree_rotation = 180;
                    break;
            }
            matrix.PreRotate(degree_rotation);

            // mirror the pic if front camera
            if (camera_type == CameraFacing.Front)
            {
                // A negative x scale, applied after the rotation, mirrors the front-camera image
                // horizontally.
                matrix.PostScale(-scale, scale);
            }
            else
            {
                matrix.PostScale(scale, scale);
            }

            // create the modified bitmap
            using (Bitmap decoded_bitmap = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length))
            {
                // With filtering on, the image is smoothed when it is scaled.
                bitmap = Bitmap.CreateBitmap(decoded_bitmap, 0, 0, decoded_bitmap.Width, decoded_bitmap.Height, matrix, true);
            }

            // done
            return bitmap;
        }

        /// <summary>
        /// Does nothing when the requested facing is already active. Otherwise the camera is
        /// reopened with the new facing and the preview is restarted on the existing surface.
        /// </summary>
        public void SwitchCamera(Views.CameraOptions facing)
        {
            CameraFacing cf = ConvertFacing(facing);
            if (camera_type == cf)
            {
                return;
            }
            camera_type = cf;
            // SetupCamera releases the old camera, so both flags are cleared and the start calls
            // in PrepareAndStartCamera run again.
            FaceDetectionRunning = false;
            BarcodeDetectionRunning = false;
            SetupCamera();
            PrepareAndStartCamera();
        }

        public void ToggleFlash(bool flash)
        {
            if (flash_on.Equals(flash))
            {
                return;
            }
            // The flag always flips. The camera is reopened only when flash is available;
            // otherwise the setting waits for the next SetupCamera.
            flash_on = !flash_on;
            if (CameraHasFlash())
            {
                SetupCamera();
                PrepareAndStartCamera();
            }
        }

        public void ToggleFaceDetection(bool face_detection)
        {
            if (face_detection_on.Equals(face_detection))
            {
                return;
            }
            face_detection_on = face_detection;
            // The toggle is compared with the running flag so the driver is never told to start or
            // stop twice in a row.
            if ((face_detection_on) && (!FaceDetectionRunning))
            {
                StartFaceDetection();
            }
            else if ((!face_detection_on) && (FaceDetectionRunning))
            {
                StopFaceDetection();
            }
        }

        public void ToggleBarcodeDetection(bool barcode_detection)
        {
            if (barcode_detection_on.Equals(barcode_detection))
            {
                return;
            }
            barcode_detection_on = barcode_detection;
            // The barcode timer is only started or stopped here. Ticks that fire while
            // BarcodeDetectionRunning is false do nothing.
            if ((barcode_detection_on) && (!BarcodeDetectionRunning))
            {
                StartBarCodeDetection();
            }
            else if ((!barcode_detection_on) && (BarcodeDetectionRunning))
            {
                StopBarCodeDetection();
            }
        }

        private void OnBarCodeContent(object obj)
        {
            if (BarCodeContent != null)
            {
                BarCodeContent(this, new ContentEventArgs() { Content = obj });
            }
        }

        private void OnTapCoordinates(object obj)
        {
            if (TapCoordinates != null)
            {
                TapCoordinates(this, new ContentEventArgs() { Content = obj });
            }
        }

        /// <summary>
        /// System.Timers.Timer needs a positive interval, so milli_secs must be greater than zero.
        /// </summary>
        public void UpdateBarcodeDetectionsMSTimer(int milli_secs)
        {
            if (barcode_detection_millisecs.Equals(milli_secs))
            {
                return;
            }
            barcode_detection_millisecs = milli_secs;
            // A new timer and handler are created on each change, and the earlier timer is
            // stopped and disposed first.
            barcode_detection_timer.Stop();
            barcode_detection_timer.Dispose();
            barcode_detection_timer = new Timer(barcode_detection_millisecs);
            barcode_detection_timer.Elapsed += async (sender, e) =>
            {
                try
                {
                    // The handler checks the running flag, which lets the timer keep ticking while
                    // scanning is turned off.
                    if (BarcodeDetectionRunning)
                    {
                        // Uses a preview frame rather than a full picture, so scanning does not
                        // trigger capture or the shutter callback.
                        byte[] image_data = await GetCurrentVideoFrame(true);
                        using (Bitmap bm = ProcessImage(image_data, 1.0f))
                        {
                            Frame frame = new Frame.Builder().SetBitmap(bm).Build();
                            global::Android.Util.SparseArray barcodes = detector.Detect(frame);
                            if ((barcodes != null) && (barcodes.Size() > 0))
                            {
                                // Only the first detected code is reported, even when a frame
                                // contains several.
                                string raw_value = (barcodes.ValueAt(0) as Barcode).RawValue;
                                OnBarCodeContent(raw_value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            };
            // The timer starts at once. Because the handler checks BarcodeDetectionRunning,
            // nothing is scanned until detection is on, and exceptions, including a null frame,
            // end the tick silently.
            barcode_detection_timer.Start();
        }

        public void UpdateFaceConfidenceScore(int score)
        {
            if (confidence_score.Equals(score))
            {
                return;
            }
            // When face detection is on, it is stopped and started again after the change.
            confidence_score = score;
            if (face_detection_on)
            {
                StopFaceDetection();
                StartFaceDetection();
            }
        }

        public void UpdateFaceDetectionsMSTimer(int milli_secs)
        {
            if (face_detection_millisecs.Equals(milli_secs))
            {
                return;
            }
            face_detection_millisecs = milli_secs;
            // Each tick sets face_detection_enabled. OnFaceDetection stops this timer while it
            // crops faces and starts it again afterwards.
            face_detection_timer = new Timer(face_detection_millisecs);
            face_detection_timer.Elapsed += (sender, e) =>
            {
                face_detection_enabled = true;
            };
            face_detection_timer.Start();
        }

        public void UpdateMinimumFaceAreaPercentage(float percent)
        {
            if (face_area_percent.Equals(percent))
            {
                return;
            }
            face_area_percent = percent;
        }

        /// <summary>
        /// Returns 0 when no camera is open, which keeps StartFaceDetection from starting.
        /// </summary>
        public int MaxNumDetectedFaces()
        {
            if (camera == null)
            {
                return 0;
            }
            return camera_parameters.MaxNumDetectedFaces;
        }

        public bool CameraHasFlash()
        {
            // if we don't have a preview loaded, then we can't check for modes
            if (camera == null)
            {
                return false;
            }

            // is flash supported?
            // some cameras don't have flash
            if (camera_parameters.FlashMode == null)
            {
                return false;
            }

            // does the camera support flash options? none to off maybe
            var modes = camera_parameters.SupportedFlashModes;
            // A list that holds only the "off" mode counts as having no flash, as do a null or
            // empty list.
            if ((modes == null) || (modes.Count == 0) || ((modes.Count == 1) && (modes[0].Equals(global::Android.Hardware.Camera.Parameters.FlashModeOff))))
            {
                return false;
            }

            // has flash support
            return true;
        }

        public void ReleaseCamera()
        {
            // release the stream player
            try
            {
                if (camera != null)
                {
                    // Face detection and the preview are stopped before the camera is released,
                    // and the preview callback is removed with them.
                    camera.StopFaceDetection();
                    camera.StopPreview();
                    camera.SetPreviewCallback(null);
                    camera.Release();
                    camera = null;
                    // A released camera answers no pending request, so its waiter, which holds
                    // the capture lock, is woken with no frame.
                    wh.Set();
                }
                IsPreviewing = false;
            }
            catch
            {
                IsPreviewing = false;
            }
        }

        public void StopPreview()
        {
            try
            {
                if (camera != null)
                {
                    // IsPreviewing is cleared only after the driver call succeeds.
                    camera.StopPreview();
                    IsPreviewing = false;
                }
            }
            catch (Exception ex) 
            {
                SetupCamera();
                camera.StopPreview();
            }
        }

        public void StartPreview()
        {
            try
            {
                if (camera != null)
                {
                    // Every preview start returns zoom to level 0.
                    ResetZoom();
                    camera.StartPreview();
                    IsPreviewing = true;
                }
            }
            catch (Exception ex)
            {
                SetupCamera();
                PrepareAndStartCamera();
            }
        }

        public void ResetZoom()
        {
            try
            {
                if (camera == null)
                {
                    return;
                }

                if (camera_parameters.IsZoomSupported)
                {
                    camera_parameters.Zoom = 0;
                }
                // The cached parameters are written back even without zoom support, which
                // re-applies the other cached settings.
                camera.SetParameters(camera_parameters);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Always releases the current camera first, then reopens it for camera_type and applies
        /// flash, focus and picture size. On any failure camera ends up null, and the methods that
        /// check camera then do nothing.
        /// </summary>
        private void SetupCamera()
        {
            try
            {
                // cleanup what we started with
                ReleaseCamera();

                // open up the camera for use
                camera = Camera.Open((int)camera_type);

                // get params for camera
                camera_parameters = camera.GetParameters();

                // set flash on or off - usually done by set flash
                // check for device flash is mainly for emulators
                if ((flash_on) && (CameraHasFlash()))
                {
                    // set flash mode on
                    camera_parameters.FlashMode = global::Android.Hardware.Camera.Parameters.FlashModeOn;
                }
                else
                {
                    camera_parameters.FlashMode = global::Android.Hardware.Camera.Parameters.FlashModeOff;
                }

                // set the focus mode if supported
                if (camera_parameters.SupportedFocusModes != null)
                {
                    // continuous
                    if (camera_parameters.SupportedFocusModes.Contains(global::Android.Hardware.Camera.Parameters.FocusModeContinuousPicture))
                    {
                        // Continuous-picture focus is preferred and plain auto focus is the
                        // fallback. When neither is listed, the driver default stays.
                        camera_parameters.FocusMode = global::Android.Hardware.Camera.Parameters.FocusModeContinuousPicture;
                    }
                    // auto
                    else if (camera_parameters.SupportedFocusModes.Contains(global::Android.Hardware.Camera.Parameters.FocusModeAuto))
                    {
                        camera_parameters.FocusMode = global::Android.Hardware.Camera.Parameters.FocusModeAuto;
                    }
                }

                // configure the photo capture size
                supportedPictureSizes = camera_parameters.SupportedPictureSizes;
                // The picture size is matched against portrait phone dimensions. For a 1080×2340
                // phone the target ratio is 0.46; landscape sizes such as 4000×3000 (1.33) never
                // come within 0.1, so the size whose height is closest to 2340 wins.
                Camera.Size current_best = GetOptimalSize(supportedPictureSizes, phone_pixel_width, phone_pixel_height);
                photo_pixel_width = current_best.Width;
                photo_pixel_height = current_best.Height;
                camera_parameters.SetPictureSize(photo_pixel_width, photo_pixel_height);

                // set the shutter sound
                camera.EnableShutterSound(false);

                // get supported streaming sizes
                supportedPreviewSizes = camera_parameters.SupportedPreviewSizes;

                // apply parameter changes to the camera driver
                camera.SetParameters(camera_parameters);

                // force layout to update
                RequestLayout();

                // setup the face detection
                camera.SetFaceDetectionListener(this);
            }
            catch (Exception ex)
            {
                try
                {
                    camera?.Release();
                }
                catch
                {
                }
                camera = null;
            }
        }

        /// <summary>
        /// Needs surface_texture from OnSurfaceTextureAvailable and previewSize from OnMeasure. Any
        /// exception is swallowed and leaves IsPreviewing unchanged.
        /// </summary>
        private void PrepareAndStartCamera()
        {
            if (camera == null)
            {
                return;
            }

            // double sanity
            try
            {
                // use TextureView as preview
                camera.SetPreviewTexture(surface_texture);

                // done
                camera_parameters = camera.GetParameters();
                // The preview is stopped so its size can change, and both running flags are
                // cleared so the start calls below take effect.
                camera.StopPreview();
                FaceDetectionRunning = false;
                BarcodeDetectionRunning = false;

                // set preview size and then get layout updated
                camera_parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
                RequestLayout();

                // orientation fixup for older devices
                switch (display.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        camera.SetDisplayOrientation(90);
                        break;
                    case SurfaceOrientation.Rotation90:
                        camera.SetDisplayOrientation(0);
                        break;
                    case SurfaceOrientation.Rotation270:
                        camera.SetDisplayOrientation(180);
                        break;
                }

                // start everything off
                camera.SetParameters(camera_parameters);
                camera.StartPreview();

                // turn on face detection
                StartFaceDetection();

                // turn on barcode detection
                StartBarCodeDetection();

                // we are all ready to see pics
                IsPreviewing = true;
            }
            catch
            {
            }
        }

        private void StartFaceDetection()
        {
            try
            {
                // Starts only when the toggle is on, the hardware reports at least one detectable
                // face and detection is not already running.
                if ((face_detection_on) && (MaxNumDetectedFaces() > 0) && (!FaceDetectionRunning))
                {
                    camera.StartFaceDetection();
                    FaceDetectionRunning = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void StopFaceDetection()
        {
            try
            {
                if (FaceDetectionRunning)
                {
                    camera.StopFaceDetection();
                    FaceDetectionRunning = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void StartBarCodeDetection()
        {
            try
            {
                if ((barcode_detection_on) && (!BarcodeDetectionRunning))
                {
                    // Starts whichever timer is current, which may still be the one-second timer
                    // created in the constructor.
                    barcode_detection_timer.Start();
                    BarcodeDetectionRunning = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void StopBarCodeDetection()
        {
            try
            {
                if (BarcodeDetectionRunning)
                {
                    barcode_detection_timer.Stop();
                    BarcodeDetectionRunning = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sizes within 0.1 of the w/h ratio are preferred, and among them the one whose height is
        /// closest to h. For w 1080 and h 1920 (ratio 0.56), 1920×1080, 1280×720 and 640×480 all
        /// fail the ratio test, so the fallback picks 1920×1080 with height difference 840.
        /// </summary>
        private Camera.Size GetOptimalSize(IList<Camera.Size> sizes, int w, int h)
        {
            // allowance for diff in aspect ratio to fail

            double targetRatio = (double)w / h;
            if (sizes == null)
            {
                return null;
            }
            Camera.Size optimalSize = null;
            double minDiff = double.MaxValue;
            int targetHeight = h;

            foreach (Camera.Size size in sizes)
            {
                double testRatio = (double)size.Width / size.Height;

                // ignore small aspect ratio differences
                if (Math.Abs(testRatio - targetRatio) > 0.1)
                    continue;
                // The strict comparison keeps the first size when two sizes tie.
                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // Runs when no size passed the ratio test. An empty list returns null.
            if (optimalSize == null)
            {
                minDiff = double.MaxValue;
                foreach (Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return optimalSize;
        }

        /// <summary>
        /// When the view size or the supported sizes change, both preview sizes are recomputed. In
        /// the example above, previewSize is 1920×1080 by the fallback, and otherPreviewSize is
        /// 1920×1080 because its ratio 1.78 matches exactly.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
            SetMeasuredDimension(width, height);

            if ((supportedPreviewSizes != null) && (!width.Equals(0)) && (!height.Equals(0)))
            {
                previewSize = GetOptimalSize(supportedPreviewSizes, width, height);
                otherPreviewSize = GetOptimalSize(supportedPreviewSizes, height, width);
            }
        }

        /// <summary>
        /// Restarts the preview with a size and display orientation that suit the current rotation,
        /// keeping the cached parameters. Rotation180 leaves both unchanged.
        /// </summary>
        public void UpdateOrientationAndPreviewSize()
        {
            if (camera == null)
            {
                return;
            }

            // double sanity
            try
            {
                // use TextureView as preview
                camera.SetPreviewTexture(surface_texture);

                // done
                camera.StopPreview();
                FaceDetectionRunning = false;
                BarcodeDetectionRunning = false;

                // set preview size 
                switch (display.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        camera_parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
                        camera.SetDisplayOrientation(90);
                        break;
                    case SurfaceOrientation.Rotation90:
                        camera_parameters.SetPreviewSize(otherPreviewSize.Width, otherPreviewSize.Height);
                        camera.SetDisplayOrientation(0);
                        break;
                    case SurfaceOrientation.Rotation270:
                        camera_parameters.SetPreviewSize(otherPreviewSize.Width, otherPreviewSize.Height);
                        camera.SetDisplayOrientation(180);
                        break;
                }

                // get layout updated
                RequestLayout();

                // start everything off
                camera.SetParameters(camera_parameters);
                camera.StartPreview();

                // turn on face detection
                StartFaceDetection();

                // turn on barcode detection
                StartBarCodeDetection();

                // we are all ready to see pics
                IsPreviewing = true;
            }
            catch
            {
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                // Exact specs force the texture view to the full size of this view group.
                int widthSpec = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int heightSpec = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                texture_view.Measure(widthSpec, heightSpec);
                texture_view.Layout(0, 0, r - l, b - t);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases the camera. Returning true tells the TextureView to release the SurfaceTexture
        /// itself.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            try
            {
                ReleaseCamera();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the surface before starting, because PrepareAndStartCamera binds the camera to
        /// surface_texture. A camera already opened by the constructor is reused.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            texture_view.LayoutParameters = new FrameLayout.LayoutParams(width, height);
            surface_texture = surface;
            if (camera == null)
            {
                SetupCamera();
            }
            PrepareAndStartCamera();
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            // A new surface size calls for a new preview size and orientation, so the preview is
            // fully restarted.
            PrepareAndStartCamera();
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        private CameraFacing ConvertFacing(Views.CameraOptions facing)
        {
            switch (facing)
            {
                case Views.CameraOptions.Front:
                    return CameraFacing.Front;
                case Views.CameraOptions.Rear:
                    return CameraFacing.Back;
                // Any unrecognised option falls back to the rear camera.
                default:
                    return CameraFacing.Back;
            }
        }

        private void OnFaceRectangles(object obj)
        {
            if (FaceRectangles != null)
            {
                FaceRectangles(this, new ContentEventArgs() { Content = obj });
            }
        }

        /// <summary>
        /// Driver callback with face rectangles in -1000..1000 coordinates. A batch is handled only
        /// while detection runs and a timer tick has set face_detection_enabled.
        /// </summary>
        public async void OnFaceDetection(Face[] faces, global::Android.Hardware.Camera camera)
        {
            if ((FaceDetectionRunning) && (face_detection_enabled))
            {
                if (faces.Length > 0)
                {
                    face_detection_enabled = false;
                    // Stopping the timer keeps another tick from re-enabling detection while the
                    // faces are being cropped.
                    face_detection_timer.Stop();

                    // need to sort the actually returned faces (camera format)
                    // into mappable rectangles that we can then show on the mobile device UI
                    List<Face> camera_faces = new List<Face>();
                    List<Views.CroppedFace> cropped_faces = new List<Views.CroppedFace>();
                    // Preview sizes are landscape, so width and height are swapped into portrait:
                    // a 1920×1080 preview gives 1080 by 1920, an area of 2,073,600 px.
                    int camera_width = camera_parameters.PreviewSize.Height;
                    int camera_height = camera_parameters.PreviewSize.Width;
                    int camera_area = camera_width * camera_height;

                    for (int i = 0; i < faces.Length; i++)
                    {
                        // filter based on confidence score
                        if (faces[i].Score >= confidence_score)
                        {
                            // transform rectangles
                            var matrix = new Matrix();
                            RectF face_area = new RectF();
                            face_area.Set(faces[i].Rect);

                            // based on camera type
                            // front camera requires mirroring
                            matrix.SetScale(camera_type == CameraFacing.Front ? -1 : 1, 1);

                            // based on device orientation
                            switch (display.Rotation)
                            {
                                case SurfaceOrientation.Rotation0:
                                    matrix.PostRotate(90);
                                    break;
                                case SurfaceOrientation.Rotation90:
                                    matrix.PostRotate(0);
                                    break;
                                case SurfaceOrientation.Rotation270:
                                    matrix.PostRotate(180);
                                    break;
                            }

                            // fit the bounding box to the photo, which is different resolution to the live preview
                            float scale_width = (float)camera_width / 2000f;
                            float scale_height = (float)camera_height / 2000f;
                            matrix.PostScale(scale_width, scale_height);

                            // matrix - translate to range from -1,-1,1,1 to 0,0,preview_width,preview_height
                            matrix.PostTranslate(camera_width / 2f, camera_height / 2f);
                            matrix.MapRect(face_area);

                            // filter out small faces - can be an issue with big black bars above face
                            float orig_width = face_area.Right - face_area.Left;
                            float orig_height = face_area.Bottom - face_area.Top;
                            float orig_area = orig_width * orig_height;

                            // increase the size of the rectangle slightly - scaleX, scaleY
                            float scale_factor = 0.2f;

                            // x direction then y
                            float xd = orig_width * scale_factor / 2f;
                            float yd = orig_height * scale_factor / 2f;
                            face_area.Left = face_area.Left - xd;
                            face_area.Right = face_area.Right + xd;
                            face_area.Top = face_area.Top - yd;
                            face_area.Bottom = face_area.Bottom + yd;

                            // The check uses the size before padding. With face_area_percent 0.05
                            // on the area above, a face needs at least 103,680 px², about 322×322.
                            if (orig_area >= (camera_area * face_area_percent))
                            {
                                Rect face_rect = new Rect();
                                // Rounds each edge to the nearest pixel. The mapped rectangle
                                // replaces the face's own Rect.
                                face_area.Round(face_rect);
                                // The padded rectangle can extend past the bitmap edges, so it is
                                // clipped to the bitmap before cropping.
                                faces[i].Rect = face_rect;
                                camera_faces.Add(faces[i]);
                            }
                        }
                    }

                    // did we find any good faces?
                    if (camera_faces.Count > 0)
                    {
                        // Runs without being awaited. A fresh preview frame, rotated at scale 1,
                        // is cropped with the portrait preview rectangles, so the crops come from
                        // a frame taken after the detection.
                        Task.Run(async () =>
                        {
                            byte[] photo_data = await GetCurrentVideoFrame(true);
                            using (Bitmap photo_bitmap = ProcessImage(photo_data, 1.0f))
                            {
                                foreach (var c_face in camera_faces)
                                {
                                    Rect crop = new Rect(c_face.Rect);
                                    // Intersect clips the crop to the bitmap and returns false
                                    // when the face lies wholly outside it; such a face is
                                    // skipped.
                                    if (!crop.Intersect(0, 0, photo_bitmap.Width, photo_bitmap.Height))
                                    {
                                        continue;
                                    }
                                    using (Bitmap face_bitmap = Bitmap.CreateBitmap(photo_bitmap, crop.Left, crop.Top, crop.Right - crop.Left, crop.Bottom - crop.Top, null, false))
                                    {
                                        using (var stream = new MemoryStream())
                                        {
                                            face_bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                                            Views.CroppedFace cropped_face = new Views.CroppedFace() { Confidence = c_face.Score, FaceData = stream.ToArray() };
                                            cropped_faces.Add(cropped_face);
                                        }
                                    }
                                }
                            }

                            if (cropped_faces.Count > 0)
                            {
                                OnFaceRectangles(cropped_faces);
                            }

                            // The timer restarts after cropping even when no crop was produced, so
                            // detection resumes on the next tick.
                            face_detection_timer.Start();
                        }).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Any running autofocus is cancelled first. The rectangle becomes the only focus area at
        /// the highest weight, 1000, and also the metering area when the camera supports one.
        /// </summary>
        public void doTouchFocus(global::Android.Graphics.Rect focusRect)
        {
            try
            {
                if (camera != null)
                {
                    camera.CancelAutoFocus();
                    List<Camera.Area> focusList = new List<Camera.Area>();
                    Camera.Area focusArea = new Camera.Area(focusRect, 1000);
                    focusList.Add(focusArea);

                    Camera.Parameters param = camera.GetParameters();
                    param.FocusAreas = focusList;
                    if (param.MaxNumMeteringAreas > 0)
                        param.MeteringAreas = focusList;
                    camera.SetParameters(param);
                    // The parameters just applied replace the cache, so later SetParameters calls
                    // keep the tap focus area.
                    camera_parameters = param;
                    camera.AutoFocus(this);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After a successful focus, the focus cycle is cancelled and autofocus is run again with
        /// no callback.
        /// </summary>
        public void OnAutoFocus(bool success, Camera camera)
        {
            if (success)
            {
                camera.CancelAutoFocus();
                camera.AutoFocus(null);
            }
        }
    }
}
