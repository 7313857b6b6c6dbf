/*
 * Turns Android gesture callbacks into simple events. A fling becomes one of four swipe
 * directions. Double taps and long presses are passed on with the touch position. A
 * GestureDetector that owns this listener drives the overrides, which call the protected On*
 * helpers, which invoke whichever public delegate fields are set.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MineVik.MobileShared.Droid
{
	public class GestureListener : GestureDetector.SimpleOnGestureListener
	{
		/// <summary>
		/// Thresholds used by OnFling, in pixels (velocity in pixels per second). A fling must
		/// travel at least SWIPE_MIN_DISTANCE along one axis, move at least
		/// SWIPE_THRESHOLD_VELOCITY along that axis, and stray less than SWIPE_MAX_OFF_PATH on the
		/// other axis.
		/// </summary>
		private static int SWIPE_MAX_OFF_PATH = 100;
		private static int SWIPE_MIN_DISTANCE = 150;
		private static int SWIPE_THRESHOLD_VELOCITY = 200;

        public EventHandler SwipeLeft;
        public EventHandler SwipeRight;
        public EventHandler SwipeUp;
        public EventHandler SwipeDown;
        public GestureListenerEventHandler DoubleTap;
        public GestureListenerEventHandler LongPress;

        protected virtual void OnLongPress (GestureListenerEventArgs e)
        {
            if (LongPress != null)
                LongPress (this, e);
        }

        protected virtual void OnDoubleTap (GestureListenerEventArgs e)
        {
            if (DoubleTap != null)
                DoubleTap (this, e);
        }

        protected virtual void OnSwipeLeft (EventArgs e)
        {
            if (SwipeLeft != null)
                SwipeLeft (this, e);
        }

        protected virtual void OnSwipeRight (EventArgs e)
        {
            if (SwipeRight != null)
                SwipeRight (this, e);
        }

        protected virtual void OnSwipeUp (EventArgs e)
        {
            if (SwipeUp != null)
                SwipeUp (this, e);
        }

        protected virtual void OnSwipeDown (EventArgs e)
        {
            if (SwipeDown != null)
                SwipeDown (this, e);
        }

        /// <summary>
        /// Carries the touch coordinates, in the view's local pixels, of a double tap or long
        /// press; the parameterless constructor leaves both at zero.
        /// </summary>
        public class GestureListenerEventArgs : EventArgs
        {
            private float _X;
            private float _Y;

            public float X {
                get{ return _X; }
            }

            public float Y {
                get{ return _Y; }
            }

            public GestureListenerEventArgs() : base()
            {
            }

            public GestureListenerEventArgs (float x, float y) : this()
            {
                _X = x;
                _Y = y;
            }
        }

        public delegate void GestureListenerEventHandler (object sender, GestureListenerEventArgs e);

        public GestureListener (Context context)
        { }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
			// dY is start minus end, so it is positive for an upward fling because screen Y grows
			// downward.
			var dX = (e2.GetX() - e1.GetX());
			var dY = (e1.GetY() - e2.GetY());
			// Horizontal is tested first, so a fling that passes both tests counts as left or
			// right. Example: dX 200, dY 50, velocityX 300 gives a right swipe; dX 60, dY -180,
			// velocityY 250 fails the first test and gives a down swipe.
			if (Math.Abs(dY) < SWIPE_MAX_OFF_PATH
					&& Math.Abs(velocityX) >= SWIPE_THRESHOLD_VELOCITY
					&& Math.Abs(dX) >= SWIPE_MIN_DISTANCE )
			{
				if (dX > 0)
				{
					OnSwipeRight (EventArgs.Empty);
				}
				else
				{
					OnSwipeLeft (EventArgs.Empty);
				}

				return true;
			}
            else if (Math.Abs(dX) < SWIPE_MAX_OFF_PATH
                && Math.Abs(velocityY) >= SWIPE_THRESHOLD_VELOCITY
                && Math.Abs(dY) >= SWIPE_MIN_DISTANCE)
            {
				if (dY > 0)
				{
					OnSwipeUp(EventArgs.Empty);
				}
				else
				{
					OnSwipeDown(EventArgs.Empty);
				}

                return true;
            }
            else
            {
                // Neither axis qualified, so the fling is reported as not handled.
                return false;
            }
        }

		public override bool OnDoubleTap(MotionEvent e)
		{
            // Raises DoubleTap with the tap position, then returns whatever the base handler
            // returns.
            OnDoubleTap(new GestureListenerEventArgs(e.GetX(), e.GetY()));

			return base.OnDoubleTap (e);
		}

		public override void OnLongPress(MotionEvent e)
		{
            OnLongPress (new GestureListenerEventArgs (e.GetX(), e.GetY()));

			base.OnLongPress(e);
		}
	}
}
