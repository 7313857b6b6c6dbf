/*
 * Builds its Content as a Grid holding a ShapeView background first and the View set on it second,
 * so the view sits on top. ShapeType, Color, StrokeColor and StrokeWidth reach the background
 * through bindings, and CornerRadius through a change callback. The tap recognizer on the button
 * itself runs OnClicked, which raises Clicked and then plays the shrink, and RemoveGesture
 * detaches that same recognizer.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Tappable view: any View laid over a ShapeView background. A tap raises Clicked and, unless
	/// DisableClickAnimation is set, briefly shrinks the button.
	/// </summary>
	public class ViewButton : ContentView
	{
		public static readonly BindableProperty ViewProperty =
			BindableProperty.Create(nameof(View), typeof(View), typeof(ViewButton), null,
				propertyChanged: (b, o, n) => ((ViewButton)b).SetView((View)o, (View)n));

		public static readonly BindableProperty ShapeTypeProperty =
			BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ViewButton), ShapeType.Box);

		public static readonly BindableProperty ColorProperty =
			BindableProperty.Create(nameof(Color), typeof(Color), typeof(ViewButton), Color.Default);

		public static readonly BindableProperty StrokeColorProperty =
			BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(ViewButton), Color.Default);

		public static readonly BindableProperty StrokeWidthProperty =
			BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(ViewButton), 1f);

		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ViewButton), 0f,
				propertyChanged: (b, o, n) => ((ViewButton)b).background.CornerRadius = (float)n);

		readonly ShapeView background;
		readonly Grid layout;
		/// <summary>
		/// Kept so RemoveGesture can take off exactly the recognizer the constructor added.
		/// </summary>
		readonly TapGestureRecognizer tap;

		public View View
		{
			get { return (View)GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}

		public ShapeType ShapeType
		{
			get { return (ShapeType)GetValue(ShapeTypeProperty); }
			set { SetValue(ShapeTypeProperty, value); }
		}

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public Color StrokeColor
		{
			get { return (Color)GetValue(StrokeColorProperty); }
			set { SetValue(StrokeColorProperty, value); }
		}

		public float StrokeWidth
		{
			get { return (float)GetValue(StrokeWidthProperty); }
			set { SetValue(StrokeWidthProperty, value); }
		}

		public float CornerRadius
		{
			get { return (float)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public bool DisableClickAnimation { get; set; }

		public event EventHandler<EventArgs> Clicked;

		public ViewButton()
		{
			background = new ShapeView();
			background.SetBinding(ShapeView.ShapeTypeProperty, new Binding(nameof(ShapeType), source: this));
			background.SetBinding(BoxView.ColorProperty, new Binding(nameof(Color), source: this));
			background.SetBinding(ShapeView.StrokeColorProperty, new Binding(nameof(StrokeColor), source: this));
			background.SetBinding(ShapeView.StrokeWidthProperty, new Binding(nameof(StrokeWidth), source: this));

			layout = new Grid { Children = { background } };
			Content = layout;

			tap = new TapGestureRecognizer { Command = new Command(OnClicked) };
			GestureRecognizers.Add(tap);
		}

		/// <summary>
		/// Stops the button reacting to taps, for buttons that only show something.
		/// </summary>
		public void RemoveGesture()
		{
			GestureRecognizers.Remove(tap);
		}

		void SetView(View old_view, View new_view)
		{
			// The previous view is removed first, so the grid never holds more than one view above
			// the background; setting null leaves only the background.
			if (old_view != null)
				layout.Children.Remove(old_view);
			if (new_view != null)
				layout.Children.Add(new_view);
		}

		async void OnClicked()
		{
			// Raised before the animation, so handlers run at once rather than after its 100 ms; a
			// tap during the animation starts another OnClicked.
			Clicked?.Invoke(this, EventArgs.Empty);
			if (!DisableClickAnimation)
			{
				// Scales to 90% over 50 ms, then back to full size over another 50 ms.
				await this.ScaleTo(0.9, 50);
				await this.ScaleTo(1, 50);
			}
		}
	}
}
