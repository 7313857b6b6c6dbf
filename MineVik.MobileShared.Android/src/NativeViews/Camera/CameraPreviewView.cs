/*
 * Hosts a Camera2 preview inside an Android view group. A TextureView child shows the stream, and
 * the same capture session also feeds a JPEG ImageReader, which is used for still photos and for
 * periodic QR-code scans. Construction measures the usable screen, builds the barcode detector and
 * the texture, and calls SetupCamera. SetupCamera picks a camera id, chooses preview and picture
 * sizes and asks the CameraManager to open the device through a state listener. StartPreview needs
 * an open CameraDevice, an available texture and a chosen preview size; it creates the session,
 * whose configured callback stores previewSession and starts the repeating request through
 * UpdatePreview. Zoom, flash and tap-to-focus all edit the shared previewBuilder and resubmit it,
 * while photos and barcode scans share GetCurrentVideoFrame, which a semaphore lets only one
 * caller run at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.PM;
using MineVik.MobileShared.Views;
using Java.Lang;
using Exception = System.Exception;
using String = System.String;
using View = Android.Views.View;

namespace MineVik.MobileShared.Android.NativeViews.Camera
{
    /// <summary>
    /// Lays out a single TextureView child and acts as that texture's surface listener, so texture
    /// availability and destruction drive camera startup and release.
    /// </summary>
    public class CameraPreviewView : ViewGroup, TextureView.ISurfaceTextureListener
    {

        /// <summary>
        /// Raised with the raw value of the first barcode found in a scanned frame.
        /// </summary>
        public event EventHandler<ContentEventArgs> BarCodeContent;

        /// <summary>
        /// Raised after a tap starts a focus run, carrying the tap position as fractions of this
        /// view's width and height, so a tap at 540,960 on a 1080 by 1920 view gives 0.5,0.5.
        /// </summary>
        public event EventHandler<ContentEventArgs> TapCoordinates;

        /// <summary>
        /// Guards SetupCamera against reentry; the getter is private so only this class reads it,
        /// while the public setter lets other code clear it.
        /// </summary>
        public bool OpeningCamera { private get; set; }

        /// <summary>
        /// Public and writable, so the device can be assigned from outside this class; null means
        /// no open camera, and most methods here return early on null.
        /// </summary>
        public CameraDevice CameraDevice;
        private Activity activity;
        private CameraManager manager;
        private CameraStateListener stateListener;
        private CameraCharacteristics characteristics;
        /// <summary>
        /// Assigned only when the capture session reports it is configured; until then
        /// UpdatePreview and tap focus do nothing.
        /// </summary>
        private CameraCaptureSession previewSession;
        /// <summary>
        /// Shared preview request builder; flash, zoom and focus settings are written into it and
        /// reach the camera only when UpdatePreview or a capture builds a request from it.
        /// </summary>
        private CaptureRequest.Builder previewBuilder;
        private TextureView cameraTexture;
        /// <summary>
        /// JPEG reader created with each preview session, holding up to two images; still captures
        /// target its surface.
        /// </summary>
        private ImageReader imageReader;
        private MediaActionSound shutterSound;
        private Size previewSize;
        private Size pictureSize;
        /// <summary>
        /// Usable screen size in pixels, measured once at construction and used as the target for
        /// size selection.
        /// </summary>
        private int phone_pixel_width;
        private int phone_pixel_height;
        public bool IsPreviewing { get; protected set; }

        private bool flashOn;
        private BarcodeDetector detector;

        private bool barcode_detection_on;
        /// <summary>
        /// Zero until UpdateBarcodeDetectionsMSTimer is first called.
        /// </summary>
        private int barcode_detection_millisecs;
        public bool BarcodeDetectionRunning { get; protected set; }
        /// <summary>
        /// Timer whose Elapsed handler performs each scan; the handler is attached only to timers
        /// created by UpdateBarcodeDetectionsMSTimer.
        /// </summary>
        private System.Timers.Timer barcode_detection_timer;
        private string cameraId;
        /// <summary>
        /// Maps display rotation enum values to degrees for JpegOrientation; being static, the
        /// table is shared by every instance.
        /// </summary>
        static readonly SparseIntArray Orientations = new SparseIntArray();

        /// <summary>
        /// Frame builder reused for every scan; each scan sets a new bitmap on it before building.
        /// </summary>
        private global::Android.Gms.Vision.Frame.Builder vision_frame;

        private CameraOptions cameraFacing;
        /// <summary>
        /// Crop region in sensor coordinates for digital zoom; null means no crop is applied.
        /// </summary>
        private Rect zoomRect;
        /// <summary>
        /// True while a tap-to-focus capture is in flight; further taps are ignored until its
        /// completed or failed callback clears it.
        /// </summary>
        private bool manualFocusEngaged;
        /// <summary>
        /// Allows one still capture at a time, since each capture swaps the ImageReader listener.
        /// </summary>
        private readonly SemaphoreSlim frameLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Constructor used by the runtime when wrapping an existing Java object; it sets up no
        /// camera state.
        /// </summary>
        public CameraPreviewView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Requires the context to be an Activity, since window metrics, UI-thread calls and
        /// display rotation all come from it.
        /// </summary>
        public CameraPreviewView(Context context, CameraOptions facing) : base(context)
        {
            //We have to cast the context to activity
            activity = context as Activity;
            manager = ((Context)activity).GetSystemService(Context.CameraService) as CameraManager;

            //Handling screens with notches, camera holes etc.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 30)
            {
                // On API 30 and later the window bounds are reduced by navigation bar and cutout
                // insets; bounds of 1080 by 2400 with a 24 top and 48 bottom inset give 1080 by
                // 2328.
                var windowMetrics = activity.WindowManager.CurrentWindowMetrics;
                var insets = windowMetrics.WindowInsets.GetInsetsIgnoringVisibility(
                    WindowInsets.Type.NavigationBars() | WindowInsets.Type.DisplayCutout());

                //We subtract all insets from the bounds so they dont get added into
                //the rotation calculations. Fixes rotation bug.
                phone_pixel_width = windowMetrics.Bounds.Width() - insets.Right - insets.Left;
                phone_pixel_height = windowMetrics.Bounds.Height() - insets.Top - insets.Bottom;
            }
            else
            {
                // Older API levels report the display metrics directly, without removing insets.
                var display_metrics = new DisplayMetrics();
                activity.WindowManager.DefaultDisplay.GetMetrics(display_metrics);
                phone_pixel_width = display_metrics.WidthPixels;
                phone_pixel_height = display_metrics.HeightPixels;
            }

            // A one-second timer with no Elapsed handler; StartBarCodeDetection may start it
            // before UpdateBarcodeDetectionsMSTimer replaces it.
            barcode_detection_timer = new System.Timers.Timer(1000);
            // The detector looks only for QR codes.
            detector = new BarcodeDetector.Builder(activity).SetBarcodeFormats(BarcodeFormat.QrCode).Build();

            vision_frame = new global::Android.Gms.Vision.Frame.Builder();

            var isOp = detector.IsOperational;

            flashOn = false;

            this.cameraFacing = facing;


            // Rotation enum values map to 0, 90, 180 and 270 degrees.
            Orientations.Append((int)SurfaceOrientation.Rotation0, 0);
            Orientations.Append((int)SurfaceOrientation.Rotation90, 90);
            Orientations.Append((int)SurfaceOrientation.Rotation180, 180);
            Orientations.Append((int)SurfaceOrientation.Rotation270, 270);

            // The shutter click is loaded once here and played on each TakePhoto.
            shutterSound = new MediaActionSound();
            shutterSound.Load(MediaActionSoundType.ShutterClick);

            CameraDevice = null;
            OpeningCamera = false;

            // The state listener keeps a reference back to this view.
            stateListener = new CameraStateListener { CameraView = this };

            zoomRect = null;
            manualFocusEngaged = false;


            // The texture is the only child view; OnLayout measures and places it explicitly.
            cameraTexture = new TextureView(activity)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)

            };
            // This view receives the texture's availability callbacks, and those callbacks start
            // the preview once the surface exists.
            cameraTexture.SurfaceTextureListener = this;
            // Tap-to-focus: masking the action drops the pointer index bits, so only a first
            // finger down gets through; it cancels any running autofocus, points the AF region at
            // the tap and triggers a single autofocus run.
            cameraTexture.Touch += (s, ev) => {

                //touch action = 0 = finger touch
                if ((((int)ev.Event.Action) & ((int)MotionEventActions.Mask)) != (int)MotionEventActions.Down)
                    return;

                // A tap that arrives while a focus capture is pending is dropped.
                if (manualFocusEngaged)
                    return;

                // All four must exist, so taps do nothing before the session is configured.
                if (CameraDevice == null || previewSession == null || previewBuilder == null || characteristics == null)
                    return;

                // Computed before the builder is touched; ConvertTouchToSensorCoordinates does the
                // mapping.
                var rect = ConvertTouchToSensorCoordinates(ev.Event);

                //Cancel old focus if needed.
                previewSession.StopRepeating();
                // Stopping the repeating request and submitting one cancel capture with AF off
                // clears any running focus before the new trigger.
                previewBuilder.Set(CaptureRequest.ControlAfTrigger, new Integer((int)ControlAFTrigger.Cancel));
                previewBuilder.Set(CaptureRequest.ControlAfMode, new Integer((int)ControlAFMode.Off));
                previewSession.Capture(previewBuilder.Build(), null, null);

                // NOTE: Focus and MeteringArea must be setup for every capture
                // Set region of interest and rectangle dimensions for focus

                //Needs at least one RegionAf. If not available we cannot access the RegionAf capture request
                if ((int)characteristics.Get(CameraCharacteristics.ControlMaxRegionsAf) >= 1)
                {
                    // Set only when the device supports at least one AF region; otherwise the
                    // request keeps whatever regions it had.
                    previewBuilder.Set(CaptureRequest.ControlAfRegions, new MeteringRectangle[] { rect });
                }

                //Some repeating captures have to be reapplyed here. Does not work without.
                ConfigureBuilder(previewBuilder);

                // Set FOCUS MODE, when focus is obtained, sensor sharpness will control the focus lock
                previewBuilder.Set(CaptureRequest.ControlAfMode, new Integer((int)ControlAFMode.Auto));
                // Auto mode plus the Start trigger asks for a single focus sweep, and the tag set
                // next lets the completion callback recognise this request.
                previewBuilder.Set(CaptureRequest.ControlAfTrigger, new Integer((int)ControlAFTrigger.Start));

                //Set Tag to identify if request is autofocus request
                previewBuilder.SetTag("FOCUS_TAG");


                //Process our focus request
                var autoFocusListener = new CameraCaptureListener
                {
                    OnCaptureCompletedAction = (CaptureRequest request) =>
                    {
                        // Cleared on every completion whatever the tag, so the next tap is
                        // accepted.
                        manualFocusEngaged = false;

                        // Only the tagged focus request resets the trigger to Idle and restarts
                        // the repeating preview; without this the preview stopped at the start of
                        // the tap would stay stopped.
                        if (request.Tag.Equals(new Java.Lang.String("FOCUS_TAG")))
                        {
                            //the focus trigger is set to null once the autofocus has completed
                            previewBuilder.Set(CaptureRequest.ControlAfTrigger, new Integer((int)ControlAFTrigger.Idle));
                            previewSession.SetRepeatingRequest(previewBuilder.Build(), null, null);
                        }
                    },
                    OnCaptureFailedAction = (CaptureFailure failure) =>
                    {
                        // On failure only the flag is cleared; the repeating preview is not
                        // restarted here.
                        manualFocusEngaged = false;
                    }
                };

                // The focus request goes out as a one-off capture with the listener attached, and
                // the flag is set after submitting.
                previewSession.Capture(previewBuilder.Build(), autoFocusListener, null);
                manualFocusEngaged = true;

                // Divides by this view's size, not by the texture's size.
                OnTapCoordinates(new System.Tuple<double, double>(ev.Event.GetX() / Width, ev.Event.GetY() / Height));

            };

            // SetupCamera runs last, after the state listener and the texture exist.
            this.AddView(cameraTexture);
            SetupCamera();
        }


        /// <summary>
        /// Opens the camera chosen by cameraFacing. ReleaseCamera nulls previewSize, so
        /// OnSurfaceTextureAvailable calls this again when it finds no size.
        /// </summary>
        private void SetupCamera()
        {
            try
            {
                // While OpeningCamera is set further calls return at once; this method clears it
                // only when setup fails.
                if (OpeningCamera)
                    return;

                // Releasing first closes any open device and clears characteristics and
                // previewSize before they are recomputed.
                ReleaseCamera();
                OpeningCamera = true;

                // If no camera matches the facing, the id is null, the characteristics lookup
                // throws, and the catch clears OpeningCamera.
                cameraId = GetSpecificFacingCamera(cameraFacing);
                characteristics = manager.GetCameraCharacteristics(cameraId);

                // Both sizes target the usable screen size measured in the constructor.
                previewSize = GetOptimalSize(GetPreviewSizes(), phone_pixel_width, phone_pixel_height);
                pictureSize = GetOptimalSize(GetPictureSizes(), phone_pixel_width, phone_pixel_height);

                // Opening is asynchronous, and results arrive through stateListener; this method
                // does not start the preview itself.
                manager.OpenCamera(cameraId, stateListener, null);
            }
            catch (Exception)
            {
                OpeningCamera = false;
            }
        }


        /// <summary>
        /// Builds a session with two outputs: the texture surface for the preview and the
        /// ImageReader surface for stills. It returns early if the device, the texture or the
        /// preview size is missing.
        /// </summary>
        public void StartPreview()
        {
            if (CameraDevice == null || !cameraTexture.IsAvailable || previewSize == null)
            {
                return ;
            }

            SurfaceTexture texture = cameraTexture.SurfaceTexture;

            // The texture buffer takes the chosen preview size, the same size that
            // OnSurfaceTextureAvailable and OnLayout use for the aspect ratio.
            texture.SetDefaultBufferSize(previewSize.Width, previewSize.Height);
            Surface surface = new Surface(texture);

            // preview
            previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            // A new builder replaces any previous one, so flash and AF settings from an earlier
            // session are not carried over, while flashOn keeps its value.
            previewBuilder.AddTarget(surface);

            //set resolution for image reader
            imageReader = ImageReader.NewInstance(pictureSize.Width, pictureSize.Height, global::Android.Graphics.ImageFormatType.Jpeg, 2);

            //Create session with target surface (preview e.g) & output surface (image reader e.g)
            //Targetsurfaces are things we are actually drawing/reading from.

            //also we need this for API 28+
            List<OutputConfiguration> configurations = new List<OutputConfiguration>();

            //add preview surface
            configurations.Add(new OutputConfiguration(surface));

            //add image reader surface for pictures
            configurations.Add(new OutputConfiguration(imageReader.Surface));

            // Session state callbacks are delivered through this executor.
            var executor = new MainThreadExecutor();

            var cameraPreviewListener = new CameraCaptureStateListener
            {
                OnConfiguredAction = (CameraCaptureSession session) =>
                {
                    // The session is stored only here, and UpdatePreview then starts the repeating
                    // preview request.
                    previewSession = session;
                    UpdatePreview();
                },
                OnConfigureFailedAction = (CameraCaptureSession session) =>
                {
                }
            };

            // A SessionConfiguration built from output configurations is the API 28 form of
            // session creation.
            SessionConfiguration sessionConfiguration = new SessionConfiguration(
                (int)SessionType.Regular, configurations, executor, cameraPreviewListener);

            try
            {
                // Barcode detection is requested right after the session request, without waiting
                // for the configured callback.
                CameraDevice.CreateCaptureSession(sessionConfiguration);
                StartBarCodeDetection();
                return;
            }
            catch (CameraAccessException f)
            {
                // Access errors are only written to the console, and previewSession keeps whatever
                // value it had.
                System.Console.WriteLine(f.ToString());
            }

        }

        /// <summary>
        /// Stops the repeating preview request and aborts pending captures.
        /// </summary>
        public void StopPreview()
        {
            // Errors from an already closed session or device are ignored, so this can run during
            // release.
            if (previewSession != null)
            {
                try
                {
                    previewSession.StopRepeating();
                    previewSession.AbortCaptures();
                }
                catch (IllegalStateException)
                {
                }
                catch (CameraAccessException)
                {
                }
            }
        }

        /// <summary>   Takes a photo asynchronously. </summary>
        /// <returns>   A Task. </returns>
        public async Task<byte[]> TakePhoto(float scale, float quality)
        {
            // May be null when the capture fails; the shutter sound plays either way.
            var data = await GetCurrentVideoFrame();
            shutterSound.Play(MediaActionSoundType.ShutterClick);

            if (data != null)
            {
                // ProcessImage rotates the decoded frame, mirrors it for the front camera and
                // scales it before it is re-encoded.
                using (var processed_image = ProcessImage(data, scale))
                {
                    using (var stream = new MemoryStream())
                    {
                        // Quality is a fraction, so 0.85 becomes JPEG quality 85.
                        processed_image.Compress(Bitmap.CompressFormat.Jpeg, (int)(quality * 100f), stream);
                        data = stream.ToArray();
                    }
                }
            }

            return data;
        }


        /// <summary>
        /// Takes one still JPEG through the session and returns its bytes, or null on any failure,
        /// including a missing device.
        /// </summary>
        private async Task<byte[]> GetCurrentVideoFrame()
        {
            ImageAvailableListener available_listener = null;
            // Waiting here keeps a second caller from replacing the listener while a capture is
            // pending.
            await frameLock.WaitAsync();
            try
            {
                var tcs = new TaskCompletionSource<byte[]>();
                if (CameraDevice == null)
                {
                    // The await throws this exception, and the catch below turns it into a null
                    // result.
                    tcs.SetException(new InvalidOperationException("Camera device is not ready"));
                    return await tcs.Task;
                }


                // The listener holds the completion source, and the await below finishes only when
                // it is completed through that listener.
                available_listener = new ImageAvailableListener(tcs);

                //this will set 'photo listener', but all photo related task use 'image available listener'

                imageReader.SetOnImageAvailableListener(available_listener, null);

                var writeRequestBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);


                // Only the ImageReader is targeted, so the still frame is not drawn to the
                // preview.
                writeRequestBuilder.AddTarget(imageReader.Surface);

                //Some repeating captures have to be reapplyed here. Does not work without.
                ConfigureBuilder(writeRequestBuilder);

                //Get the rotation of our phone
                var rotation = activity.WindowManager.DefaultDisplay.Rotation;
                // JPEG orientation follows the display rotation; for example Rotation90 maps to 90
                // degrees.
                writeRequestBuilder.Set(CaptureRequest.JpegOrientation, new Integer(Orientations.Get((int)rotation)));

                // A one-off capture with no capture callback, so completion depends only on the
                // image listener.
                previewSession.Capture(writeRequestBuilder.Build(), null, null);
                return await tcs.Task;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The listener is detached and disposed before the lock is released, so the next
                // caller finds no listener attached.
                if (available_listener != null)
                {
                    imageReader.SetOnImageAvailableListener(null, null);
                    available_listener.Dispose();
                    available_listener = null;
                }
                frameLock.Release();
            }
        }


        /// <summary>
        /// Applied to every request built here; without the crop region, the zoom set by ZoomCamera
        /// would be lost each time a request is rebuilt.
        /// </summary>
        private void ConfigureBuilder(CaptureRequest.Builder builder)
        {

            //Gets images from camera sensor
            builder.Set(CaptureRequest.ControlMode, new Integer((int)ControlMode.Auto));

            if (zoomRect != null)
                builder.Set(CaptureRequest.ScalerCropRegion, zoomRect);
        }


        /// <summary>
        /// Records the desired state and starts or stops the timer only when that state differs
        /// from what is running.
        /// </summary>
        public void ToggleBarcodeDetection(bool barcode_detection)
        {
            if (barcode_detection_on.Equals(barcode_detection))
                return;

            barcode_detection_on = barcode_detection;

            if (barcode_detection_on && !BarcodeDetectionRunning)
                StartBarCodeDetection();
            else if (!barcode_detection_on && BarcodeDetectionRunning)
                StopBarCodeDetection();

        }

        /// <summary>
        /// Each change replaces the timer with a new one that carries the scan handler and starts
        /// it at once, whether or not detection is on; the handler itself checks
        /// BarcodeDetectionRunning.
        /// </summary>
        public void UpdateBarcodeDetectionsMSTimer(int milli_secs)
        {
            if (barcode_detection_millisecs.Equals(milli_secs))
                return;

            barcode_detection_millisecs = milli_secs;

            barcode_detection_timer?.Stop();
            barcode_detection_timer?.Dispose();

            barcode_detection_timer = new System.Timers.Timer(barcode_detection_millisecs);
            barcode_detection_timer.Elapsed += async (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                try
                {
                    if (BarcodeDetectionRunning)
                    {
                        var tcs = new TaskCompletionSource<byte[]>();
                        // The frame is requested on the UI thread and handed back through a
                        // completion source, so the timer callback waits without blocking the UI
                        // thread.
                        activity.RunOnUiThread(async () =>
                        {
                            var data = await GetCurrentVideoFrame();
                            tcs.SetResult(data);
                        });

                        var result = await tcs.Task;
                        if (result != null)
                        {
                            // Scale 1 keeps the frame size, but the bitmap is still rotated the
                            // same way as a photo.
                            using (var bitmp = ProcessImage(result, 1f))
                            {
                                if (bitmp != null)
                                {
                                    using (var frame = vision_frame.SetBitmap(bitmp).Build())
                                    {
                                        var BarCodes = detector.Detect(frame);
                                        if (BarCodes != null && BarCodes.Size() > 0)
                                        {
                                            // Only the first barcode in the result is reported.
                                            var barcode = ((Barcode)BarCodes.ValueAt(0)).RawValue;
                                            OnBarCodeContent(barcode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            };

            barcode_detection_timer.Start();
        }

        /// <summary>
        /// Decodes JPEG bytes into a bitmap rotated by the display rotation and scaled, returning
        /// null when decoding fails or memory runs out.
        /// </summary>
        private Bitmap ProcessImage(byte[] imageData, float scale)
        {
            Bitmap output = null;

            try
            {
                var rotation = 0;
                Matrix matrix = new Matrix();

                var rot = activity.WindowManager.DefaultDisplay.Rotation;
                // Portrait and Rotation90 both rotate by 90 degrees, Rotation270 rotates by 180,
                // and Rotation180 matches no case and stays at 0.
                switch (rot)
                {
                    case SurfaceOrientation.Rotation0:
                    case SurfaceOrientation.Rotation90:
                        rotation = 90;
                        break;
                    case SurfaceOrientation.Rotation270:
                        rotation = 180;
                        break;
                }
                matrix.PreRotate(rotation);

                // The front camera gets a negative x scale, which mirrors the image horizontally
                // after the rotation.
                if (cameraFacing == CameraOptions.Front)
                    matrix.PostScale(-scale, scale);
                else matrix.PostScale(scale, scale);


                if (imageData != null)
                {
                    using (var src = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, null))
                    {
                        output = Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, matrix, true);
                    }//if be nice we would call source recycle, but if source = processed bitmp, reuse crashes app.
                }
            }
            catch (Java.Lang.OutOfMemoryError)
            {
            }
            catch (Exception)
            {

            }


            return output;
        }

        /// <summary>   Zooms the camera by cropping the active sensor area. </summary>
        /// <param name="zoom"> The zoom factor, between 1 and the maximum digital zoom. </param>
        public void ZoomCamera(double zoom)
        {
            // Returns without change when zoom is unsupported, above the maximum or below 1.
            double maxZoom = MaxZoomFactor();
            if (MaxZoomFactor() == 1d || zoom > maxZoom || zoom < 1d)
                return;

            Rect activeRect = (Rect)characteristics.Get(CameraCharacteristics.SensorInfoActiveArraySize);

            // Each side is inset by half the removed span: a 4000 wide array at zoom 2 keeps 2000
            // pixels and is inset 1000 on the left and on the right.
            int cropWidth = (int)((activeRect.Width() - activeRect.Width() / zoom) / 2);
            int cropHeight = (int)((activeRect.Height() - activeRect.Height() / zoom) / 2);

            //Keep the crop offsets at multiples of four.
            cropWidth -= cropWidth & 3;
            // Clearing the low two bits rounds down to a multiple of four. With a 3000 high array
            // and zoom 2 the offset is 750, rounded to 748.
            cropHeight -= cropHeight & 3;

            // The rect is relative to the active array origin; UpdatePreview applies it through
            // ConfigureBuilder.
            zoomRect = new Rect(cropWidth, cropHeight, activeRect.Width() - cropWidth, activeRect.Height() - cropHeight);
            UpdatePreview();
        }


        /// <summary>   Get the optimal size such as the closest to our desired dimensions. </summary>
        /// <param name="sizes">    The sizes. </param>
        /// <param name="w">        The desired width. </param>
        /// <param name="h">        The desired height. </param>
        /// <returns>   The optimal size. </returns>
        private Size GetOptimalSize(Size[] sizes, int w, int h)
        {
            const double ASPECT_TOLERANCE = 0.1;
            // The target is height divided by width, while candidates below use width divided by
            // height; for a 1080 by 2328 screen the target is about 2.16, so a 1920x1080 size at
            // 1.78 falls outside the 0.1 tolerance.
            double targetRatio = (double)h / w;

            if (sizes == null)
                return null;

            global::Android.Util.Size optimalSize = null;
            double minDiff = double.MaxValue;

            // Closeness is measured as the distance between a candidate's height and the screen
            // height.
            int targetHeight = h;

            // Try to find an size match aspect ratio and size
            foreach (global::Android.Util.Size size in sizes)
            {
                double ratio = (double)size.Width / size.Height;

                if (System.Math.Abs(ratio - targetRatio) > ASPECT_TOLERANCE)
                    continue;

                //so finally we get the closest height (which is actually the width since we forced to portrait)
                //to our ideal preview height. This is a heuristic balance to get the absolute ideal height
                //that we can properly scale
                if (System.Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    // The comparison is strict, so the first of several equally close sizes is
                    // kept.
                    optimalSize = size;
                    minDiff = System.Math.Abs(size.Height - targetHeight);
                }
            }

            // Cannot find preview size that match the aspect ratio, ignore the requirement
            if (optimalSize == null)
            {
                // Fallback when no size is within the tolerance: the closest height wins whatever
                // its shape, and ties again keep the earlier size.
                minDiff = double.MaxValue;

                foreach (global::Android.Util.Size size in sizes)
                {
                    if (System.Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = System.Math.Abs(size.Height - targetHeight);
                    }
                }
            }
            // Null only when sizes is null or empty.
            return optimalSize;
        }

        /// <summary>
        /// False until a device is open and its characteristics are loaded.
        /// </summary>
        public bool CameraHasFlash()
        {
            if (this.CameraDevice == null || characteristics == null)
                return false;

            return (bool)characteristics.Get(CameraCharacteristics.FlashInfoAvailable);
        }

        public void ToggleFlash(bool flash)
        {
            // Does nothing before a preview builder exists or when the flash is already in the
            // requested state.
            if (previewBuilder == null || flashOn.Equals(flash))
                return;

            flashOn = !flashOn;

            // Torch mode keeps the flash lit during the preview; the change reaches the camera
            // through UpdatePreview.
            previewBuilder.Set(CaptureRequest.FlashMode, flashOn ? (int)FlashMode.Torch : (int)FlashMode.Off);
            UpdatePreview();
        }

        /// <summary>
        /// A value of 1 means no digital zoom, and 1 is also returned while no device is open.
        /// </summary>
        public double MaxZoomFactor()
        {
            if (CameraDevice == null || characteristics == null)
                return 1d;

            return (double)characteristics.Get(CameraCharacteristics.ScalerAvailableMaxDigitalZoom);
        }

        private Size[] GetPreviewSizes()
        {
            if (characteristics == null)
                return null;

            // Sizes the camera can stream to a SurfaceTexture, used for the preview.
            return (characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap) as StreamConfigurationMap).GetOutputSizes(Java.Lang.Class.FromType(typeof(SurfaceTexture)));
        }

        private Size[] GetPictureSizes()
        {
            if (characteristics == null)
                return null;

            // Sizes the camera can deliver to an ImageReader, used for stills.
            return (characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap) as StreamConfigurationMap).GetOutputSizes(Java.Lang.Class.FromType(typeof(ImageReader)));
        }

        /// <summary>   Releases the camera this view uses, and all states. Has to be called when stopping OR starting the camera, 
        ///             otherwise we will end in a deadlock with no images (next images take inifinitely long).</summary>
        public void ReleaseCamera()
        {
            // Closing the device also ends its session, and StopPreview still runs afterwards,
            // ignoring errors from the closed session.
            if (CameraDevice != null)
            {
                CameraDevice.Close();
                CameraDevice = null;
            }

            //Some drivers dont properly call image available release within preview session and repeating builder calls
            //that is why we force release surface
            StopPreview();

            // Clearing previewSize makes StartPreview return early and makes
            // OnSurfaceTextureAvailable run SetupCamera again.
            characteristics = null;
            previewSize = null;
        }

        /// <summary>
        /// Resetting BarcodeDetectionRunning lets the next StartPreview start detection again for
        /// the new camera.
        /// </summary>
        public void SwitchCamera(CameraOptions facing)
        {
            this.cameraFacing = facing;
            BarcodeDetectionRunning = false;
            SetupCamera();
        }

        /// <summary>   Start barcode detection. </summary>
        private void StartBarCodeDetection()
        {
            try
            {
                // Runs only when detection has been requested and is not already running.
                if (barcode_detection_on && !BarcodeDetectionRunning)
                {
                    barcode_detection_timer.Start();
                    BarcodeDetectionRunning = true;
                }
            }
            catch (Exception)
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
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the first camera whose lens faces as asked: Any picks the first back camera and
        /// Front the first front camera. Other options, or no matching camera, give null.
        /// </summary>
        public string GetSpecificFacingCamera(CameraOptions facing)
        {
            foreach (var c in manager.GetCameraIdList())
            {
                CameraCharacteristics characteristics = manager.GetCameraCharacteristics(c);
                // We choose whatever we find first:
                var curr_face = (Integer)characteristics.Get(CameraCharacteristics.LensFacing);
                // Cameras that report no lens facing are skipped.
                if (curr_face == null)
                    continue;

                if ((int)facing == (int)CameraOptions.Any && curr_face.IntValue() == (int)global::Android.Hardware.Camera2.LensFacing.Back)
                    return c;
                if ((int)facing == (int)CameraOptions.Front && curr_face.IntValue() == (int)global::Android.Hardware.Camera2.LensFacing.Front)
                    return c;
                
            }
            return null;
        }

        /// <summary>   Converts a touch point on the preview to a focus rectangle in sensor coordinates. </summary>
        /// <param name="motionEvent">  The motion event. </param>
        /// <returns>   The focus area around the touch point. </returns>
        private MeteringRectangle ConvertTouchToSensorCoordinates(MotionEvent motionEvent)
        {
            float x = motionEvent.GetX();
            float y = motionEvent.GetY();

            Rect visible_rect = characteristics.Get(CameraCharacteristics.SensorInfoActiveArraySize) as Rect;

            int transformedX = (int)((x / cameraTexture.Width) * visible_rect.Height());
            int transformedY = (int)((y / cameraTexture.Height) * visible_rect.Width());
            int rect_size = 150;

            // The rectangle is 300 by 300 with its left and top clamped at 0, and its weight of
            // 999 is just under the MeteringRectangle maximum of 1000.
            return new MeteringRectangle(System.Math.Max(transformedY - ( rect_size), 0), System.Math.Max(transformedX - ( rect_size), 0), rect_size * 2, rect_size * 2, 999);
        }

        #region TextureView.ISurfaceTextureListener

        /// <summary>
        /// Runs SetupCamera when no preview size is known, sizes the texture to the preview aspect
        /// ratio and starts the preview.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            if (previewSize == null)
                SetupCamera();
            if (previewSize == null)
                return;

            double aspectRatio = (double)previewSize.Width / previewSize.Height;

            // Height is the width times the preview width over its height, so a 1080 wide surface
            // with a 1920x1080 preview gives a height of 1920.
            height = (int)(width * aspectRatio);

            // FrameLayout parameters are set here, while OnLayout measures and lays out the
            // texture itself.
            cameraTexture.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(width, height);

            StartPreview();
        }

        /// <summary>
        /// Returning true tells the texture view the SurfaceTexture may be released; false is
        /// returned only when release throws.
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

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {

        }

        #endregion


        /// <summary>
        /// Resubmits the shared builder as the repeating request after reapplying ConfigureBuilder;
        /// does nothing until the device, the session and the builder all exist.
        /// </summary>
        void UpdatePreview()
        {
            if (CameraDevice == null || previewSession == null || previewBuilder == null)
                return;

            ConfigureBuilder(previewBuilder);
            previewSession.SetRepeatingRequest(previewBuilder.Build(), null, null);

        }

        /// <summary>
        /// Fills the view's width and sets the texture height from the preview aspect ratio; before
        /// a preview size exists the division throws and the catch skips layout.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                var width = r - l;
                var height = b - t;

                double aspectRatio = (double)previewSize.Width / previewSize.Height;

                height = (int)(width * aspectRatio);

                var scaleWidth = MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly);
                var scaleHeight = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

                cameraTexture.Measure(scaleWidth, scaleHeight);
                cameraTexture.Layout(0, 0, width, height);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Raises BarCodeContent with the decoded string as Content when any handler is attached.
        /// </summary>
        void OnBarCodeContent(object obj)
        {
            if (BarCodeContent != null)
                BarCodeContent(this, new ContentEventArgs { Content = obj });
        }

        /// <summary>
        /// Raises TapCoordinates with the normalised tap tuple as Content.
        /// </summary>
        void OnTapCoordinates(object obj)
        {
            if (TapCoordinates != null)
                TapCoordinates(this, new ContentEventArgs { Content = obj });
        }
    }
}
