/*
 * Feeds camera device lifecycle changes back to a CameraPreviewView. On open it stores the device,
 * starts the preview and clears OpeningCamera. On disconnect or error it drops the device and
 * clears the flag.
 */
using Android.Content;
using Android.Hardware.Camera2;
using Android.Runtime;
using Android.Views;

namespace MineVik.MobileShared.Android.NativeViews.Camera
{
	public class CameraStateListener : CameraDevice.StateCallback
	{
		public CameraPreviewView CameraView;

		public override void OnOpened(CameraDevice camera)
		{
			if (CameraView == null)
				return;

			CameraView.CameraDevice = camera;
			CameraView.StartPreview();
			CameraView.OpeningCamera = false;
		}

		public override void OnDisconnected(CameraDevice camera)
		{
			if (CameraView == null)
				return;

			camera.Close();
			CameraView.CameraDevice = null;
			CameraView.OpeningCamera = false;
		}

		public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
		{
			// The device is closed before the null check, so it is released on error even when no
			// view is attached.
			camera.Close();

			if (CameraView == null)
				return;

			CameraView.CameraDevice = null;
			CameraView.OpeningCamera = false;
		}
	}
}
