/*
 * Android renderer that hosts a CameraPreviewView for the shared CameraPreview element and keeps
 * the two in step. On first use it builds the native view, pushes the camera, flash, zoom, barcode
 * and face-detection settings into it, and installs it as the control. Element requests (take
 * picture, flash query, start and stop preview) are forwarded to the native view. Native events
 * (face rectangles, barcode content, tap coordinates) are passed back to the element's matching
 * methods. Photo and flash answers return through task completion sources on the element, and
 * later property changes re-push only the setting that changed.
 */
using Android.Content;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using c = MineVik.MobileShared.Views;

[assembly: ExportRenderer(typeof(MineVik.MobileShared.Views.CameraPreview), typeof(MineVik.MobileShared.Android.Renderers.CameraPreviewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    /// <summary>
    /// The element type is the shared CameraPreview and the native control is CameraPreviewView.
    /// </summary>
    public class CameraPreviewRenderer : ViewRenderer<c.CameraPreview, CameraPreviewView>
    {
        /// <summary>
        /// Cached element read by every handler; it is replaced only when a new element arrives.
        /// </summary>
        private c.CameraPreview camera_preview;
        /// <summary>
        /// Created once per renderer and kept across element changes, so native subscriptions are
        /// always removed from and added to this same instance.
        /// </summary>
        private CameraPreviewView camera_preview_native;

        public CameraPreviewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<c.CameraPreview> e)
        {
            base.OnElementChanged(e);
            // Control is null only before SetNativeControl runs, so the native view is built and
            // seeded just once per renderer.
            if (Control == null)
            {
                camera_preview = Element;
                camera_preview_native = new CameraPreviewView(Context);
                camera_preview_native.SwitchCamera(camera_preview.Camera);
                camera_preview_native.ToggleFlash(camera_preview.Flash);
                camera_preview_native.ZoomCamera(camera_preview.ZoomFactor);
                camera_preview_native.ToggleBarcodeDetection(camera_preview.BarCodeDetection);
                camera_preview_native.UpdateBarcodeDetectionsMSTimer(camera_preview.BarCodeDetectionMSTimer);
                camera_preview_native.ToggleFaceDetection(camera_preview.FaceDetection);
                camera_preview_native.UpdateFaceConfidenceScore(camera_preview.FaceConfidenceScore);
                camera_preview_native.UpdateFaceDetectionsMSTimer(camera_preview.FaceDetectionMSTimer);
                camera_preview_native.UpdateMinimumFaceAreaPercentage(camera_preview.MinimumFaceAreaPercentage);
                // After this, Control returns the native view, which Dispose relies on to release
                // the camera.
                SetNativeControl(camera_preview_native);
            }
            // Handlers are detached through the cached camera_preview, which at this point still
            // refers to the old element because the cache is only reassigned to a replacing
            // element after this block.
            if (e.OldElement != null)
            {
                camera_preview.TakePicture -= OnTakePicture;
                camera_preview.CameraHasFlash -= OnHasFlash;
                camera_preview.StopCameraPreview -= OnStopPreview;
                camera_preview.StartCameraPreview -= OnStartPreview;
                camera_preview_native.FaceRectangles -= OnFaceRectangles;
                camera_preview_native.BarCodeContent -= OnBarCodeContent;
                camera_preview_native.TapCoordinates -= OnTapCoordinates;
            }
            if (e.NewElement != null)
            {
                camera_preview = e.NewElement;
                camera_preview.TakePicture += OnTakePicture;
                camera_preview.CameraHasFlash += OnHasFlash;
                camera_preview.StopCameraPreview += OnStopPreview;
                camera_preview.StartCameraPreview += OnStartPreview;
                // Native events are re-subscribed for the new element right after being removed
                // for the old one, so each event keeps a single subscription.
                camera_preview_native.FaceRectangles += OnFaceRectangles;
                camera_preview_native.BarCodeContent += OnBarCodeContent;
                camera_preview_native.TapCoordinates += OnTapCoordinates;
            }
        }

        protected void OnFaceRectangles(object sender, ContentEventArgs e)
        {
            camera_preview.OnFaceRectangles(e.Content);
        }

        protected void OnBarCodeContent(object sender, ContentEventArgs e)
        {
            camera_preview.OnBarCodeContent(e.Content);
        }

        protected void OnTapCoordinates(object sender, ContentEventArgs e)
        {
            camera_preview.OnTapCoordinates(e.Content);
        }

        protected void OnStartPreview(object sender, EventArgs e)
        {
            camera_preview_native.StartPreview();
        }

        protected void OnStopPreview(object sender, EventArgs e)
        {
            camera_preview_native.StopPreview();
        }

        protected async void OnTakePicture(object sender, EventArgs e)
        {
            // Capture uses the element's current scale and quality, read when the request arrives.
            byte[] img = await camera_preview_native.TakePhoto(camera_preview.PictureScale, camera_preview.PictureQuality);
            // Completing the element's source hands the bytes to whatever code on the shared side
            // is awaiting the photo.
            camera_preview.TakePhotoTaskCompletionSource.SetResult(img);
        }

        protected void OnHasFlash(object sender, EventArgs e)
        {
            // The flash query is synchronous, so the element's source completes before this
            // handler returns.
            bool has_flash = camera_preview_native.CameraHasFlash();
            camera_preview.HasFlashTaskCompletionSource.SetResult(has_flash);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each change name matches at most one branch; any property not listed here is ignored
            // by this renderer.
            if (e.PropertyName == c.CameraPreview.CameraProperty.PropertyName)
            {
                camera_preview_native.SwitchCamera(camera_preview.Camera);
            }
            else if (e.PropertyName == c.CameraPreview.FlashProperty.PropertyName)
            {
                camera_preview_native.ToggleFlash(camera_preview.Flash);
            }
            else if (e.PropertyName == c.CameraPreview.BarCodeDetectionProperty.PropertyName)
            {
                camera_preview_native.ToggleBarcodeDetection(camera_preview.BarCodeDetection);
            }
            else if (e.PropertyName == c.CameraPreview.BarCodeDetectionMSTimerProperty.PropertyName)
            {
                camera_preview_native.UpdateBarcodeDetectionsMSTimer(camera_preview.BarCodeDetectionMSTimer);
            }
            else if (e.PropertyName == c.CameraPreview.FaceDetectionProperty.PropertyName)
            {
                camera_preview_native.ToggleFaceDetection(camera_preview.FaceDetection);
            }
            else if (e.PropertyName == c.CameraPreview.FaceConfidenceScoreProperty.PropertyName)
            {
                camera_preview_native.UpdateFaceConfidenceScore(camera_preview.FaceConfidenceScore);
            }
            else if (e.PropertyName == c.CameraPreview.FaceDetectionMSTimerProperty.PropertyName)
            {
                camera_preview_native.UpdateFaceDetectionsMSTimer(camera_preview.FaceDetectionMSTimer);
            }
            else if (e.PropertyName == c.CameraPreview.MinimumFaceAreaPercentageProperty.PropertyName)
            {
                camera_preview_native.UpdateMinimumFaceAreaPercentage(camera_preview.MinimumFaceAreaPercentage);
            }
            else if (e.PropertyName == VisualElement.XProperty.PropertyName)
            {
                // A change to the element's X position triggers a recalculation of preview
                // orientation and size.
                camera_preview_native.UpdateOrientationAndPreviewSize();
            }
            else if (e.PropertyName == c.CameraPreview.ZoomFactorProperty.PropertyName)
            {
                // Clamps the requested zoom into the native range. With a range of 1 to 8, a
                // request of 12 becomes 8 and a request of 0.5 becomes 1. Writing back a different
                // value raises this same property change again, and that second pass finds the
                // value already in range.
                camera_preview.ZoomFactor = Math.Max(camera_preview_native.MinZoomFactor(), Math.Min(camera_preview.ZoomFactor, camera_preview_native.MaxZoomFactor()));
                camera_preview_native.ZoomCamera(camera_preview.ZoomFactor);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The camera is released only on managed disposal, before the base class tears
                // down the native control.
                Control.ReleaseCamera();
            }
            base.Dispose(disposing);
        }
    }
}
