/*
 * A ContentView that fills and expands in both directions and exposes ImageBytes, a bindable byte
 * array that defaults to null.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	public class ImageViewer: ContentView
	{

		/// <summary>
		/// This generic overload takes the property's name from the ImageBytes lambda.
		/// </summary>
		public static readonly BindableProperty ImageBytesProperty =
			BindableProperty.Create<ImageViewer, byte[]>(p => p.ImageBytes, null);

		public byte[] ImageBytes {
			get {return (byte[])GetValue (ImageBytesProperty); }
			set { SetValue (ImageBytesProperty, value); }
		}

		public ImageViewer ()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
		}

	}
}
