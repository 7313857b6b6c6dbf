/*
 * Shows a bitmap in an ImageView driven by a transform matrix, fitted and centered in the view.
 * When drag-zoom is enabled, one finger pans the image and two fingers pinch-zoom it within
 * MinZoom and MaxZoom. Every touch also reaches a GestureDetector, whose double-tap and left/right
 * swipe events are raised again as this view's own events. _Matrix holds the live transform and
 * _SavedMatrix a snapshot taken when a gesture or zoom starts; each drag or pinch step rebuilds
 * _Matrix from that snapshot. ActivityData is a set of static keyed stores.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using MineVik.Utility;

using Debug = MineVik.Utility.Debug;

namespace MineVik.MobileShared.Android
{
	public class TouchImageView : ImageView, View.IOnTouchListener
	{
		/// <summary>
		/// Sends this view's touches to OnTouch and switches to matrix scaling so that ImageMatrix
		/// takes effect. Zoom limits default to 0.7 and 5.
		/// </summary>
		public TouchImageView(Context context) : base(context)
		{
			try
			{
				Clickable = true;
				this.context = context;
				SetOnTouchListener(this);
				SetScaleType(ScaleType.Matrix);

				_gestureListener = new GestureListener(this.context);
				_gestureScanner = new GestureDetector(this.context, _gestureListener);

				_gestureListener.DoubleTap += OnDoubleTap;
				_gestureListener.SwipeLeft += OnSwipeLeft;
				_gestureListener.SwipeRight += OnSwipeRight;

				MinZoom = 0.7f;
				MaxZoom = 5f;

				f = new float[9];
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		public TouchImageView(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
		{
			try
			{
				Clickable = true;
				this.context = context;
				SetOnTouchListener(this);
				SetScaleType(ScaleType.Matrix);

				_gestureListener = new GestureListener(this.context);
				_gestureScanner = new GestureDetector(this.context, _gestureListener);

				_gestureListener.DoubleTap += OnDoubleTap;
				_gestureListener.SwipeLeft += OnSwipeLeft;
				_gestureListener.SwipeRight += OnSwipeRight;

				MinZoom = 0.7f;
				MaxZoom = 5f;

				f = new float[9];
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		public event EventHandler SwipeLeft;
		protected virtual void OnSwipeLeft(object sender, EventArgs e)
		{
			if (SwipeLeft != null)
				SwipeLeft(this, e);
		}
		public event EventHandler SwipeRight;
		protected virtual void OnSwipeRight(object sender, EventArgs e)
		{
			if (SwipeRight != null)
				SwipeRight(this, e);
		}
		public event EventHandler SwipeUp;
		protected virtual void OnSwipeUp(object sender, EventArgs e)
		{
			if (SwipeUp != null)
				SwipeUp(this, e);
		}
		public event EventHandler SwipeDown;
		protected virtual void OnSwipeDown(object sender, EventArgs e)
		{
			if (SwipeDown != null)
				SwipeDown(this, e);
		}
		public event GestureListener.GestureListenerEventHandler DoubleTap;
		protected virtual void OnDoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
		{
			if (DoubleTap != null)
				DoubleTap(this, e);
		}

		private bool _EnableDragZoom;
		public bool EnableDragZoom
		{
			get { return _EnableDragZoom; }
			set
			{
				// Acts only on a real change. Resetting _Mode drops any half-finished drag or
				// pinch, and turning the feature off snaps the image back to its fitted position
				// through Restore.
				if (_EnableDragZoom != value)
				{
					_EnableDragZoom = value;
					_Mode = NONE;
					if (!_EnableDragZoom)
						Restore();
					OnEnableDragZoomChanged(EventArgs.Empty);
				}
			}
		}
		public event EventHandler EnableDragZoomChanged;
		protected virtual void OnEnableDragZoomChanged(EventArgs e)
		{
			if (EnableDragZoomChanged != null)
				EnableDragZoomChanged(this, e);
		}

		public PointF Mid
		{
			get { return _Mid; }
			set { _Mid = value; }
		}

		public Matrix Matrix
		{
			get { return _Matrix; }
		}

		public Matrix SavedMatrix
		{
			get { return _SavedMatrix; }
		}

		/// <summary>
		/// Pixel size of the last bitmap, recorded by SetImage and used by Restore as the source
		/// rectangle.
		/// </summary>
		private int _Width;
		private int _Height;
		private Matrix _Matrix = new Matrix();
		private Matrix _SavedMatrix = new Matrix();

		private PointF _Start = new PointF();
		private PointF _Mid = new PointF();
		private float _OldDist = 1f;

		private static int NONE = 0;
		private static int DRAG = 1;
		private static int ZOOM = 2;

		private int _Mode = NONE;

		private Context context;
		/// <summary>
		/// Fallback size that Restore uses while the view reports a width or height of zero or
		/// less.
		/// </summary>
		public int HintWidth;
		public int HintHeight;
		private GestureDetector _gestureScanner;
		private GestureListener _gestureListener;

		/// <summary>
		/// Rebuilds the transform so the whole bitmap fits the view, centered and keeping its
		/// aspect ratio. Example: a 2000x1000 bitmap in a 1000x1000 view is scaled by 0.5 to
		/// 1000x500 and shifted down by 250.
		/// </summary>
		public void Restore()
		{
			try
			{
				_SavedMatrix = new Matrix();
				_Matrix = new Matrix();
				_Matrix.SetTranslate(1f, 1f);

				RectF drawableRect = new RectF(0, 0, _Width, _Height);

				var viewHeight = Height;
				var viewWidth = Width;
				if (viewHeight <= 0)
					viewHeight = HintHeight;
				if (viewWidth <= 0)
					viewWidth = HintWidth;

				RectF viewRect = new RectF(0, 0, viewWidth, viewHeight);
				Debug.WriteLine("Bitmap view rectangle: {0}", viewRect);
				_Matrix.SetRectToRect(drawableRect, viewRect, Matrix.ScaleToFit.Center);

				ImageMatrix = _Matrix;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		protected override void OnAnimationEnd()
		{
			base.OnAnimationEnd();
			OnAnimationEnded(EventArgs.Empty);
		}

		public event EventHandler AnimationStarted;
		protected virtual void OnAnimationStarted(EventArgs e)
		{
			if (AnimationStarted != null)
				AnimationStarted(this, e);
		}

		public event EventHandler AnimationEnded;
		protected virtual void OnAnimationEnded(EventArgs e)
		{
			if (AnimationEnded != null)
				AnimationEnded(this, e);
		}

		protected override void OnAnimationStart()
		{
			base.OnAnimationStart();
			OnAnimationStarted(EventArgs.Empty);
		}

		/// <summary>
		/// Keeps only the bitmap's width and height, then disposes the passed object, so the caller
		/// must not use it afterwards. A null bitmap clears the view without refitting.
		/// </summary>
		public void SetImage(Bitmap bm)
		{
			try
			{
				Debug.WriteLineIf(bm == null, "Bitmap is null");

				SetImageBitmap(bm);

				if (bm == null)
					return;

				_Width = bm.Width;
				_Height = bm.Height;
				bm.Dispose();
				bm = null;

				Restore();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		float[] f;
		float matrix_start_x;
		float matrix_start_y;

		private float PointerDistance(MotionEvent e)
		{
			return MineVik.Utility.MathHelpers.GetDistance(e.GetX(0), e.GetY(0), e.GetX(1), e.GetY(1));
		}

		private void SetMidPoint(ref PointF point, MotionEvent e)
		{
			float x = MineVik.Utility.MathHelpers.GetAverage(e.GetX(0), e.GetX(1));
			float y = MineVik.Utility.MathHelpers.GetAverage(e.GetY(0), e.GetY(1));
			point.Set(x, y);
		}

		/// <summary>
		/// With drag-zoom off, touches go only to the gesture detector. Otherwise the masked action
		/// updates the mode and the matrix, and the result is applied to ImageMatrix. The event is
		/// still passed to the detector, so swipes and double taps keep working.
		/// </summary>
		public bool OnTouch(View view, MotionEvent e)
		{
			try
			{
				if (!EnableDragZoom)
					return _gestureScanner.OnTouchEvent(e);

				switch (e.Action & MotionEventActions.Mask)
				{
					case MotionEventActions.Down:
						_Matrix.GetValues(f);
						// Save the current matrix.
						_SavedMatrix.Set(_Matrix);
						// Record the start point.
						_Start.Set(e.GetX(), e.GetY());
						// Set to move mode.
						_Mode = DRAG;

						_Matrix.GetValues(f);
						matrix_start_x = f[Matrix.MtransX];
						matrix_start_y = f[Matrix.MtransY];
						break;
					case MotionEventActions.PointerDown:
						_OldDist = PointerDistance(e);
						// A second finger starts a pinch only when the fingers are more than 10
						// pixels apart, which keeps the later newDist / _OldDist ratio away from
						// tiny divisors.
						if (_OldDist > 10f)
						{
							// Save the current matrix.
							_SavedMatrix.Set(_Matrix);
							// Calculate the middle point.
							SetMidPoint(ref _Mid, e);
							// Set to zoom mode.
							_Mode = ZOOM;
						}
						break;
					// Lifting any finger ends the gesture, so a pinch that drops to one finger
					// does not pan until a new Down.
					case MotionEventActions.Up:
					case MotionEventActions.PointerUp:
						// Finish.
						_Mode = NONE;
						break;
					case MotionEventActions.Move:
						if (_Mode == DRAG)
						{
							var x = e.GetX();
							var y = e.GetY();

							// The offsets are measured from the Down point, because Move applies
							// them to the snapshot taken at that moment.
							float dx = x - _Start.X;
							float dy = y - _Start.Y;

							_Matrix.GetValues(f);
							Move(dx, dy);
						}
						else if (_Mode == ZOOM)
						{
							float newDist = PointerDistance(e);
							if (newDist > 10f)
							{
								// The scale is relative to the pinch start. Example: fingers 200
								// pixels apart that spread to 300 give 1.5 times the saved
								// transform, pivoting on the midpoint.
								float scale = newDist / _OldDist;
								_Matrix.Set(_SavedMatrix);
								_Matrix.PostScale(scale, scale, _Mid.X, _Mid.Y);
								Debug.WriteLine("Pinch Zoom scale:{0}, x:{1}, y:{2}", scale, _Mid.X, _Mid.Y);
							}

							// Keep the zoom within the allowed range.
							float[] values = new float[9];
							_Matrix.GetValues(values);
							var scaleX = values[Matrix.MscaleX];
							var scaleY = values[Matrix.MscaleY];
							// The clamp reads the absolute scale, which includes the fit scale
							// from Restore. Example: scaleX 0.5 with MinZoom 0.7 is post-scaled by
							// 1.4, which brings it back to 0.7.
							if (scaleX <= MinZoom)
								_Matrix.PostScale(MinZoom / scaleX, MinZoom / scaleY, _Mid.X, _Mid.Y);
							else if (scaleX >= MaxZoom)
								_Matrix.PostScale(MaxZoom / scaleX, MaxZoom / scaleY, _Mid.X, _Mid.Y);
						}
						break;
				}

				SetScaleType(ScaleType.Matrix);
				ImageMatrix = _Matrix;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return _gestureScanner.OnTouchEvent(e);
		}

		/// <summary>
		/// Replaces the transform with the snapshot shifted by dx and dy. It does not update
		/// ImageMatrix; OnTouch does that afterwards.
		/// </summary>
		public void Move(float dx, float dy)
		{
			try
			{
				_Matrix.Set(_SavedMatrix);
				_Matrix.PostTranslate(dx, dy);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// zoomFactor is a target absolute scale, not a multiplier. Example: at scale 2, zoomFactor
		/// 3 gives deltaScale 1.5 and a resulting scale of 3 about (x, y).
		/// </summary>
		public void ZoomAt(float zoomFactor, float x, float y)
		{
			try
			{
				// Save the current matrix.
				_SavedMatrix.Set(_Matrix);
				float[] f = new float[9];
				_Matrix.GetValues(f);
				var oldScale = f[Matrix.MscaleX];
				float deltaScale = zoomFactor / oldScale;
				_Matrix.Set(_SavedMatrix);
				Debug.WriteLine("ZoomAt oldScale:{0}, deltaScale:{1}, x:{2}, y:{3}", oldScale, deltaScale, x, y);
				_Matrix.PostScale(deltaScale, deltaScale, x, y);

				SetScaleType(ScaleType.Matrix);
				ImageMatrix = _Matrix;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Draws one frame of a zoom, then reposts itself with Post until the elapsed fraction t
		/// reaches 1. The scale moves from oldScale toward deltaScale, which acts as the end scale.
		/// Example: duration 300, 150 ms elapsed and a linear interpolator take scale 1 toward 2
		/// and give 1.5. Resetting to identity each frame discards any earlier pan.
		/// </summary>
		private void RunZoomAnim(float oldScale, float deltaScale, float x, float y, long startTime, long duration, global::Android.Views.Animations.IInterpolator interpolator)
		{
			try
			{
				float t = (float)(Java.Lang.JavaSystem.CurrentTimeMillis() - startTime) / ((float)duration);
				t = t > 1 ? 1 : t;
				float interpolatedRatio = interpolator.GetInterpolation(t);
				float tempScale = oldScale + (interpolatedRatio * (deltaScale - oldScale));

				// Reset the matrix to the initial state.
				_Matrix.Reset();
				// Prepare to zoom by moving the origin to the requested x and y point
				_Matrix.PostTranslate(-x, -y);
				// Scale the image.
				Debug.WriteLine("RunZoomAnim, interpolatedRatio: {0}, tempScale: {1}", interpolatedRatio, tempScale);
				_Matrix.PostScale(tempScale, tempScale);
				// Move the origin back
				_Matrix.PostTranslate(x, y);

				// Apply the new Matrix.
				ImageMatrix = _Matrix;

				if (t < 1f)
				{
					// We haven't finished zooming
					Post(new Java.Lang.Runnable(() =>
					{
						// Post this back to the UI thread for another frame
						RunZoomAnim(oldScale, deltaScale, x, y, startTime, duration, interpolator);
					}));
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		public float MinZoom { get; set; }

		public float MaxZoom { get; set; }

		public void ZoomAt(float scale, PointF pt)
		{
			ZoomAt(scale, pt.X, pt.Y);
		}
	}

	/// <summary>
	/// Static string-keyed stores, one per value type, that keep their contents until Clear empties
	/// all five.
	/// </summary>
	public static class ActivityData
	{
		public static Dictionary<string, object> DataObject = new Dictionary<string, object>();
		public static Dictionary<string, int> DataInt = new Dictionary<string, int>();
		public static Dictionary<string, decimal> DataDec = new Dictionary<string, decimal>();
		public static Dictionary<string, string> DataString = new Dictionary<string, string>();
		public static Dictionary<string, bool> DataBool = new Dictionary<string, bool>();

		public static void Clear()
		{
			DataObject.Clear();
			DataInt.Clear();
			DataDec.Clear();
			DataString.Clear();
			DataBool.Clear();
		}
	}
}
