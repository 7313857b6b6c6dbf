/*
 * Builds a numeric keypad as a three-column, four-row grid: digits 1 to 9 fill the first three
 * rows, and the bottom row holds a hidden fingerprint control, the 0 button and a clear button.
 * Button presses run no code here. Each digit button binds its Command to AddDigitCommand on the
 * inherited binding context and passes its digit as a string, and the clear button binds to
 * ClearDigitsCommand. The only event raised directly is FingerprintClicked, from a tap on the
 * fingerprint control. ButtonSize and ButtonSpace are applied at construction and re-applied to
 * the built grid by static property-changed callbacks.
 */
using System;

using Xamarin.Forms;
using MineVik.MobileShared.Views;


namespace MineVik.MineVik
{
	public class PinPad : ContentView
	{
		/// <summary>
		/// Held so OnButtonSizeChanged can resize every digit button after construction; the clear
		/// button is a local and is not resized.
		/// </summary>
		private CircleButton _one, _two, _three, _four, _five, _six, _seven, _eight, _nine, _zero;
		private Grid _pin_pad;
		/// <summary>
		/// Starts hidden until SetFingerprintVisible(true) is called.
		/// </summary>
		private FingerprintAnimation fingerprint_btn;

		/// <summary>
		/// Raised only from the fingerprint tap, and only on iOS; handlers receive this PinPad as
		/// sender and EventArgs.Empty.
		/// </summary>
		public event EventHandler<EventArgs> FingerprintClicked;

		public static readonly BindableProperty ButtonSizeProperty = BindableProperty.Create(propertyName: "ButtonSize"
				, returnType: typeof(int)
				, declaringType: typeof(PinPad)
				, defaultValue: 65
				, defaultBindingMode: BindingMode.OneWay
				, propertyChanged: OnButtonSizeChanged);
		
		/// <summary>
		/// Gap in units between both the rows and the columns of the keypad.
		/// </summary>
		public static readonly BindableProperty ButtonSpaceProperty = BindableProperty.Create(propertyName: "ButtonSpace"
				, returnType: typeof(int)
				, declaringType: typeof(PinPad)
				, defaultValue: 18
				, defaultBindingMode: BindingMode.OneWay
				, propertyChanged: OnButtonSpaceChanged);
		
		public int ButtonSize
		{
			get { return (int)GetValue(ButtonSizeProperty); }
			set { SetValue(ButtonSizeProperty, value); }
		}
		
		public int ButtonSpace
		{
			get { return (int)GetValue(ButtonSpaceProperty); }
			set { SetValue(ButtonSpaceProperty, value); }
		}

		public PinPad()
		{
			SetupLayout();
		}

		/// <summary>
		/// Only toggles the animation itself; its 36 by 36 wrapper stays in the bottom-left cell
		/// either way, so the cell remains occupied.
		/// </summary>
		public void SetFingerprintVisible(bool visible)
		{
			fingerprint_btn.IsVisible = visible;
		}

		private void SetupLayout()
		{
			var commonStyle = new Style(typeof(CircleButton))
			{
				Setters = {
					new Setter{ Property = Button.BackgroundColorProperty, Value = Color.FromHex(MineVik.Resources.Colors.btn_passcode_digit_bg)},
					new Setter{ Property = Button.TextColorProperty, Value = Color.White},
					new Setter{ Property = Button.WidthRequestProperty, Value = ButtonSize},
					new Setter{ Property = Button.HeightRequestProperty, Value = ButtonSize},
					new Setter{ Property = Button.FontSizeProperty, Value = 36},
					new Setter{ Property = Button.FontAttributesProperty, Value = FontAttributes.Bold},
				}
			};

			_pin_pad = new Grid
			{
				RowSpacing = ButtonSpace,
				ColumnSpacing = ButtonSpace,
				HorizontalOptions = LayoutOptions.Center,
				RowDefinitions = { 
					new RowDefinition { Height = GridLength.Auto},
					new RowDefinition { Height = GridLength.Auto},
					new RowDefinition { Height = GridLength.Auto},
					new RowDefinition { Height = GridLength.Auto},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(ButtonSize, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(ButtonSize, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(ButtonSize, GridUnitType.Absolute) }
				}
			};

			_one = new CircleButton{ Text = "1", CommandParameter = "1", Style = commonStyle };
			// Every digit button shares AddDigitCommand and is told apart only by
			// CommandParameter; for example, pressing 7 executes the command with the string "7".
			_one.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_one, 0, 0);

			_two = new CircleButton { Text = "2", CommandParameter = "2", Style = commonStyle };
			_two.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_two, 1, 0);

			_three = new CircleButton { Text = "3", CommandParameter = "3", Style = commonStyle };
			_three.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_three, 2, 0);

			_four = new CircleButton { Text = "4", CommandParameter = "4", Style = commonStyle };
			_four.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_four, 0, 1);

			_five = new CircleButton { Text = "5", CommandParameter = "5", Style = commonStyle };
			_five.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_five, 1, 1);

			_six = new CircleButton { Text = "6", CommandParameter = "6", Style = commonStyle };
			_six.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_six, 2, 1);

			_seven = new CircleButton { Text = "7", CommandParameter = "7", Style = commonStyle };
			_seven.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_seven, 0, 2);

			_eight = new CircleButton { Text = "8", CommandParameter = "8", Style = commonStyle };
			_eight.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_eight, 1, 2);

			_nine = new CircleButton { Text = "9", CommandParameter = "9", Style = commonStyle };
			_nine.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_nine, 2, 2);
			
			fingerprint_btn = new FingerprintAnimation(){
				WidthRequest = 36,
				HeightRequest = 36,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false
			};
			fingerprint_btn.GestureRecognizers.Add (
				new TapGestureRecognizer () {
					Command = new Command (() => {
						// On other platforms the tap is swallowed and the event is not raised.
						if (Device.OS == TargetPlatform.iOS) {
							OnFingerprintClicked ();
						}
					})
				}
			);
			// Wrapped in a fixed 36 by 36 ContentView that sits in column 0 of the last row, left
			// of zero.
			_pin_pad.Children.Add(new ContentView(){ 
				WidthRequest = 36, HeightRequest = 36,
				Content = fingerprint_btn
			}, 0, 3);

			_zero = new CircleButton { Text = "0", CommandParameter = "0", Style = commonStyle };
			_zero.SetBinding(CircleButton.CommandProperty, "AddDigitCommand");
			_pin_pad.Children.Add(_zero, 1, 3);

			var backBtn = new ExtendedButton()
			{
				Text = MineVik.Resources.Strings.btn_passcode_clear,
				FontSize = 12,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				Padding = 0
			};

			// Clearing is delegated to the view model's ClearDigitsCommand; this control keeps no
			// digit state of its own.
			backBtn.SetBinding(Button.CommandProperty, "ClearDigitsCommand");
			_pin_pad.Children.Add(backBtn, 2, 3);


			this.Content = _pin_pad;
		}

		private static void OnButtonSpaceChanged(BindableObject obj, object oldValue, object newValue)
		{
			var pinPad = obj as PinPad;
			if (pinPad != null)
			{
				// Applies to both axes; for example, setting ButtonSpace to 10 makes the row and
				// column gaps 10.
				int newSpace = (int)newValue;
				pinPad._pin_pad.ColumnSpacing = newSpace;
				pinPad._pin_pad.RowSpacing = newSpace;
			}
		}

		private static void OnButtonSizeChanged(BindableObject obj, object oldValue, object newValue)
		{
			var pinPad = obj as PinPad;
			if (pinPad != null)
			{
				int newSize = (int)newValue;
				var colDef = pinPad._pin_pad.ColumnDefinitions;
				// Only the three column widths are absolute; the rows are Auto and grow with the
				// buttons, so they need no update.
				foreach (var cd in colDef)
				{
					cd.Width = new GridLength(newSize, GridUnitType.Absolute);
				}
				pinPad._pin_pad.ColumnDefinitions = colDef;

				// Each digit button is resized individually; the fingerprint wrapper and the clear
				// button keep their own sizes.
				pinPad._one.HeightRequest = newSize;
				pinPad._one.WidthRequest = newSize;
				pinPad._two.HeightRequest = newSize;
				pinPad._two.WidthRequest = newSize;
				pinPad._three.HeightRequest = newSize;
				pinPad._three.WidthRequest = newSize;
				pinPad._four.HeightRequest = newSize;
				pinPad._four.WidthRequest = newSize;
				pinPad._five.HeightRequest = newSize;
				pinPad._five.WidthRequest = newSize;
				pinPad._six.HeightRequest = newSize;
				pinPad._six.WidthRequest = newSize;
				pinPad._seven.HeightRequest = newSize;
				pinPad._seven.WidthRequest = newSize;
				pinPad._eight.HeightRequest = newSize;
				pinPad._eight.WidthRequest = newSize;
				pinPad._nine.HeightRequest = newSize;
				pinPad._nine.WidthRequest = newSize;
				pinPad._zero.HeightRequest = newSize;
				pinPad._zero.WidthRequest = newSize;
			}
		}

		private void OnFingerprintClicked()
		{
			// Checks for subscribers first, since raising an event with none attached would throw.
			if (FingerprintClicked != null)
			{
				FingerprintClicked(this, EventArgs.Empty);
			}
		}
	}
}
