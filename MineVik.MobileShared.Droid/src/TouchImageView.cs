/*
 * Shows a bitmap through an image matrix and lets the user pan and pinch-zoom it while
 * EnableDragZoom is on. Every touch also reaches a GestureListener, whose double taps and left and
 * right swipes are re-raised as this view's events. SetImage records the bitmap size, and Restore
 * fits the bitmap centered into the view. OnTouch tracks a NONE/DRAG/ZOOM mode and rebuilds
 * _Matrix from a copy saved at the start of each gesture, then pushes it to ImageMatrix. ZoomAt
 * and RunZoomAnim rescale the matrix from code about a given point.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using System;

using MineVik.Utility.Extensions;

namespace MineVik.MobileShared.Droid
{
	public class TouchImageView : ImageView, View.IOnTouchListener
	{
		public event EventHandler SwipeLeft;

		public event EventHandler SwipeRight;

		public event EventHandler SwipeUp;

		public event EventHandler SwipeDown;

		public event GestureListener.GestureListenerEventHandler DoubleTap;

		public event EventHandler EnableDragZoomChanged;

		public event EventHandler AnimationStarted;

		public event EventHandler AnimationEnded;

		protected virtual void OnAnimationStarted(EventArgs e)
		{
			if (AnimationStarted != null)
				AnimationStarted(this, e);
		}

		protected virtual void OnAnimationEnded(EventArgs e)
		{
			if (AnimationEnded != null)
				AnimationEnded(this, e);
		}

		protected virtual void OnEnableDragZoomChanged(EventArgs e)
		{
			if (EnableDragZoomChanged != null)
				EnableDragZoomChanged(this, e);
		}

		protected virtual void OnSwipeLeft(object sender, EventArgs e)
		{
			if (SwipeLeft != null)
				SwipeLeft(this, e);
		}

		protected virtual void OnSwipeRight(object sender, EventArgs e)
		{
			if (SwipeRight != null)
				SwipeRight(this, e);
		}

		protected virtual void OnSwipeUp(object sender, EventArgs e)
		{
			if (SwipeUp != null)
				SwipeUp(this, e);
		}

		protected virtual void OnSwipeDown(object sender, EventArgs e)
		{
			if (SwipeDown != null)
				SwipeDown(this, e);
		}

		protected virtual void OnDoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
		{
			if (DoubleTap != null)
				DoubleTap(this, e);
		}

		private bool _EnableDragZoom = false;
		/// <summary>
		/// Size in pixels of the last non-null bitmap given to SetImage; Restore maps this
		/// rectangle onto the view.
		/// </summary>
		private int _Width;
		private int _Height;

        private Context context;
		/// <summary>
		/// Fallback view size used by Restore when the view has not been laid out yet and reports a
		/// width or height of zero or less.
		/// </summary>
		public int HintWidth = 0;
		public int HintHeight = 0;

		public bool EnableDragZoom
		{
			get{ return _EnableDragZoom;}
			set { 
				// Only a real change resets the mode and raises EnableDragZoomChanged. Clearing
				// the mode stops a drag or pinch begun before the switch from carrying on, and
				// turning the feature off also refits the image through Restore.
				if (_EnableDragZoom != value)
				{
					_EnableDragZoom = value;
					_Mode = NONE;
					if (_EnableDragZoom == false)
						Restore();

					OnEnableDragZoomChanged(EventArgs.Empty);
				}
			}
		}
		private Matrix _Matrix = new Matrix();
		private Matrix _SavedMatrix = new Matrix();
		private PointF _Start = new PointF();
		private PointF _Mid = new PointF();
		/// <summary>
		/// Gesture state for OnTouch: DRAG after a one-finger down, ZOOM once a second finger lands
		/// far enough away, NONE after any finger lifts.
		/// </summary>
		private static int NONE = 0;
		private static int DRAG = 1;
		private static int ZOOM = 2;
		private int _Mode = NONE;
		private float _OldDist = 1f;
        private GestureDetector _gestureScanner;
        private GestureListener _gestureListener;
        int maxX, minX, maxY, minY;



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
		/// Scratch buffer for Matrix.GetValues; indexes 2 and 5 hold the X and Y translation.
		/// </summary>
		private float[] f;
		float matrix_start_x, matrix_start_y;

		public float MinZoom { get; set; }

		public float MaxZoom { get; set; }

		public TouchImageView(Context context)
			: base(context)
		{
			try
			{
				Clickable = true;

                this.context = context;
				SetOnTouchListener(this);

				SetScaleType(ImageView.ScaleType.Matrix);

                // The detector receives every touch from OnTouch. Only DoubleTap and the left and
                // right swipes are relayed, each re-raised with this view as sender.
                this._gestureListener = new GestureListener(this.context);
                this._gestureScanner = new GestureDetector(this.context, this._gestureListener);

                this._gestureListener.DoubleTap += this.OnDoubleTap;
                this._gestureListener.SwipeLeft += this.OnSwipeLeft;
                this._gestureListener.SwipeRight += this.OnSwipeRight;

                // Default zoom bounds, enforced by the pinch clamp in OnTouch.
                MinZoom = 0.7f;
                MaxZoom = 5f;

                f = new float[9];
            }
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

        /// <summary>
        /// Same setup as the single-argument constructor, for inflation from layout XML.
        /// </summary>
        public TouchImageView(Context context, Android.Util.IAttributeSet attributeSet)
            : base(context, attributeSet)
        {
            try
            {
                Clickable = true;

                this.context = context;
                SetOnTouchListener(this);

                SetScaleType(ImageView.ScaleType.Matrix);
                this._gestureListener = new GestureListener(this.context);
                this._gestureScanner = new GestureDetector(this.context, this._gestureListener);

                this._gestureListener.DoubleTap += this.OnDoubleTap;
                this._gestureListener.SwipeLeft += this.OnSwipeLeft;
                this._gestureListener.SwipeRight += this.OnSwipeRight;

                MinZoom = 0.7f;
                MaxZoom = 5f;

                f = new float[9];
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

		public void Restore()
		{
			try
			{
				_SavedMatrix = new Matrix();
				_Matrix = new Matrix();
				_Matrix.SetTranslate(1f, 1f);

				// Example: a 400x200 bitmap in an 800x800 view is scaled by 2 to 800x400 and
				// offset 200 pixels down to center it.
				var srcRect = new RectF(0, 0, _Width, _Height);
				var bht = Height;
				var bwt = Width;
				if (bht <= 0)
					bht = HintHeight;
				if (bwt <= 0)
					bwt = HintWidth;
				var destRect = new RectF(0, 0, bwt, bht);

				Utility.Debug.WriteLine("Bitmap view rectangle: {0}", destRect);

				_Matrix.SetRectToRect(srcRect, destRect, Matrix.ScaleToFit.Center);
				ImageMatrix = _Matrix;
			}
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

        protected override void OnAnimationEnd()
        {
            base.OnAnimationEnd();
            OnAnimationEnded(EventArgs.Empty);
        }

        protected override void OnAnimationStart()
        {
            base.OnAnimationStart();
            OnAnimationStarted(EventArgs.Empty);
        }

		public void SetImage(Bitmap bm)
		{
			try
			{
				Utility.Debug.WriteLineIf(bm == null, "Bitmap is null");
				SetImageBitmap(bm);
				// A null bitmap clears the displayed image but keeps the old size and matrix.
				if (bm == null)
					return;
				
				// The size is read before the bitmap object is disposed, because Restore uses only
				// these two numbers.
				_Width = bm.Width;
				_Height = bm.Height;
                bm.Dispose();
                bm = null;

                Restore();
			}
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

         private float PointerDistance(MotionEvent e)
        {
            // Needs at least two pointers. It is called only when a second finger lands and during
            // ZOOM, which is entered only then.
            return Utility.MathHelpers.GetDistance(e.GetX(0), e.GetY(0), e.GetX(1), e.GetY(1));
        }

		private void SetMidPoint(ref PointF point, MotionEvent e)
		{
            point.Set(Utility.MathHelpers.GetAverage(e.GetX(0), e.GetX(1)), Utility.MathHelpers.GetAverage(e.GetY(0), e.GetY(1)));
		}

		public bool OnTouch(View view, MotionEvent e)
		{
            try
            {
                if (!EnableDragZoom)
                    return this._gestureScanner.OnTouchEvent(e);


                // Masking strips the pointer index packed into the action, so PointerDown and
                // PointerUp match for any finger.
                switch (e.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:
						_Matrix.GetValues(f);
						// The saved matrix is the base that Move and the pinch scale build on, so
						// each Move event starts again from the state at touch-down instead of
						// accumulating.
						_SavedMatrix.Set(_Matrix);

						_Start.Set(e.GetX(), e.GetY());

						_Mode = DRAG;

						_Matrix.GetValues(f);
						matrix_start_x = f[2];
						matrix_start_y = f[5];

						break;

					case MotionEventActions.PointerDown:
						_OldDist = PointerDistance(e);
						// Fingers closer than 10 pixels do not start a zoom, which keeps the later
						// newDist / _OldDist ratio away from a tiny divisor.
						if (_OldDist > 10f)
						{
							_SavedMatrix.Set(_Matrix);
							SetMidPoint(ref _Mid, e);
							_Mode = ZOOM;
						}
						break;

					case MotionEventActions.Up:
					case MotionEventActions.PointerUp:
						// Lifting any finger ends the gesture; a finger left on the screen does
						// not drag again until a new Down.
						_Mode = NONE;
						break;

					case MotionEventActions.Move:
						if (_Mode == DRAG)
						{
							var x = e.GetX();
							var y = e.GetY();
							var dx = x - _Start.X;
							var dy = y - _Start.Y;

							_Matrix.GetValues(f);
							float scaleX = f[Matrix.MscaleX];
							float scaleY = f[Matrix.MscaleY];
							float transX = f[Matrix.MtransX];
							float transY = f[Matrix.MtransY];

							// dx and dy are totals since Down, which matches Move resetting to the
							// saved matrix.
							Move(dx, dy);
						}
                        else if (_Mode == ZOOM)
                        {
                            var newDist = PointerDistance(e);
                            if (newDist > 10f)
                            {
                                // The scale is relative to the finger distance at PointerDown and
                                // applied to the saved matrix. For example, fingers moving from
                                // 100 to 250 pixels apart give 2.5 times the starting zoom.
                                var scale = newDist / _OldDist;
                                _Matrix.Set(_SavedMatrix);

                                _Matrix.PostScale(scale, scale, _Mid.X, _Mid.Y);

                                Utility.Debug.WriteLine("Pinch Zoom scale:{0}, x:{1}, y:{2}", scale, _Mid.X, _Mid.Y);
                            }

							var result = new float[9];
							_Matrix.GetValues(result);

							var resultScaleX = result[0];
							var resultScaleY = result[4];

							// Clamp: indexes 0 and 4 are the X and Y scale, and an out-of-range
							// result is scaled back about the pinch midpoint. For example, a scale
							// of 0.4 is multiplied by 0.7 / 0.4 = 1.75 to land on MinZoom. This
							// runs even when the distance check above skipped the rescale.
							if (resultScaleX <= MinZoom)
							{
								_Matrix.PostScale(MinZoom / resultScaleX, MinZoom / resultScaleY, _Mid.X, _Mid.Y);
							}
							else if (resultScaleX >= MaxZoom)
							{
								_Matrix.PostScale(MaxZoom / resultScaleX, MaxZoom / resultScaleY, _Mid.X, _Mid.Y);
							}
                        }

						break;
                }

				SetScaleType(ImageView.ScaleType.Matrix);
				ImageMatrix = _Matrix;
			}
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            // The gesture detector sees every event, even while dragging or zooming and even after
            // a caught exception, and its result becomes this listener's return value.
            return this._gestureScanner.OnTouchEvent(e);
		}

		public void Move(float dx, float dy)
		{
			try
			{
				// Starts from the saved matrix on each call, so dx and dy are offsets from the
				// saved state, not increments.
				_Matrix.Set(_SavedMatrix);
				_Matrix.PostTranslate(dx, dy);
			}
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

		public void ZoomAt(float zoomFactor, float x, float y)
		{
			try
			{
				_SavedMatrix.Set(_Matrix);
				var p = new float[9];
				_Matrix.GetValues(p);
				var scale = p[0];

				// zoomFactor is a target absolute scale. With a current X scale of 2 and a
				// zoomFactor of 3, deltaScale is 1.5, applied about (x, y).
				var deltaScale = zoomFactor / scale;
				_Matrix.Set(_SavedMatrix);
				Utility.Debug.WriteLine("ZoomAt oldScale:{0}, deltaScale:{1}, x:{2}, y:{3}", scale, deltaScale, x, y);
				_Matrix.PostScale(deltaScale, deltaScale, x, y);
				SetScaleType(ImageView.ScaleType.Matrix);
				ImageMatrix = _Matrix;
			}
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

		private void RunZoomAnim(float oldScale, float deltaScale, float x, float y, long startTime, long duration, Android.Views.Animations.IInterpolator interpolator)
		{
			try
			{
				// t is the elapsed fraction of duration, clamped to 1. The interpolator reshapes
				// it, and tempScale moves from oldScale toward the value passed as deltaScale; for
				// example, 1 to 2 at a linear halfway point gives 1.5.
				var t = ((float)(Java.Lang.JavaSystem.CurrentTimeMillis() - startTime) / (float)duration);
				t = t > 1f ? 1f : t;
				var interpolatedRatio = interpolator.GetInterpolation(t);
				var tempScale = oldScale + (interpolatedRatio * (deltaScale - oldScale));

				// Reset discards any translation. The scale is then applied about (x, y) by moving
				// that point to the origin, scaling, and moving it back.
				_Matrix.Reset();
				_Matrix.PostTranslate(-x, -y);

				Utility.Debug.WriteLine("RunZoomAnim, interpolatedRatio: {0}, tempScale: {1}", interpolatedRatio, tempScale);

				_Matrix.PostScale(tempScale, tempScale);
				_Matrix.PostTranslate(x, y);
				ImageMatrix = _Matrix;
				if (t < 1f)
				{
					// Each frame schedules the next one on the view's message queue until t
					// reaches 1, so the last frame is drawn at t = 1.
					this.Post(new Java.Lang.Runnable(() => RunZoomAnim(oldScale, deltaScale, x, y, startTime, duration, interpolator)));
				}
			}
			catch (Exception ex)
			{
				Utility.ExceptionHandler.HandleException(ex, true);
			}
		}

        public void ZoomAt(float scale, PointF pt)
        {
            this.ZoomAt(scale, pt.X, pt.Y);
        }
	}
}
