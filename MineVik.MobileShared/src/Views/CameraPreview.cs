/*
 * A Xamarin.Forms view that holds camera settings as bindable properties and exchanges commands
 * and results with the handlers of its events. Commands go out as events: StartPreview and
 * StopPreview raise them directly, while TakeAPicture and HasFlash each create a fresh
 * TaskCompletionSource, raise their event and return that source's task. Those tasks complete only
 * when code outside this class sets a result on the public source fields. Results come back
 * through the public On methods, which wrap a payload in ContentEventArgs and raise
 * FaceRectangles, BarCodeContent or TapCoordinates. Several properties clamp incoming values in
 * coerce callbacks.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace MineVik.MobileShared.Views
{
    public class CameraPreview : View
    {
        /// <summary>
        /// TakeAPicture replaces this source on every call and returns its task, which stays
        /// pending until something outside this class sets a result, exception or cancellation on
        /// it.
        /// </summary>
        public TaskCompletionSource<byte[]> TakePhotoTaskCompletionSource;
        /// <summary>
        /// HasFlash replaces this source on each call, and the task it returns stays pending until
        /// something outside this class completes it.
        /// </summary>
        public TaskCompletionSource<bool> HasFlashTaskCompletionSource;
		/// <summary>
		/// Only the lower bound is enforced: -0.5 becomes 0, while 3.0 is stored unchanged.
		/// </summary>
		public static readonly BindableProperty PictureScaleProperty =
            BindableProperty.Create(propertyName: "PictureScale",
            returnType: typeof(float),
            declaringType: typeof(CameraPreview),
            defaultValue: 1.0f,
            defaultBindingMode: BindingMode.OneWay,
            coerceValue: (bindable, value) =>
            {
                var val = (float)value;

                if (val < 0.0f)
                    val = 0.0f;

                return val;
            });

		public float PictureScale
		{
			get { return (float)GetValue(PictureScaleProperty); }
			set { SetValue(PictureScaleProperty, value); }
		}

        /// <summary>
        /// Clamped to the range 0 to 1: 1.5 becomes 1.0 and -0.2 becomes 0.
        /// </summary>
        public static readonly BindableProperty PictureQualityProperty =
		BindableProperty.Create(propertyName: "PictureQuality",
			returnType: typeof(float),
			declaringType: typeof(CameraPreview),
			defaultValue: 1.0f,
			defaultBindingMode: BindingMode.OneWay, coerceValue: (bindable, value) =>
            {
                var val = (float)value;

                if (val < 0.0f)
                    val = 0.0f;
                else if (val > 1.0f)
                    val = 1.0f;

                return val;
            });

		public float PictureQuality
		{
			get { return (float)GetValue(PictureQualityProperty); }
			set { SetValue(PictureQualityProperty, value); }
		}

		public static readonly BindableProperty FlashProperty =
			BindableProperty.Create(propertyName: "Flash",
				returnType: typeof(bool),
				declaringType: typeof(CameraPreview),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay);

		public bool Flash
		{
			get { return (bool)GetValue(FlashProperty); }
			set { SetValue(FlashProperty, value); }
		}

		/// <summary>
		/// No coerce callback, so zero or negative zoom values are stored as given.
		/// </summary>
		public static readonly BindableProperty ZoomFactorProperty =
			BindableProperty.Create(propertyName: "ZoomFactor",
				returnType: typeof(double),
				declaringType: typeof(CameraPreview),
				defaultValue: 1d,
				defaultBindingMode: BindingMode.OneWay);

		public double ZoomFactor
		{
			get { return (double)GetValue(ZoomFactorProperty); }
			set { SetValue(ZoomFactorProperty, value); }
		}

		public static readonly BindableProperty CameraProperty =
			BindableProperty.Create(propertyName: "Camera",
				returnType: typeof(CameraOptions),
				declaringType: typeof(CameraPreview),
				defaultValue: CameraOptions.Rear,
				defaultBindingMode: BindingMode.OneWay);

		public CameraOptions Camera
		{
			get { return (CameraOptions)GetValue(CameraProperty); }
			set { SetValue(CameraProperty, value); }
		}

		public static readonly BindableProperty FaceDetectionProperty =
			BindableProperty.Create(propertyName: "FaceDetection",
				returnType: typeof(bool),
				declaringType: typeof(CameraPreview),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay);

		public bool FaceDetection
		{
			get { return (bool)GetValue(FaceDetectionProperty); }
			set { SetValue(FaceDetectionProperty, value); }
		}

		public static readonly BindableProperty BarCodeDetectionProperty =
			BindableProperty.Create(propertyName: "BarCodeDetection",
				returnType: typeof(bool),
				declaringType: typeof(CameraPreview),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay);

		public bool BarCodeDetection
		{
			get { return (bool)GetValue(BarCodeDetectionProperty); }
			set { SetValue(BarCodeDetectionProperty, value); }
		}

		/// <summary>
		/// Defaults to 1000 and is not coerced, so zero or negative values pass through unchanged.
		/// </summary>
		public static readonly BindableProperty BarCodeDetectionMSTimerProperty =
			BindableProperty.Create(propertyName: "BarCodeDetectionMSTimer",
				returnType: typeof(int),
				declaringType: typeof(CameraPreview),
				defaultValue: 1000,
				defaultBindingMode: BindingMode.OneWay);

		public int BarCodeDetectionMSTimer
		{
			get { return (int)GetValue(BarCodeDetectionMSTimerProperty); }
			set { SetValue(BarCodeDetectionMSTimerProperty, value); }
		}

		/// <summary>
		/// Clamped to 0 to 100 inclusive: 150 becomes 100 and -5 becomes 0.
		/// </summary>
		public static readonly BindableProperty FaceConfidenceScoreProperty =
			BindableProperty.Create(propertyName: "FaceConfidenceScore",
				returnType: typeof(int),
				declaringType: typeof(CameraPreview),
				defaultValue: 0,
				defaultBindingMode: BindingMode.OneWay, coerceValue: (bindable, value) =>
            {
                var val = (int)value;

                if (val < 0)
                    val = 0;
                else if (val > 100)
                    val = 100;

                return val;
            });

		public int FaceConfidenceScore
		{
			get { return (int)GetValue(FaceConfidenceScoreProperty); }
			set { SetValue(FaceConfidenceScoreProperty, value); }
		}

		public static readonly BindableProperty FaceDetectionMSTimerProperty =
			BindableProperty.Create(propertyName: "FaceDetectionMSTimer",
				returnType: typeof(int),
				declaringType: typeof(CameraPreview),
				defaultValue: 1000,
				defaultBindingMode: BindingMode.OneWay);

		public int FaceDetectionMSTimer
		{
			get { return (int)GetValue(FaceDetectionMSTimerProperty); }
			set { SetValue(FaceDetectionMSTimerProperty, value); }
		}

		/// <summary>
		/// Clamped to 0 to 100 as a float: 120.5 becomes 100 and -1 becomes 0.
		/// </summary>
		public static readonly BindableProperty MinimumFaceAreaPercentageProperty =
			BindableProperty.Create(propertyName: "MinimumFaceAreaPercentage",
				returnType: typeof(float),
				declaringType: typeof(CameraPreview),
				defaultValue: 0f,
				defaultBindingMode: BindingMode.OneWay, coerceValue: (bindable, value) =>
            {
                var val = (float)value;

                if (val < 0f)
                    val = 0f;
                else if (val > 100f)
                    val = 100f;

                return val;
            });

		public float MinimumFaceAreaPercentage
		{
			get { return (float)GetValue(MinimumFaceAreaPercentageProperty); }
			set { SetValue(MinimumFaceAreaPercentageProperty, value); }
		}

        public Task<bool> HasFlash()
        {
            // The source is created before the event is raised, so a handler that answers
            // synchronously finds the new source already in the field.
            HasFlashTaskCompletionSource = new TaskCompletionSource<bool>();

            // With no CameraHasFlash handler attached, nothing completes the source and the
            // returned task never finishes. A later call replaces the field, so a late answer goes
            // to whichever source is stored at that time.
            OnHasFlash();

            return HasFlashTaskCompletionSource.Task;
        }

        public Task<byte[]> TakeAPicture()
		{
			// Same order as HasFlash: the source must exist before the event fires, or a
			// synchronous handler would complete the previous source.
			TakePhotoTaskCompletionSource = new TaskCompletionSource<byte[]>();

			// Without a TakePicture handler, the returned task never completes.
			OnTakePicture();

			return TakePhotoTaskCompletionSource.Task;
		}

	    /// <summary>
	    /// These three events carry an object payload in Content; this class does not check its
	    /// type or whether it is null.
	    /// </summary>
	    public event EventHandler<ContentEventArgs> FaceRectangles;
	    public event EventHandler<ContentEventArgs> BarCodeContent;
	    public event EventHandler<ContentEventArgs> TapCoordinates;
	    public event EventHandler<EventArgs> TakePicture;
        public event EventHandler<EventArgs> CameraHasFlash;
		public event EventHandler<EventArgs> StopCameraPreview;
		public event EventHandler<EventArgs> StartCameraPreview;

	    /// <summary>
	    /// Only raises the event; no property or field of this view changes here.
	    /// </summary>
	    public void StopPreview()
	    {
            if (StopCameraPreview != null)
	            StopCameraPreview(this, EventArgs.Empty);
		}

	    public void StartPreview()
	    {
            if (StartCameraPreview != null)
	            StartCameraPreview(this, EventArgs.Empty);
		}

		/// <summary>
		/// Private so that TakePicture fires only from TakeAPicture, after a fresh completion
		/// source is in place.
		/// </summary>
		private void OnTakePicture()
		{
            if (TakePicture != null)
                TakePicture(this, EventArgs.Empty);
        }

	    private void OnHasFlash()
	    {
            if (CameraHasFlash != null)
	            CameraHasFlash(this, EventArgs.Empty);
		}

        /// <summary>
        /// A new ContentEventArgs is built on each call, and obj is passed through unchanged,
        /// including null.
        /// </summary>
        public void OnFaceRectangles(object obj)
        {
            if (FaceRectangles != null)
                FaceRectangles(this, new ContentEventArgs{Content = obj});
        }

        /// <summary>
        /// Passes what the renderer read from a barcode to BarCodeContent subscribers.
        /// </summary>
        public void OnBarCodeContent(object obj)
        {
            if (BarCodeContent != null)
                BarCodeContent(this, new ContentEventArgs{Content = obj});
        }

        /// <summary>
        /// Passes the tapped point of the preview, as fractions of its width and height, to
        /// TapCoordinates subscribers.
        /// </summary>
        public void OnTapCoordinates(object obj)
        {
            if (TapCoordinates != null)
                TapCoordinates(this, new ContentEventArgs{Content = obj});
        }
    }
}
