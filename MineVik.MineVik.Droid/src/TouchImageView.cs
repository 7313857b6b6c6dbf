/*
 * Displays one bitmap through an image matrix and supports one-finger drag and two-finger pinch
 * zoom, but only while EnableDragZoom is true. SetImage records the bitmap's size and calls
 * Restore, which fits the image centred in the view. OnTouch works from _SavedMatrix, a snapshot
 * taken when a gesture starts, and rebuilds _Matrix on each move before assigning it to
 * ImageMatrix. Every touch event is also passed to a GestureDetector driving GestureListener,
 * whose double-tap and horizontal swipe events are re-raised by the view whether or not zoom is
 * enabled. GestureListener classifies flings as left, right, up or down swipes using fixed pixel
 * and velocity thresholds.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using MineVik.Utility;

using Java.Lang;
using EventArgs = System.EventArgs;

namespace MineVik.MineVik.Droid
{
    public class TouchImageView : ImageView, View.IOnTouchListener
    {
        #region Class constants ...............................................
        /// <summary>
        /// Touch modes stored in _Mode: NONE ignores moves, DRAG translates and ZOOM scales.
        /// </summary>
        static int NONE = 0;
        static int DRAG = 1;
        static int ZOOM = 2;
        #endregion Class constants


        #region Public events .................................................
        public event EventHandler SwipeLeft;
        protected virtual void OnAnimationStarted(EventArgs e)
        {
            if (AnimationStarted != null)
            {
                AnimationStarted(this, e);
            }
        }

        public event EventHandler SwipeRight;
        protected virtual void OnAnimationEnded(EventArgs e)
        {
            if (AnimationEnded != null)
            {
                AnimationEnded(this, e);
            }
        }

        public event GestureListener.GestureListenerEventHandler DoubleTap;
        protected virtual void OnEnableDragZoomChanged(EventArgs e)
        {
            if (EnableDragZoomChanged != null)
            {
                EnableDragZoomChanged(this, e);
            }
        }

        public event EventHandler EnableDragZoomChanged;
        public event EventHandler AnimationStarted;
        public event EventHandler AnimationEnded;
        #endregion Public events


        #region Event triggers ................................................
        protected virtual void OnSwipeLeft(object sender, EventArgs e)
        {
            if (SwipeLeft != null)
            {
                SwipeLeft(this, e);
            }
        }
        protected virtual void OnSwipeRight(object sender, EventArgs e)
        {
            if (SwipeRight != null)
            {
                SwipeRight(this, e);
            }
        }
        protected virtual void OnDoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
        {
            if (DoubleTap != null)
            {
                DoubleTap(this, e);
            }
        }
        #endregion Page events triggers


        #region Public properties .............................................
        /// <summary>
        /// Only an actual change has any effect: it resets the touch mode, and when zoom is turned
        /// off it refits the image through Restore before raising EnableDragZoomChanged.
        /// </summary>
        public bool EnableDragZoom
        {
            get { return _EnableDragZoom; }
            set
            {
                if (_EnableDragZoom != value)
                {
                    _EnableDragZoom = value;

                    _Mode = NONE;

                    if (!_EnableDragZoom)
                    {
                        Restore();
                    }

                    OnEnableDragZoomChanged(EventArgs.Empty);
                }
            }
        }

        public PointF Mid
        {
            get { return _Mid; }
            set { _Mid = value; }
        }

        /// <summary>
        /// Live matrix; changes to it show only after it is assigned to ImageMatrix.
        /// </summary>
        public Matrix Matrix
        {
            get { return _Matrix; }
        }

        public Matrix SavedMatrix
        {
            get { return _SavedMatrix; }
        }


        Matrix _Matrix = new Matrix();

        /// <summary>
        /// Snapshot taken at the start of a drag or pinch; each move applies its total change to
        /// this snapshot rather than adding to the last move.
        /// </summary>
        Matrix _SavedMatrix = new Matrix();

        // Remember some things for zooming
        PointF _Start = new PointF();
        PointF _Mid = new PointF();
        int _Mode = NONE;
        /// <summary>
        /// Finger distance when the second finger went down, used as the denominator of the pinch
        /// scale.
        /// </summary>
        float _OldDist = 1f;
        #endregion Public properties


        #region View members ..................................................
        public TouchImageView(Context context, IAttributeSet attributeSet)
            : base(context, attributeSet)
        {
            try
            {
                Clickable = true;
                this.context = context;

                //Set OnTouch Listener for Image View
                SetOnTouchListener(this);

                // ImageMatrix only takes effect under ScaleType.Matrix.
                SetScaleType(ScaleType.Matrix);

                _gestureListener = new GestureListener(this.context);
                // The detector feeds _gestureListener, whose events are re-raised below as this
                // view's own events.
                _gestureScanner = new GestureDetector(this.context, _gestureListener);

                //Set OnDoubleTap Listener for Image View
                _gestureListener.DoubleTap += OnDoubleTap;
                _gestureListener.SwipeLeft += OnSwipeLeft;
                _gestureListener.SwipeRight += OnSwipeRight;
            }
            catch(System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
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
        #endregion View members


        #region Public members ................................................
        /// <summary>
        /// Replaces both matrices with a fit that centres the image in the view, which discards any
        /// drag or zoom.
        /// </summary>
        public void Restore()
        {
            try
            {
                _SavedMatrix = new Matrix();
                _Matrix = new Matrix();
                _Matrix.SetTranslate(1.0f, 1.0f);
                var imgRect = new RectF(0, 0, _Width, _Height);
                int viewHeight = Height;
                int viewWidth = Width;
                // Before layout Height and Width can be 0, so the public hints stand in for the
                // view size.
                if (Height <= 0)
                {
                    viewHeight = HintHeight;
                }
                if (Width <= 0)
                {
                    viewWidth = HintWidth;
                }
                var viewRect = new RectF(0, 0, viewWidth, viewHeight);
                Debug.WriteLine("Bitmap view rectangle: {0}", viewRect);
                // ScaleToFit.Center keeps the aspect ratio. For example, a 2000x1000 bitmap in a
                // 1000x1000 view is scaled by 0.5 to 1000x500 and shifted down 250.
                _Matrix.SetRectToRect(imgRect, viewRect, Matrix.ScaleToFit.Center);
                ImageMatrix = _Matrix;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// A null bitmap clears the image and returns without touching the stored size or the
        /// matrix.
        /// </summary>
        public void SetImage(Bitmap bm)
        {
            try
            {
                Debug.WriteLineIf(bm == null, "Bitmap is null");

                SetAdjustViewBounds(true);

                SetImageBitmap(bm);

                if (bm == null)
                    return;

                // Width and height are read before Dispose so that Restore can fit the image
                // afterwards.
                _Width = bm.Width;
                _Height = bm.Height;

                bm.Dispose();
                bm = null;
                Restore();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        #endregion Public members


        #region Private members ...............................................
        float PointerDistance(MotionEvent e)
        {
            // Uses pointer indices 0 and 1, so it needs at least two pointers down.
            return MathHelpers.GetDistance(e.GetX(0), e.GetY(0), e.GetX(1), e.GetY(1));
        }

        void SetMidPoint(ref PointF point, MotionEvent e)
        {
            point.Set(MathHelpers.GetAverage(e.GetX(0), e.GetX(1)), MathHelpers.GetAverage(e.GetY(0), e.GetY(1)));
        }

        /// <summary>
        /// When zoom is disabled the matrix is left alone, but the event still goes to the gesture
        /// detector so double-tap and swipes are still detected.
        /// </summary>
        public bool OnTouch(View view, MotionEvent e)
        {
            try
            {
                if (EnableDragZoom)
                {
                    // A local alias taken once per event, because Restore can replace _SavedMatrix
                    // with a new instance.
                    var savedMatrix = _SavedMatrix;
                    
                    switch (e.Action & MotionEventActions.Mask)
                    {
                        case MotionEventActions.Down:   // first finger down only
                            savedMatrix.Set(_Matrix);
                            _Start.Set(e.GetX(), e.GetY());
                            _Mode = DRAG;
                            break;
                        case MotionEventActions.PointerDown: // second finger down
                            _OldDist = PointerDistance(e);
                            // A second finger closer than 10 px does not start zoom, because such
                            // a small base distance would make small movements give huge scale
                            // ratios.
                            if (_OldDist > 10f)
                            {
                                savedMatrix.Set(_Matrix);
                                SetMidPoint(ref _Mid, e);
                                _Mode = ZOOM;
                            }
                            break;
                        case MotionEventActions.Up: // first finger lifted
                        case MotionEventActions.PointerUp: // second finger lifted
                            // Lifting either finger ends the gesture; a new Down or PointerDown
                            // takes a fresh snapshot.
                            _Mode = NONE;
                            break;
                        case MotionEventActions.Move:
                            if (_Mode == DRAG)
                            {
                                // Offsets are measured from the first touch point, and Move
                                // applies them to the snapshot, so the image follows the finger
                                // without drift.
                                float dx = e.GetX() - _Start.X;
                                float dy = e.GetY() - _Start.Y;
                                Move(dx, dy);
                            }
                            else if (_Mode == ZOOM)
                            {
                                float newDist = PointerDistance(e);
                                if (newDist > 10f)
                                {
                                    // The scale is relative to the distance at pinch start. For
                                    // example, fingers moving from 200 px to 300 px apart give
                                    // 1.5, applied to the snapshot about the midpoint.
                                    float scale = newDist / _OldDist;
                                    _Matrix.Set(savedMatrix);
                                    _Matrix.PostScale(scale, scale, _Mid.X, _Mid.Y);
                                    Debug.WriteLine("Pinch Zoom scale:{0}, x:{1}, y:{2}", scale, _Mid.X, _Mid.Y);
                                }
                            }
                            break;
                    }

                    SetScaleType(ScaleType.Matrix);
                    ImageMatrix = _Matrix;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            // The return value comes only from the gesture detector, whether or not drag/zoom
            // handled the event.
            return _gestureScanner.OnTouchEvent(e);
        }

        public void Move(float dx, float dy)
        {
            try
            {
                // Starts from the snapshot each time, so dx and dy are total offsets from gesture
                // start, not per-event steps. The result shows only after ImageMatrix is assigned.
                _Matrix.Set(_SavedMatrix);
                _Matrix.PostTranslate(dx, dy);
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// zoomFactor is the target absolute x-scale, not a multiplier. For example, a current
        /// scale of 0.5 with zoomFactor 2 gives a deltaScale of 4, so the result is 2 about (x, y).
        /// </summary>
        public void ZoomAt(float zoomFactor, float x, float y)
        {
            try
            {
                _SavedMatrix.Set(_Matrix);
                float[] matrixValues = new float[9];
                _Matrix.GetValues(matrixValues);
                // MscaleX is the matrix's x-scale entry, read here as the current zoom level.
                float oldScale = matrixValues[Matrix.MscaleX];
                float deltaScale = zoomFactor / oldScale;
                _Matrix.Set(_SavedMatrix);
                Debug.WriteLine("ZoomAt oldScale:{0}, deltaScale:{1}, x:{2}, y:{3}", oldScale, deltaScale, x, y);
                _Matrix.PostScale(deltaScale, deltaScale, x, y);
                ImageMatrix = _Matrix;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Animates the scale from oldScale to deltaScale, the target scale, about (x, y),
        /// rebuilding the matrix from identity each frame.
        /// </summary>
        void RunZoomAnim(float oldScale, float deltaScale, float x, float y, long startTime, long duration, IInterpolator interpolator)
        {
            try
            {
                // This is the elapsed fraction of the duration, clamped to 1. For example, 150 ms
                // into a 300 ms animation gives 0.5, and the interpolator then shapes that value.
                float delta = (float)(JavaSystem.CurrentTimeMillis() - startTime) / duration;
                delta = delta > 1.0f ? 1.0f : delta;
                float interpolatedRatio = interpolator.GetInterpolation(delta);
                float tempScale = oldScale + (interpolatedRatio * (deltaScale - oldScale));
                _Matrix.Reset();
                // Translating to the origin, scaling, then translating back scales about (x, y).
                _Matrix.PostTranslate(-x, -y);
                Debug.WriteLine("RunZoomAnim, interpolatedRatio: {0}, tempScale: {1}", interpolatedRatio, tempScale);
                _Matrix.PostScale(tempScale, tempScale);
                _Matrix.PostTranslate(x, y);
                ImageMatrix = _Matrix;
                if (delta < 1.0f)
                {
                    // Each frame posts the next one to the view's message queue until the full
                    // duration has passed.
                    this.Post(new Runnable(() =>
                    { RunZoomAnim(oldScale, deltaScale, x, y, startTime, duration, interpolator); }));
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void ZoomAt(float scale, PointF pt)
        {
            ZoomAt(scale, pt.X, pt.Y);
        }
        #endregion Private members


        #region Class fields ..................................................
        bool _EnableDragZoom;
        int _Width;
        int _Height;
        #endregion Class fields


        Context context;
        public int HintWidth = 0;
        public int HintHeight = 0;
        GestureDetector _gestureScanner;
        GestureListener _gestureListener;
    }

    /// <summary>
    /// Turns GestureDetector callbacks into C# events: double-tap and long-press with their
    /// coordinates, and flings classified as four swipe directions.
    /// </summary>
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        #region Class constants ...............................................
        /// <summary>
        /// Pixel and pixel-per-second limits: a swipe must travel at least 150 px along its axis,
        /// drift under 100 px across it, and reach 200 px/s along it.
        /// </summary>
        static int SWIPE_MAX_OFF_PATH = 100;
        static int SWIPE_MIN_DISTANCE = 150;
        static int SWIPE_THRESHOLD_VELOCITY = 200;
        #endregion Class constants


        #region Class methods .................................................
        public class GestureListenerEventArgs : EventArgs
        {
            private float _X;
            public float X
            {
                get { return _X; }
            }

            private float _Y;
            public float Y
            {
                get { return _Y; }
            }
            public GestureListenerEventArgs()
            {

            }
            public GestureListenerEventArgs(float x, float y)
                : this()
            {
                _X = x;
                _Y = y;
            }
        }

        public delegate void GestureListenerEventHandler(object sender, GestureListenerEventArgs e);
        #endregion Class methods
        #region Public events .................................................
        public EventHandler SwipeLeft;
        public EventHandler SwipeRight;
        public EventHandler SwipeUp;
        public EventHandler SwipeDown;
        public GestureListenerEventHandler DoubleTap;
        public GestureListenerEventHandler LongPress;
        protected virtual void OnLongPress(GestureListenerEventArgs e)
        {
            if (LongPress != null)
            {
                LongPress(this, e);
            }
        }

        protected virtual void OnDoubleTap(GestureListenerEventArgs e)
        {
            if (DoubleTap != null)
            {
                DoubleTap(this, e);
            }
        }
        protected virtual void OnSwipeLeft(EventArgs e)
        {
            if (SwipeLeft != null)
            {
                SwipeLeft(this, e);
            }
        }

        protected virtual void OnSwipeRight(EventArgs e)
        {
            if (SwipeRight != null)
            {
                SwipeRight(this, e);
            }
        }

        protected virtual void OnSwipeUp(EventArgs e)
        {
            if (SwipeUp != null)
            {
                SwipeUp(this, e);
            }
        }
        protected virtual void OnSwipeDown(EventArgs e)
        {
            if (SwipeDown != null)
            {
                SwipeDown(this, e);
            }
        }
        #endregion Public events
        #region Bundle members ................................................
        public GestureListener(Context context) : base()
        {
            
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            float xdiff = e2.GetX() - e1.GetX();
            // The y difference is taken start minus end, so a positive ydiff means the finger
            // moved up the screen.
            float ydiff = e1.GetY() - e2.GetY();

            // Horizontal swipes are checked first. For example, dx = -180 with dy = 40 and
            // velocityX = -600 raises SwipeLeft and consumes the fling.
            if ((System.Math.Abs(ydiff) < SWIPE_MAX_OFF_PATH) && (System.Math.Abs(velocityX) >= SWIPE_THRESHOLD_VELOCITY) && System.Math.Abs(xdiff) >= SWIPE_MIN_DISTANCE)
            {
                if (xdiff > 0)
                {
                    OnSwipeRight(EventArgs.Empty);
                }
                else
                {
                    OnSwipeLeft(EventArgs.Empty);
                }

                return true;
            }
            else if ((System.Math.Abs(xdiff) < SWIPE_MAX_OFF_PATH) && (System.Math.Abs(velocityY) >= SWIPE_THRESHOLD_VELOCITY) && System.Math.Abs(ydiff) >= SWIPE_MIN_DISTANCE)
            {
                if (ydiff > 0)
                {
                    OnSwipeUp(EventArgs.Empty);
                }
                else
                {
                    OnSwipeDown(EventArgs.Empty);
                }

                return true;
            }

            // Flings that meet neither axis's limits are not consumed.
            return false;
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            // The coordinates of the double-tap event are passed on, and TouchImageView uses them
            // as the zoom centre.
            OnDoubleTap(new GestureListenerEventArgs(e.GetX(), e.GetY()));
            return base.OnDoubleTap(e);
        }
        public override void OnLongPress(MotionEvent e)
        {
            OnLongPress(new GestureListenerEventArgs(e.GetX(), e.GetY()));
            base.OnLongPress(e);
        }
        #endregion Bundle members
    }
}
