/*
 * Adapts a Camera2 capture callback to optional delegates. After the base handling runs, a
 * completed capture hands its request to OnCaptureCompletedAction and a failed one hands its
 * failure to OnCaptureFailedAction. Delegates that are not set are skipped.
 */
using Android.Views;
using System;
using Android.Hardware.Camera2;

namespace MineVik.MobileShared.Android.NativeViews.Camera
{
	public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
	{
		public Action<CaptureRequest>? OnCaptureCompletedAction;
		public Action<CaptureFailure>? OnCaptureFailedAction;
		
		public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
		{
			base.OnCaptureCompleted(session, request, result);
			OnCaptureCompletedAction?.Invoke(request);
		}
		
		public override void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
		{
			base.OnCaptureFailed(session, request, failure);
			OnCaptureFailedAction?.Invoke(failure);
		}
	}
}
