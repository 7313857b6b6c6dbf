/*
 * Wraps one view and turns touch input on it into zoom, pan and swipe behaviour. A double tap or a
 * pinch enters zoom mode, kept in pan_zoom_mode. While that flag is set, panning moves the scale
 * anchor of Content and swipes are ignored. While it is clear, left and right swipes are raised as
 * events. Recognizers are attached once Content is set: on Android they go on the content, and
 * elsewhere on the container. Reset restores scale, anchor and translation and clears the flag.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace MineVik.MobileShared.Views
{
	public class ImageGestureContainer : ContentView
	{
		#region Events 

		/// <summary>
		/// ModeChanged carries the new bool mode, ScaleChanged the content scale as a double, and
		/// PositionChanged a string of the form "x=..;y=.." built from the pan totals.
		/// </summary>
		public event EventHandler<ContentEventArgs>ModeChanged;
		public event EventHandler<ContentEventArgs>ScaleChanged;
		public event EventHandler<ContentEventArgs>PositionChanged;
		public event EventHandler<EventArgs>SwipeLeft;
		public event EventHandler<EventArgs>SwipeRight;

		void OnModeChanged(bool mode)
		{
			if (ModeChanged != null) {
				ModeChanged (this, new ContentEventArgs { Content = mode });
			}
		}

		void OnScaleChanged(double scale)
		{
			if (ScaleChanged != null) {
				ScaleChanged (this, new ContentEventArgs { Content = scale });
			}
		}

		void OnPositionChanged(string position)
		{
			if (PositionChanged != null) {
				PositionChanged (this, new ContentEventArgs { Content = position });
			}
		}

		void OnSwipeLeft()
		{
			if (SwipeLeft != null) {
				SwipeLeft (this, EventArgs.Empty);
			}
		}

		void OnSwipeRight()
		{
			if (SwipeRight != null) {
				SwipeRight (this, EventArgs.Empty);
			}
		}
		#endregion

		#region Private Variables 

		double x, y;

		const double MIN_SCALE = 1;
		double MAX_SCALE;
		/// <summary>
		/// OVERSHOOT lets a pinch go 15% past either scale limit until Completed snaps it back.
		/// Twice its value (0.3) is the largest jump accepted between pinch updates.
		/// </summary>
		const double OVERSHOOT = 0.15;

		double StartScale, LastScale;
		/// <summary>
		/// The anchor stored as a pixel distance from the content's right and bottom edges,
		/// recorded when a pan starts or a pinch ends.
		/// </summary>
		double StartX, StartY;
		bool pan_zoom_mode = false;

		TapGestureRecognizer tapGesture;
		PanGestureRecognizer panGesture;
		PinchGestureRecognizer pinchGesture;
		SwipeGestureRecognizer leftSwipeGesture, rightSwipeGesture;

		#endregion

		public ImageGestureContainer()
		{
			// OnPlatform takes the iOS value, then Android, then Windows Phone, so the maximum
			// zoom is 4 on iOS and 1.5 on Android.
			MAX_SCALE = Device.OnPlatform<double> (4,1.5,0);

			pinchGesture = new PinchGestureRecognizer ();
			pinchGesture.PinchUpdated += OnPinched;

			panGesture = new PanGestureRecognizer ();
			panGesture.PanUpdated += OnPanned;

			tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
			tapGesture.Tapped += OnTapped;


			leftSwipeGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			leftSwipeGesture.Swiped += OnSwiped;

			rightSwipeGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			rightSwipeGesture.Swiped += OnSwiped;

			// Recognizers need an existing Content, so they are attached when that property is
			// set. The Contains check keeps the container from getting a second copy of each
			// recognizer.
			this.PropertyChanged += (sender, e) => {
				if (e.PropertyName == Xamarin.Forms.ContentView.ContentProperty.PropertyName && Content != null) {
					if(Device.RuntimePlatform == "Android"){
						Content.GestureRecognizers.Add (pinchGesture);
						Content.GestureRecognizers.Add (tapGesture);
						Content.GestureRecognizers.Add (leftSwipeGesture);
						Content.GestureRecognizers.Add (rightSwipeGesture);
					}else if (!this.GestureRecognizers.Contains (pinchGesture)){
						this.GestureRecognizers.Add (pinchGesture);
						this.GestureRecognizers.Add (panGesture);
						this.GestureRecognizers.Add (tapGesture);
						this.GestureRecognizers.Add (leftSwipeGesture);
						this.GestureRecognizers.Add (rightSwipeGesture);
					}
				}
			};


		}

		/// <summary>
		/// The scale animation is not awaited, so scale and translation run together for 150 ms.
		/// This method does not raise ModeChanged; its callers do.
		/// </summary>
		public async void Reset()
		{
			if(Device.RuntimePlatform == "Android"){
				Content.GestureRecognizers.Remove (panGesture);
			}

			pan_zoom_mode = false;

			Content.AnchorX = Content.AnchorY = 0.5;

			Content.ScaleTo (1, 150, Easing.CubicInOut);
			await Content.TranslateTo (0, 0, 150, Easing.CubicInOut);
		}

		#region OverridingMethods 

		/// <summary>
		/// Except on iOS, every measure pass clears the content's scale, translation and anchors so
		/// that it is measured untransformed. pan_zoom_mode keeps its value.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			if (Device.OS == TargetPlatform.iOS) {
				return base.OnMeasure (widthConstraint,heightConstraint);
			}

			Content.Scale = 1;
			Content.TranslationX = Content.TranslationY = 0;
			Content.AnchorX = Content.AnchorY = 0;

			return base.OnMeasure (widthConstraint,heightConstraint);
		}

		#endregion

		#region Handlers 

		/// <summary>
		/// After a 250 ms wait, a double tap either resets, or adds the pan recognizer and scales
		/// about the centre to 2 on iOS or 1.5 on Android.
		/// </summary>
		async void OnTapped(object sender, EventArgs args)
		{

			await Task.Delay (250);

			if (pan_zoom_mode) {
				//RESET
				Reset();
			} else {
				//ZOOM IN
				pan_zoom_mode = true;
				Content.GestureRecognizers.Add (panGesture);	
				Content.AnchorX = Content.AnchorY = 0.5;
				await Content.ScaleTo (Device.OnPlatform<double>(2,1.5,0), 150, Easing.CubicInOut);	
			}

			OnModeChanged (pan_zoom_mode);
		}

		void OnPanned(object sender, PanUpdatedEventArgs e)
		{
			if (!pan_zoom_mode)
				return;

			switch (e.StatusType) {
			case GestureStatus.Started:
				// Turns the anchor into a pixel offset: a width of 200 and an AnchorX of 0.5 give
				// a StartX of 100.
				StartX = (1 - Content.AnchorX) * Content.Width;
				StartY = (1 - Content.AnchorY) * Content.Height;
				break;
			case GestureStatus.Running:
					// With those numbers, a TotalX of 50 gives 1 - 150/200 = 0.25. The anchor
					// moves left, so the zoomed content follows the finger to the right.
					Content.AnchorX  = Clamp(1 - (StartX + e.TotalX) / Content.Width,0, 1);
					Content.AnchorY  = Clamp(1 - (StartY + e.TotalY) / Content.Height,0,1);

				OnPositionChanged ("x=" + e.TotalX.ToString () + ";y=" + e.TotalY.ToString ());
				break;
			}
		}

		async void OnPinched(object sender, PinchGestureUpdatedEventArgs e)
		{
			// A pinch enters zoom mode by itself, before its first status is handled.
			if (!pan_zoom_mode) {
				pan_zoom_mode = true;
				Content.GestureRecognizers.Add (panGesture);
				OnModeChanged (pan_zoom_mode);
			}

			switch (e.Status) {
			case GestureStatus.Started:
				LastScale = e.Scale;
				StartScale = Content.Scale;
				Content.AnchorX = e.ScaleOrigin.X;
				Content.AnchorY = e.ScaleOrigin.Y;

				pan_zoom_mode = true;
				break;

			case GestureStatus.Running:
				// An update with a negative factor, or one that differs from the previous factor
				// by more than 0.3, is dropped.
				if (e.Scale < 0 || Math.Abs (LastScale - e.Scale)>OVERSHOOT * 2)
					return;

				LastScale = e.Scale;

				// e.Scale is the change since the last update. At scale 2 with a StartScale of 2,
				// a factor of 1.05 gives 2 + 0.05 × 2 = 2.1.
				var current = Content.Scale + (e.Scale - 1) * StartScale;
				Content.Scale = Clamp (current, MIN_SCALE - OVERSHOOT, MAX_SCALE * (1 + OVERSHOOT));
				OnScaleChanged (Content.Scale);
				break;

			case GestureStatus.Completed:
				// The anchor is saved as pan offsets so that a later pan continues from here. A
				// scale above the maximum then springs back to it, and a scale below 1 leaves zoom
				// mode.
				StartX = (1 - Content.AnchorX) * Content.Width;
				StartY = (1 - Content.AnchorY) * Content.Height;

				if (Content.Scale > MAX_SCALE) {
					await Content.ScaleTo (MAX_SCALE, 150, Easing.SpringOut);
				} else if (Content.Scale < MIN_SCALE) {
					Reset();
					OnModeChanged (pan_zoom_mode);
				}
				break;
			}
		}

		void OnSwiped(object sender, SwipedEventArgs e)
		{
			// This keeps a drag on zoomed content from also raising SwipeLeft or SwipeRight.
			if (pan_zoom_mode)
				return;
			
			switch (e.Direction) {
			case SwipeDirection.Left:
				OnSwipeLeft ();
				break;
			case SwipeDirection.Right:
				OnSwipeRight ();
				break;
			}
		}
		#endregion

		#region Helper(s)

		/// <summary>
		/// Returns minimum when the value is below it and maximum when the value is above it. Used
		/// here for anchors (0 to 1) and for scale.
		/// </summary>
		T Clamp<T>(T value, T minimum, T maximum) where T : IComparable {
			if (value.CompareTo (minimum) < 0) {
				return minimum;
			} else if (value.CompareTo (maximum) > 0) {
				return maximum;
			} else {
				return value;
			}
		}

		#endregion

	}

}
