using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// BoxView of another shape with an outline: Color fills it and CornerRadius rounds a box.
	/// Nothing is drawn here: the platform ShapeRenderer draws it from these properties.
	/// </summary>
	public class ShapeView : BoxView
	{
		public static readonly BindableProperty ShapeTypeProperty =
			BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ShapeView), ShapeType.Box);

		public static readonly BindableProperty StrokeColorProperty =
			BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(ShapeView), Color.Default);

		public static readonly BindableProperty StrokeWidthProperty =
			BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(ShapeView), 1f);

		public ShapeType ShapeType
		{
			get { return (ShapeType)GetValue(ShapeTypeProperty); }
			set { SetValue(ShapeTypeProperty, value); }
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
	}
}
