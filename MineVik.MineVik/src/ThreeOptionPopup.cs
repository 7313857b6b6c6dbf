/*
 * Builds a three-button dialog whose labels and buttons are created once in the constructor and
 * then kept in step with five bindable string properties. Each property's static change handler
 * finds the owning popup and copies the new value into the matching child view, so the views are
 * the only place the text is shown. Button clicks go through protected raise methods that
 * subclasses can also call with their own Content. Callers set the text properties and subscribe
 * to Confirmed, Denied or Cancelled.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
	/// <summary>
	/// Dialog with confirm, deny and cancel buttons; each click raises the matching event with null
	/// Content. Title, message and button texts are bindable and are copied into the child views
	/// when they change.
	/// </summary>
	public class ThreeOptionPopup : BasePopup
	{
		#region XAML Properties

		/// <summary>
		/// Because the default is string.Empty and change handlers fire only on a real change,
		/// setting Title to "" does nothing and the label keeps no text.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create (
			                                                        "Title",
			                                                        typeof(string),
			                                                        typeof(ThreeOptionPopup),
			                                                        string.Empty,
			                                                        BindingMode.OneWay,
			                                                        propertyChanged: OnTitleChanged
		                                                        );

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Same rule as Title: the message label stays blank until Message is set to a non-empty
		/// value.
		/// </summary>
		public static readonly BindableProperty MessageProperty = BindableProperty.Create (
			                                                          "Message",
			                                                          typeof(string),
			                                                          typeof(ThreeOptionPopup),
			                                                          string.Empty,
			                                                          BindingMode.OneWay,
			                                                          propertyChanged: OnMessageChanged
		                                                          );

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); } 
		}

		/// <summary>
		/// Defaults "Confirm", "Deny" and "Cancel" are what the buttons show until the matching
		/// property is set.
		/// </summary>
		public static readonly BindableProperty ConfirmBtnTextProperty = BindableProperty.Create (
			                                                                 "ConfirmBtnText",
			                                                                 typeof(string),
			                                                                 typeof(ThreeOptionPopup),
			                                                                 "Confirm",
			                                                                 BindingMode.OneWay,
			                                                                 propertyChanged: OnConfirmBtnTextChanged
		                                                                 );

		public string ConfirmBtnText
		{
			get { return (string)GetValue(ConfirmBtnTextProperty); }
			set { SetValue(ConfirmBtnTextProperty, value); }
		}

		/// <summary>
		/// The deny button is placed first, left of cancel and confirm, in the button row.
		/// </summary>
		public static readonly BindableProperty DenyBtnTextProperty = BindableProperty.Create (
			                                                              "DenyBtnText",
			                                                              typeof(string),
			                                                              typeof(ThreeOptionPopup),
			                                                              "Deny",
			                                                              BindingMode.OneWay,
			                                                              propertyChanged: OnDenyBtnTextChanged
		                                                              );

		public string DenyBtnText
		{
			get { return (string)GetValue(DenyBtnTextProperty); }
			set { SetValue(DenyBtnTextProperty, value); }
		}

		public static readonly BindableProperty CancelBtnTextProperty = BindableProperty.Create (
			                                                                "CancelBtnText",
			                                                                typeof(string),
			                                                                typeof(ThreeOptionPopup),
			                                                                "Cancel",
			                                                                BindingMode.OneWay,
			                                                                propertyChanged: OnCancelBtnTextChanged
		                                                                );

		public string CancelBtnText
		{
			get { return (string)GetValue(CancelBtnTextProperty); }
			set { SetValue(CancelBtnTextProperty, value); }
		}

		#endregion

		/// <summary>
		/// Protected so subclasses can restyle or hide these views; the change handlers overwrite
		/// Text on the same instances.
		/// </summary>
		protected Label title;
		protected Label message;
		protected Button confirm_btn;
		protected Button cancel_btn;
		protected Button deny_btn;
		protected StackLayout button_layout;

		/// <summary>
		/// Each event carries null Content when raised by its built-in button.
		/// </summary>
		public event EventHandler<ContentEventArgs> Confirmed;
		public event EventHandler<ContentEventArgs> Denied;
		public event EventHandler<ContentEventArgs> Cancelled;

		/// <summary>
		/// SetupLayout must run here, before any property can be set, because the change handlers
		/// write to title, message and the buttons and would throw on null fields.
		/// </summary>
		public ThreeOptionPopup ()
		{
			// The width comes from a shared constant, so every popup using
			// Numbers.popup_width_size has the same width.
			this.WidthRequest = Numbers.popup_width_size;
			this.BackgroundColor = Color.White;
			this.SetupLayout ();
		}

		private void SetupLayout()
		{
			//All Components For Popup
			title = new Label {
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			};

			message = new Label {
				FontSize = 16,
				TextColor = Color.Black
			};

			// Text is read from the property here, which still holds its default during
			// construction, so the button starts as "Confirm"; later changes arrive through
			// OnConfirmBtnTextChanged.
			confirm_btn = new Button {
				Text = ConfirmBtnText,
				FontSize = 16,
				TextColor =Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				HeightRequest = 35,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent
			};

			// The lambda ignores sender and arguments and calls OnConfirmed with no value, so
			// Content is null.
			confirm_btn.Clicked += (sender, e) => {
				this.OnConfirmed();
			};

			cancel_btn = new Button {
				Text = CancelBtnText,
				FontSize = 16,
				TextColor =Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				HeightRequest = 35,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent
			};

			cancel_btn.Clicked += (sender, e) => {
				this.OnCancelled();
			};

			deny_btn = new Button {
				Text = DenyBtnText,
				FontSize = 16,
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				HeightRequest = 35,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent
			};

			deny_btn.Clicked += (sender, e) => {
				this.OnDenied();
			};

			//Positions The Buttons In The Popup
			button_layout = new StackLayout {
				Spacing = Device.OnPlatform(20, 0, 0),
				Padding = new Thickness(0,0,10,0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Children = { deny_btn, cancel_btn, confirm_btn }
			};

			//Packages all Components Into A View
			var content = new StackLayout {
				Padding = new Thickness(20, 15, 20, 15),
				Children = {
					title,
					message,
					button_layout
				}
			};

			// Replaces any content BasePopup set; subclasses that want extra views must rebuild or
			// wrap this layout after the base constructor runs.
			this.Content = content;
		}

		#region events

		/// <summary>
		/// Handlers for all five properties ignore objects that are not a ThreeOptionPopup and are
		/// called only when the value actually changes, so setting the same text twice does
		/// nothing.
		/// </summary>
		private static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
		{
			// The as cast returns null for any other BindableObject type, and the if then skips
			// the update.
			var popup = obj as ThreeOptionPopup;
			if (popup != null)
			{
				// The cast accepts null, which clears the label; the property type is string, so
				// other types do not reach here.
				popup.title.Text = (string)newValue;
				// Re-shows the label in case a subclass hid it.
				popup.title.IsVisible = true;
			}
		}

		private static void OnMessageChanged(BindableObject obj, object oldValue, object newValue)
		{
			var popup = obj as ThreeOptionPopup;
			if (popup != null)
			{
				popup.message.Text = (string)newValue;
				// Like the title, the label is made visible again on each change, even when the
				// new text is empty.
				popup.message.IsVisible = true;
			}
		}

		private static void OnConfirmBtnTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var popup = obj as ThreeOptionPopup;
			if (popup != null)
			{
				// Only the button text changes; IsVisible is not touched, so a hidden button stays
				// hidden.
				popup.confirm_btn.Text = (string)newValue;
			}
		}

		private static void OnDenyBtnTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var popup = obj as ThreeOptionPopup;
			if (popup != null)
			{
				popup.deny_btn.Text = (string)newValue;
			}
		}

		private static void OnCancelBtnTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var popup = obj as ThreeOptionPopup;
			if (popup != null)
			{
				popup.cancel_btn.Text = (string)newValue;
			}
		}

		/// <summary>
		/// Raises nothing when no handler is attached. The built-in buttons always pass null, so
		/// Content is set only when a subclass passes a value.
		/// </summary>
		protected void OnConfirmed (object obj = null)
		{
			// Checking for null before invoking avoids a NullReferenceException when no handler is
			// subscribed.
			if (Confirmed != null) {
				Confirmed (this, new ContentEventArgs{ Content = obj });
			}
		}

		protected void OnDenied (object obj = null)
		{
			// Same pattern as OnConfirmed: deny clicks pass no argument, so Content is null.
			if (Denied != null) {
				Denied (this, new ContentEventArgs{ Content = obj });
			}
		}

		protected void OnCancelled (object obj = null)
		{
			// Cancel follows the same rule; handlers that need to tell popups apart can use the
			// sender, which is always this instance.
			if (Cancelled != null) {
				Cancelled (this, new ContentEventArgs{ Content = obj });
			}
		}
		#endregion
	}
}
