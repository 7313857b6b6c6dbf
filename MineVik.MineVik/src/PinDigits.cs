/*
 * Shows four circular pin indicators in a row whose fill colors come from PinOne, PinTwo, PinThree
 * and PinFour on the inherited binding context. The circles are built once in the constructor.
 * Later DigitSize changes are pushed into them by the static property-changed callback, which
 * reaches them through the private fields.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
namespace MineVik.MineVik
{
	public class PinDigits : ContentView
	{
		/// <summary>
		/// Assigned in SetupLayout during construction, so the static callback can reach them.
		/// </summary>
		private ShapeView _pin_one, _pin_two, _pin_three, _pin_four;
		/// <summary>
		/// Circle diameter in units; the callback runs only when the value changes, so setting the
		/// default 30 has no effect.
		/// </summary>
		public static readonly BindableProperty DigitSizeProperty = BindableProperty.Create(propertyName: "DigitSize"
				, returnType: typeof(int)
				, declaringType: typeof(PinDigits)
				, defaultValue: 30
				, defaultBindingMode: BindingMode.OneWay
				, propertyChanged: OnDigitSizeChanged);
		
		public int DigitSize
		{
			get { return (int)GetValue(DigitSizeProperty); }
			set { SetValue(DigitSizeProperty, value); }
		}

		public PinDigits()
		{
			SetupLayout();
		}

		private void SetupLayout()
		{
			var shapeStyle = new Style(typeof(ShapeView))
			{
				Setters = 
				{
					new Setter{ Property = ShapeView.ShapeTypeProperty, Value = ShapeType.Circle},
					new Setter{ Property = BoxView.ColorProperty, Value = Xamarin.Forms.Color.White},
					new Setter{ Property = ShapeView.StrokeColorProperty, Value = Xamarin.Forms.Color.Black},
					new Setter{ Property = ShapeView.StrokeWidthProperty, Value = 1},
					new Setter{ Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center},
					new Setter{ Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center},
					new Setter{ Property = View.WidthRequestProperty, Value = DigitSize},
					new Setter{ Property = View.HeightRequestProperty, Value = DigitSize}
				}
			};

			var mainGrid = new Grid
			{
				ColumnSpacing = 8,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};
			_pin_one = new ShapeView() { Style = shapeStyle };
			// With no source set, the path resolves against the inherited BindingContext, and the
			// bound color replaces the style's white fill.
			_pin_one.SetBinding(BoxView.ColorProperty, "PinOne");
			_pin_two = new ShapeView() { Style = shapeStyle };
			_pin_two.SetBinding(BoxView.ColorProperty, "PinTwo");
			_pin_three = new ShapeView() { Style = shapeStyle };
			_pin_three.SetBinding(BoxView.ColorProperty, "PinThree");
			_pin_four = new ShapeView() { Style = shapeStyle };
			_pin_four.SetBinding(BoxView.ColorProperty, "PinFour");

			mainGrid.Children.Add(_pin_one, 0, 0);
			mainGrid.Children.Add(_pin_two, 1, 0);
			mainGrid.Children.Add(_pin_three, 2, 0);
			mainGrid.Children.Add(_pin_four, 3, 0);

			this.Content = mainGrid;
		}

		private static void OnDigitSizeChanged(BindableObject obj, object oldValue, object newValue)
		{
			var pinDigits = obj as PinDigits;
			if (pinDigits != null)
			{
				// For example, DigitSize = 40 makes each circle 40 by 40, and the surrounding Auto
				// columns grow to fit.
				int newSize = (int)newValue;

				pinDigits._pin_one.HeightRequest = newSize;
				pinDigits._pin_one.WidthRequest = newSize;
				pinDigits._pin_two.HeightRequest = newSize;
				pinDigits._pin_two.WidthRequest = newSize;
				pinDigits._pin_three.HeightRequest = newSize;
				pinDigits._pin_three.WidthRequest = newSize;
				pinDigits._pin_four.HeightRequest = newSize;
				pinDigits._pin_four.WidthRequest = newSize;
			}
		}
	}
}
