/*
 * Draws an image with a colored frame around it. Four BoxViews are sized as 3-unit strips, with
 * start or end options for the top, bottom, left and right edges. All five children share one
 * AbsoluteLayout with full-size bounds, and the image is added last so it draws above the strips.
 * Each child binds to the container itself, so setting Source, ImageOpacity, ImageWidthRequest,
 * ImageHeightRequest or HighlightColor on the container flows straight into the image or the
 * strips.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class HighlightImageContainer : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create("Source", typeof(ImageSource), typeof(HighlightImageContainer), default(ImageSource), BindingMode.OneWay, null, null);
		public static readonly BindableProperty ImageHeightRequestProperty =
			BindableProperty.Create("ImageHeightRequest", typeof(double), typeof(HighlightImageContainer), 0.0d, BindingMode.OneWay, null, null);
		public static readonly BindableProperty ImageWidthRequestProperty =
			BindableProperty.Create("ImageWidthRequest", typeof(double), typeof(HighlightImageContainer), 0.0d, BindingMode.OneWay, null, null);
		public static readonly BindableProperty ImageOpacityProperty =
			BindableProperty.Create("ImageOpacity", typeof(double), typeof(HighlightImageContainer), 1.0d, BindingMode.OneWay, null, null);
		public static readonly BindableProperty HighlightColorProperty =
			BindableProperty.Create("HighlightColor", typeof(Color), typeof(HighlightImageContainer), Color.Red, BindingMode.OneWay, null, null);


        private Image image;

        private BoxView top_outline;
        private BoxView bottom_outline;
        private BoxView left_outline;
        private BoxView right_outline;

        /// <summary>
        /// Used as both the strip thickness and the image margin, so the image stays inset by the
        /// frame width. In a 100-wide container, the image gets 94 units of width.
        /// </summary>
        private int BORDER_THICKNESS = 3;

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

		public double ImageHeightRequest
		{
			get { return (double)GetValue(ImageHeightRequestProperty); }
			set { SetValue(ImageHeightRequestProperty, value); }
		}

		public double ImageWidthRequest
		{
			get { return (double)GetValue(ImageWidthRequestProperty); }
			set { SetValue(ImageWidthRequestProperty, value); }
		}

		public double ImageOpacity
		{
			get { return (double)GetValue(ImageOpacityProperty); }
			set { SetValue(ImageOpacityProperty, value); }
		}

		public Color HighlightColor
		{
			get { return (Color)GetValue(HighlightColorProperty); }
			set { SetValue(HighlightColorProperty, value); }
		}


        public HighlightImageContainer()
        {
            image = new Image
            {
                Margin = BORDER_THICKNESS
            };

            // Setting the binding context to the container makes the path names below resolve
            // against its own bindable properties rather than any inherited context.
            image.BindingContext = this;
            image.SetBinding(Image.SourceProperty, "Source");
            image.SetBinding(VisualElement.OpacityProperty, "ImageOpacity");
            image.SetBinding(VisualElement.WidthRequestProperty, "ImageWidthRequest");
            // Each size property also drives the matching minimum request, so the image neither
            // asks for more nor accepts less than the bound value.
            image.SetBinding(VisualElement.MinimumWidthRequestProperty, "ImageWidthRequest");
            image.SetBinding(VisualElement.HeightRequestProperty, "ImageHeightRequest");
            image.SetBinding(VisualElement.MinimumHeightRequestProperty, "ImageHeightRequest");

            // Color is set once here from the current HighlightColor, which is red by default. The
            // binding added below then keeps it in step with later changes.
            top_outline = new BoxView
            {
                Color = HighlightColor,
                HeightRequest = BORDER_THICKNESS,
                MinimumHeightRequest = BORDER_THICKNESS,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The same self-binding is repeated for each strip, so one HighlightColor assignment
            // recolors all four.
            top_outline.BindingContext = this;
            top_outline.SetBinding(BoxView.ColorProperty, "HighlightColor");

            bottom_outline = new BoxView
            {
				Color = HighlightColor,
				HeightRequest = BORDER_THICKNESS,
                MinimumHeightRequest = BORDER_THICKNESS,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
            };

			bottom_outline.BindingContext = this;
			bottom_outline.SetBinding(BoxView.ColorProperty, "HighlightColor");

            left_outline = new BoxView
			{
				Color = HighlightColor,
				WidthRequest = BORDER_THICKNESS,
                MinimumWidthRequest = BORDER_THICKNESS,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			left_outline.BindingContext = this;
			left_outline.SetBinding(BoxView.ColorProperty, "HighlightColor");

            right_outline = new BoxView
			{
				Color = HighlightColor,
				WidthRequest = BORDER_THICKNESS,
                MinimumWidthRequest = BORDER_THICKNESS,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			right_outline.BindingContext = this;
			right_outline.SetBinding(BoxView.ColorProperty, "HighlightColor");

            AbsoluteLayout layout = new AbsoluteLayout();
            // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All give every child the
            // whole layout area. Children added later draw above earlier ones.
            layout.Children.Add(bottom_outline, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(top_outline, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(left_outline, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(right_outline, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = layout;

        }
    }
}
