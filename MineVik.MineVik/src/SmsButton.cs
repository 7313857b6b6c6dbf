/*
 * Draws an SMS button. A filled, gray-edged rounded rectangle forms the face, and a
 * half-transparent icon is stacked on top of it.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	public class SmsButton : ContentView
	{
		public SmsButton ()
		{
			var shape = new ShapeView () {
				ShapeType = ShapeType.RoundedRectangle,
				Color =Color.FromHex(Colors.sms_btn_color),
				StrokeWidth = 0.5f,
				StrokeColor = Color.Gray
			};

			var img = new Image () { Source = "ic_textsms.png",
				Opacity = 0.5,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var content = new AbsoluteLayout ();
			// Proportional bounds of (0,0,1,1) with AbsoluteLayoutFlags.All stretch each child
			// over the whole layout. The image is added second, so it draws above the shape.
			content.Children.Add (shape, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
			content.Children.Add (img, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

			Content = content;
		}
	}
}
