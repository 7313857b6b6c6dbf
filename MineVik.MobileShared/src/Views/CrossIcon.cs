/*
 * Draws a cross from two BoxViews that share one Grid cell and are rotated by opposite angles, so
 * they cross at their centres. Colour, thickness and length reach both lines through bindings
 * whose source is the icon, so changing them later updates the lines.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// An "X" of two crossed lines, each LineHeight long and LineWidth thick.
	/// </summary>
	public class CrossIcon : ContentView
	{
		public static readonly BindableProperty IconColorProperty =
			BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(CrossIcon), Color.Black);

		public static readonly BindableProperty LineWidthProperty =
			BindableProperty.Create(nameof(LineWidth), typeof(double), typeof(CrossIcon), 3.0);

		public static readonly BindableProperty LineHeightProperty =
			BindableProperty.Create(nameof(LineHeight), typeof(double), typeof(CrossIcon), 24.0);

		public Color IconColor
		{
			get { return (Color)GetValue(IconColorProperty); }
			set { SetValue(IconColorProperty, value); }
		}

		public double LineWidth
		{
			get { return (double)GetValue(LineWidthProperty); }
			set { SetValue(LineWidthProperty, value); }
		}

		public double LineHeight
		{
			get { return (double)GetValue(LineHeightProperty); }
			set { SetValue(LineHeightProperty, value); }
		}

		/// <summary>
		/// Passes 45, which gives lines at +45 and -45 degrees: the X.
		/// </summary>
		public CrossIcon() : this(45)
		{
		}

		/// <summary>
		/// The lines stand at +angle and -angle from upright.
		/// </summary>
		protected CrossIcon(double angle)
		{
			Content = new Grid { Children = { Line(angle), Line(-angle) } };
		}

		/// <summary>
		/// Before rotation each line is an upright box LineWidth wide and LineHeight tall, turned
		/// about its centre. With the defaults that is 3 by 24.
		/// </summary>
		BoxView Line(double angle)
		{
			var line = new BoxView { Rotation = angle, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			line.SetBinding(BoxView.ColorProperty, new Binding(nameof(IconColor), source: this));
			line.SetBinding(WidthRequestProperty, new Binding(nameof(LineWidth), source: this));
			line.SetBinding(HeightRequestProperty, new Binding(nameof(LineHeight), source: this));
			return line;
		}
	}
}
