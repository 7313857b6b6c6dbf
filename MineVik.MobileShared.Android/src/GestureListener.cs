/*
 * Turns Android GestureDetector callbacks into C# events. A fling becomes a left, right, up or
 * down swipe, judged by its distance and velocity. Double taps and long presses are reported with
 * their touch coordinates. Each Android override calls a protected On method, which raises the
 * matching delegate only when one is attached.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Content.Res;

namespace MineVik.MobileShared.Android
{
	public class GestureListener : GestureDetector.SimpleOnGestureListener
	{
		public EventHandler SwipeLeft;
		public EventHandler SwipeRight;
		public EventHandler SwipeUp;
		public EventHandler SwipeDown;

		/// <summary>
		/// A swipe must travel at least 150 pixels along its axis and drift less than 100 across
		/// it. Its velocity along that axis must be at least 200 pixels per second.
		/// </summary>
		private static int SWIPE_MAX_OFF_PATH = 100;
		private static int SWIPE_MIN_DISTANCE = 150;
		private static int SWIPE_THRESHOLD_VELOCITY = 200;

		public GestureListenerEventHandler DoubleTap;
		public GestureListenerEventHandler LongPress;

		public class GestureListenerEventArgs : EventArgs
		{
			private float _X;
			private float _Y;

			public float X
			{
				get { return _X; }
			}

			public float Y
			{
				get { return _Y; }
			}

			public GestureListenerEventArgs()
			{ }

			public GestureListenerEventArgs(float x, float y) : this()
			{
				_X = x;
				_Y = y;
			}
		}

		public delegate void GestureListenerEventHandler(object sender, GestureListenerEventArgs e);

		protected virtual void OnLongPress(GestureListenerEventArgs e)
		{
			if (LongPress != null)
				LongPress(this, e);
		}
		protected virtual void OnDoubleTap(GestureListenerEventArgs e)
		{
			if (DoubleTap != null)
				DoubleTap(this, e);
		}

		protected virtual void OnSwipeLeft(EventArgs e)
		{
			if (SwipeLeft != null)
				SwipeLeft(this, e);
		}

		protected virtual void OnSwipeRight(EventArgs e)
		{
			if (SwipeRight != null)
				SwipeRight(this, e);
		}
		protected virtual void OnSwipeUp(EventArgs e)
		{
			if (SwipeUp != null)
				SwipeUp(this, e);
		}
		protected virtual void OnSwipeDown(EventArgs e)
		{
			if (SwipeDown != null)
				SwipeDown(this, e);
		}

		public GestureListener(Context context)
		{ }

		/// <summary>
		/// Horizontal is tested first, so a fling that meets both sets of limits counts as left or
		/// right. Example: start (100, 500), end (400, 460) and velocityX 800 give xDiff 300 and
		/// yDiff 40, so SwipeRight fires.
		/// </summary>
		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			var xDiff = e2.GetX() - e1.GetX();
			// The subtraction is reversed from xDiff because screen Y grows downward, so a
			// positive yDiff means the finger moved up.
			var yDiff = e1.GetY() - e2.GetY();
			if (Math.Abs(yDiff) < GestureListener.SWIPE_MAX_OFF_PATH && Math.Abs(velocityX) >= GestureListener.SWIPE_THRESHOLD_VELOCITY && Math.Abs(xDiff) >= GestureListener.SWIPE_MIN_DISTANCE)
			{
				if (xDiff > 0) { OnSwipeRight(EventArgs.Empty); } else { OnSwipeLeft(EventArgs.Empty); }
				return true;
			}
			else if (Math.Abs(xDiff) < GestureListener.SWIPE_MAX_OFF_PATH && Math.Abs(velocityY) >= GestureListener.SWIPE_THRESHOLD_VELOCITY && Math.Abs(yDiff) >= GestureListener.SWIPE_MIN_DISTANCE)
			{
				if (yDiff > 0) { OnSwipeUp(EventArgs.Empty); } else { OnSwipeDown(EventArgs.Empty); }
				return true;
			}
			// Flings outside these limits return false and are left unconsumed.
			return false;
		}

		public override bool OnDoubleTap(MotionEvent e)
		{
			OnDoubleTap(new GestureListenerEventArgs(e.GetX(), e.GetY()));
			return base.OnDoubleTap(e);
		}

		public override void OnLongPress(MotionEvent e)
		{
			OnLongPress(new GestureListenerEventArgs(e.GetX(), e.GetY()));
			base.OnLongPress(e);
		}
	}
}
