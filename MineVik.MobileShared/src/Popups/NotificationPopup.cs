using System;
using Xamarin.Forms;
using MineVik.MobileShared.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Popups
{
	/// <summary>
	/// NotificationPopup notifies of some message without any selection, with a 
	/// single 'confirmed' choice. Therefore can be used similar to popup alert.
	/// </summary>
	public class NotificationPopup : Card
	{
		/// <summary>
		/// The title property.
		/// </summary>
		public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(NotificationPopup), string.Empty, BindingMode.TwoWay, propertyChanged: OnTitleChanged);

		/// <summary>
		/// The message property.
		/// </summary>
		public static readonly BindableProperty MessageProperty =
            BindableProperty.Create("Message", typeof(string), typeof(NotificationPopup), string.Empty, BindingMode.TwoWay, propertyChanged: OnMessageChanged);


		/// <summary>
		/// The title of the top label.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public String Title
		{
			get { return (String)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// The message to display on the bottom label beneath the title.
		/// </summary>
		/// <value>
		/// The message.
		/// </value>
		public String Message
		{
			get { return (String)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}


		/// <summary>
		/// The title label.
		/// </summary>
		protected Label title;

		/// <summary>
		/// The message label.
		/// </summary>
		protected Label message;

		/// <summary>
		/// The confirm button.
		/// </summary>
		protected Button confirm_btn;

		/// <summary>
		/// Occurs when confirmed.
		/// </summary>
		public event EventHandler<ContentEventArgs> Confirmed;

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationPopup" /> class.
		/// </summary>
		public NotificationPopup()
		{
			// Fixed width of 300 units; the height follows the content.
			this.WidthRequest = 300;

			// Hidden until Title is assigned. Assigning the default empty string raises no change,
			// so the label stays hidden. Nothing here hides it again once shown.
			this.title = new Label
			{
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				IsVisible = false
			};

			this.message = new Label
			{
				FontSize = 16,
				TextColor = Color.Black,
				IsVisible = false
			};

			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order. Here
			// that gives a height of 30 on iOS, 40 on Android and 0 on Windows Phone.
			this.confirm_btn = new Button
			{
				Text = Strings.ok,
				HeightRequest = Device.OnPlatform(30, 40, 0),
				FontSize = 16,
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				BorderColor = Color.Transparent

			};

			// A click raises Confirmed with a null Content. The popup does not close itself, so a
			// Confirmed handler has to dismiss it.
			this.confirm_btn.Clicked += (sender, e) =>
			{
				this.OnConfirmed();
			};

			// Right padding differs per platform: 20 on iOS, 15 on Android, 0 on Windows Phone.
			// The other sides stay fixed.
			StackLayout layout = new StackLayout
			{
				Padding = new Thickness(
                    20,
                    15,
                    Device.OnPlatform(20,15,0),
					15)
			};

			// Stacked top to bottom: title, message, then the button aligned to the end.
			layout.Children.Add(this.title);
			layout.Children.Add(this.message);
			layout.Children.Add(this.confirm_btn);

			this.Content = layout;

		}

		/// <summary>
		/// Called when the confirm button text changes.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		private static void OnConfirmBtnTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as NotificationPopup;

			if (layout != null)
			{
				layout.confirm_btn.Text = (string)newValue;
			}
		}


		/// <summary>
		/// Called when the title text changes.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		private static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as NotificationPopup;

			if (layout != null)
			{
				layout.title.Text = (string)newValue;
				layout.title.IsVisible = true;
			}
		}

		/// <summary>
		/// Called when the message text changes.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		private static void OnMessageChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as NotificationPopup;

			if (layout != null)
			{
				layout.message.Text = (string)newValue;
				layout.message.IsVisible = true;
			}
		}


		/// <summary>
		/// Raises the confirmed event.
		/// </summary>
		/// <param name="obj">Object.</param>
		protected void OnConfirmed(object obj = null)
		{
			// Confirmed has no default handler, so it is null until someone subscribes.
			if (this.Confirmed != null)
			{
				this.Confirmed(this, new ContentEventArgs{ Content = obj });

			}
		}
	}
}
