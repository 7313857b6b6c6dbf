/*
 * Builds a tappable image button as an Image inside a Frame inside this view. Each bindable
 * property is bound, with the button as source, onto the Image (source, width, height) or the
 * Frame (background, corner radius), so later changes restyle the parts. A tap recognizer on the
 * outer view turns a tap into Clicked.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Button showing an image centred on a rounded ButtonColor background; a tap raises Clicked.
	/// </summary>
	public class ImageButton : ContentView
	{
		public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(ImageButton), null);

		/// <summary>
		/// The default of -1, shared by width and height, leaves the image without a size request,
		/// so it keeps its natural size.
		/// </summary>
		public static readonly BindableProperty ImageWidthProperty =
			BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(ImageButton), -1.0);

		public static readonly BindableProperty ImageHeightProperty =
			BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(ImageButton), -1.0);

		public static readonly BindableProperty ButtonColorProperty =
			BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(ImageButton), Color.Transparent);

		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ImageButton), 0f);

		public ImageSource Image
		{
			get { return (ImageSource)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		public double ImageWidth
		{
			get { return (double)GetValue(ImageWidthProperty); }
			set { SetValue(ImageWidthProperty, value); }
		}

		public double ImageHeight
		{
			get { return (double)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}

		/// <summary>
		/// Width and height of a square image.
		/// </summary>
		public double ImageDimension
		{
			// Reports only the width. If ImageWidth and ImageHeight were set apart to different
			// values, this shows the width alone.
			get { return ImageWidth; }
			set
			{
				ImageWidth = value;
				ImageHeight = value;
			}
		}

		public Color ButtonColor
		{
			get { return (Color)GetValue(ButtonColorProperty); }
			set { SetValue(ButtonColorProperty, value); }
		}

		public float CornerRadius
		{
			get { return (float)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public event EventHandler<EventArgs> Clicked;

		public ImageButton()
		{
			var image = new Xamarin.Forms.Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			image.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding(nameof(Image), source: this));
			image.SetBinding(WidthRequestProperty, new Binding(nameof(ImageWidth), source: this));
			image.SetBinding(HeightRequestProperty, new Binding(nameof(ImageHeight), source: this));

			// Zero padding lets the Frame wrap the image closely. The image's centring options
			// keep it in the middle when the Frame is larger.
			var button = new Frame { Padding = 0, HasShadow = false, Content = image };
			button.SetBinding(BackgroundColorProperty, new Binding(nameof(ButtonColor), source: this));
			button.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));
			Content = button;

			// The recognizer sits on the outer view, so a tap anywhere on it raises Clicked, not
			// only a tap on the image.
			GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => Clicked?.Invoke(this, EventArgs.Empty))
			});
		}
	}
}
