/*
 * Builds a radio mark from two nested Frames: an outer ring whose border takes RadioColor, and an
 * inner dot filled with RadioColor that is visible only while Selected.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Round radio mark: a RadioColor ring with a dot in it while Selected.
	/// </summary>
	public class RadioButton : ContentView
	{
		public static readonly BindableProperty SelectedProperty =
			BindableProperty.Create(nameof(Selected), typeof(bool), typeof(RadioButton), false);

		public static readonly BindableProperty RadioColorProperty =
			BindableProperty.Create(nameof(RadioColor), typeof(Color), typeof(RadioButton), Color.Black);

		public bool Selected
		{
			get { return (bool)GetValue(SelectedProperty); }
			set { SetValue(SelectedProperty, value); }
		}

		public Color RadioColor
		{
			get { return (Color)GetValue(RadioColorProperty); }
			set { SetValue(RadioColorProperty, value); }
		}

		public RadioButton()
		{
			// A corner radius of half the 10 size makes the dot round.
			var dot = new Frame { Padding = 0, HasShadow = false, CornerRadius = 5, WidthRequest = 10, HeightRequest = 10, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			dot.SetBinding(BackgroundColorProperty, new Binding(nameof(RadioColor), source: this));
			dot.SetBinding(IsVisibleProperty, new Binding(nameof(Selected), source: this));

			// Radius 11 on a 22 box makes a circle. With a transparent fill only the border shows,
			// and the centred dot leaves a gap of (22 - 10) / 2 = 6 on each side.
			var ring = new Frame { Padding = 0, HasShadow = false, CornerRadius = 11, WidthRequest = 22, HeightRequest = 22, BackgroundColor = Color.Transparent, Content = dot };
			ring.SetBinding(Frame.BorderColorProperty, new Binding(nameof(RadioColor), source: this));
			Content = ring;
		}
	}
}
