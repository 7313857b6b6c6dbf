using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// A back arrow "&lt;": two lines meeting at a point on the left.
	/// </summary>
	public class ArrowIcon : ContentView
	{
		public static readonly BindableProperty IconColorProperty =
			BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(ArrowIcon), Color.Black);

		public Color IconColor
		{
			get { return (Color)GetValue(IconColorProperty); }
			set { SetValue(IconColorProperty, value); }
		}

		public ArrowIcon()
		{
			var layout = new AbsoluteLayout { WidthRequest = 16, HeightRequest = 24 };
			foreach (var angle in new[] { -45.0, 45.0 })
			{
				// Each line turns about its left end, where the two meet.
				var line = new BoxView { AnchorX = 0, Rotation = angle };
				line.SetBinding(BoxView.ColorProperty, new Binding(nameof(IconColor), source: this));
				layout.Children.Add(line, new Rectangle(2, 10.5, 15, 3));
			}
			Content = layout;
		}
	}
}
