/*
 * Hosts a native camera preview for the Forms CameraPreview view. On first creation it locks
 * portrait orientation, builds CameraPreviewView from the element's camera, flash, zoom and
 * barcode settings, and sets it as the native control. Requests flow from the element's events
 * (take picture, flash query, start, stop) into the native view. Barcode and tap results flow back
 * through the element's methods. Photo and flash answers are returned through task completion
 * sources owned by the element. Later property changes are forwarded one by one, and disposal
 * releases the camera and restores sensor orientation.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using MineVik.MobileShared.Android.NativeViews.Camera;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(MineVik.MobileShared.Views.CameraPreview), typeof(CameraPreviewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class CameraPreviewRenderer : ViewRenderer<CameraPreview, CameraPreviewView>
    {
        CameraPreview camera_preview;
        CameraPreviewView camera_preview_native;
        Activity activity;

        public CameraPreviewRenderer(Context context) : base(context) {
            // The context must be an Activity, since orientation is set through this reference
            // both here and on dispose.
            activity = context as Activity;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
        {
            base.OnElementChanged(e);
            // The native preview is built only once; a later element change reuses it and only
            // rewires events.
            if (Control == null)
            {
                camera_preview = this.Element;
				activity.RequestedOrientation = ScreenOrientation.Portrait;
                camera_preview_native = new CameraPreviewView(Context, camera_preview.Camera);
                camera_preview_native.ToggleFlash(camera_preview.Flash);
                camera_preview_native.ZoomCamera(camera_preview.ZoomFactor);
                camera_preview_native.ToggleBarcodeDetection(camera_preview.BarCodeDetection);
                camera_preview_native.UpdateBarcodeDetectionsMSTimer(camera_preview.BarCodeDetectionMSTimer);

                SetNativeControl(camera_preview_native);
            }           
			// Native events are detached and reattached on the same native view, so each element
			// swap keeps a single subscription per handler.
			if (e.OldElement != null)
			{
				// Unsubscribe
				e.OldElement.TakePicture -= OnTakePicture;
				e.OldElement.CameraHasFlash -= OnHasFlash;
				e.OldElement.StopCameraPreview -= OnStopPreview;
				e.OldElement.StartCameraPreview -= OnStartPreview;
				camera_preview_native.BarCodeContent -= OnBarCodeContent;
				camera_preview_native.TapCoordinates -= OnTapCoordinates;
			}
			if (e.NewElement != null)
			{
				// Subscribe
				camera_preview = e.NewElement;
				camera_preview.TakePicture += OnTakePicture;
				camera_preview.CameraHasFlash += OnHasFlash;
				camera_preview.StopCameraPreview += OnStopPreview;
				camera_preview.StartCameraPreview += OnStartPreview;
				camera_preview_native.BarCodeContent += OnBarCodeContent;
				camera_preview_native.TapCoordinates += OnTapCoordinates;
			}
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

		/// <summary>
		/// Async void, so no exception escapes to the caller; a capture failure goes to the
		/// element's completion source instead.
		/// </summary>
		protected async void OnTakePicture(object sender, EventArgs e)
		{
            byte[] bitmap;
            try
            {
                bitmap = await camera_preview_native.TakePhoto(camera_preview.PictureScale, camera_preview.PictureQuality);
            }
            catch (Exception ex)
            {
                camera_preview.TakePhotoTaskCompletionSource.TrySetException(ex);
                return;
            }
            // SetResult throws on an already completed source, so the element needs a fresh,
            // uncompleted source for each request.
            camera_preview.TakePhotoTaskCompletionSource.SetResult(bitmap);
        }

        protected void OnHasFlash(object sender, EventArgs e)
        {
            // Answers the flash query synchronously by completing the element's completion source
            // with the native result.
            bool has_flash = camera_preview_native.CameraHasFlash();
            camera_preview.HasFlashTaskCompletionSource.SetResult(has_flash);
        }
             
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
			if(e.PropertyName == CameraPreview.CameraProperty.PropertyName)
			{
                camera_preview_native.SwitchCamera(camera_preview.Camera);
			}
            else if(e.PropertyName == CameraPreview.FlashProperty.PropertyName)
            {
                camera_preview_native.ToggleFlash(camera_preview.Flash);
            }
            else if (e.PropertyName == CameraPreview.BarCodeDetectionProperty.PropertyName)
            {
                camera_preview_native.ToggleBarcodeDetection(camera_preview.BarCodeDetection);
            }
            else if (e.PropertyName == CameraPreview.BarCodeDetectionMSTimerProperty.PropertyName)
            {
                camera_preview_native.UpdateBarcodeDetectionsMSTimer(camera_preview.BarCodeDetectionMSTimer);
            }
            else if(e.PropertyName == CameraPreview.ZoomFactorProperty.PropertyName)
            {                
                // Clamps zoom to the range 1 to the native maximum, e.g. 10 with a maximum of 4
                // becomes 4 and 0.5 becomes 1; writing it back raises this handler again, and that
                // second pass already sees a value in range.
                camera_preview.ZoomFactor = Math.Max(1, Math.Min(camera_preview.ZoomFactor, camera_preview_native.MaxZoomFactor()));
                camera_preview_native.ZoomCamera(camera_preview.ZoomFactor);
            }
        }

		protected override void Dispose(bool disposing)
		{
            if(disposing)
            {
				// Releases the camera before the base dispose, while Control is still available,
				// and hands orientation back to the sensor.
				Control.ReleaseCamera();
				activity.RequestedOrientation = ScreenOrientation.Sensor;
            }
			base.Dispose(disposing);
		}
    }    
}
