/*
 * Toast view: a bold, white, centred label over a rounded background that fills the same area. The
 * label text comes from the constructor argument and later follows the bindable Text property
 * through OnTextChanged.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class TextToast : ContentView
	{
		/// <summary>
		/// OneWay with an empty-string default; every change is copied into the inner label.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create<TextToast, String> (p => p.Text, string.Empty, BindingMode.OneWay, propertyChanged: OnTextChanged);
		public String Text {
			get { return (String)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		private Label message;

		/// <summary>
		/// txt goes straight into the label; it does not set the Text property, so Text stays at
		/// its default until assigned.
		/// </summary>
		public TextToast (String txt = null)
		{
			this.message = new Label(){
				Text = txt,
				FontSize = 14,
				Margin = new Thickness(10, 0, 10, 0),
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center
			};

			this.message.VerticalTextAlignment = TextAlignment.Center;

			var background = new BoxView {
				CornerRadius = 6,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.text_toast_bg_color)
			};

			var stacklayout = new StackLayout{
				Padding = 10,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = 
				{
					this.message
				}
			};

			var absoluteLayout = new AbsoluteLayout();

			// Proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes the background
			// fill the whole toast.
			absoluteLayout.Children.Add(background, 
				new Rectangle(0,0,1,1), 
				AbsoluteLayoutFlags.All);
			
			// Added after the background, so the label is drawn on top over the same full area.
			absoluteLayout.Children.Add(this.message, 
				new Rectangle(0,0,1,1), 
				AbsoluteLayoutFlags.All);

			Content = absoluteLayout;

		}

		/// <summary>
		/// Keeps the label in step with Text; obj is ignored if it is not a TextToast.
		/// </summary>
		static void OnTextChanged (BindableObject obj, String oldValue, String newValue)
		{
			var view = obj as TextToast;
			if (view != null) {
				((TextToast)view).message.Text = newValue;
			}
		}
	}
}
