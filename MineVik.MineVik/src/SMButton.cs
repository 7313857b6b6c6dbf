/*
 * Round send button that layers a send icon over a filled, thinly outlined circle. The icon is
 * recolored to contrast with the circle's fill, and both layers stretch to the view's full size.
 */
using Xamarin.Forms;

using static MineVik.MobileShared.Constants;
using MineVik.MobileShared.Views;

using MineVik.MineVik.Resources;
using MineVik.MineVik.Resources.SVG;
using NControl.Controls;

namespace MineVik.MineVik
{
	public class SMButton : ContentView
	{
		public SMButton()
		{
			var button_background = new ShapeView
			{
				ShapeType = ShapeType.Circle,
				Color = Color.FromHex(Colors.sm_btn_color),
				StrokeWidth = 0.5f,
				StrokeColor = Color.Gray
			};

			// Derived from the same fill color as the circle, so the icon stays readable if that
			// color changes.
			var text_color = Utilities.GetContrastingColorHex(Color.FromHex(Colors.sm_btn_color));

			var button_image = new SvgImage
			{
				SvgAssemblyType = typeof(ResourceLoader),
				SvgResource = typeof(ResourceLoader).Namespace + "." + $"send.svg",
				ColorMapping = "#231F20=" + text_color,
				HeightRequest = 24,
				WidthRequest = 24,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var layout = new AbsoluteLayout();
			// A (0,0,1,1) rectangle with AbsoluteLayoutFlags.All is proportional, so it covers the
			// whole layout.
			layout.Children.Add(button_background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			// Added second so it draws on top of the circle.
			layout.Children.Add(button_image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			Content = layout;
		}
	}
}
