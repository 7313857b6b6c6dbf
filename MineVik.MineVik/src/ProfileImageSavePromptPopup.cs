/*
 * Shows a save-as prompt as a card, with a bold title above a centred row of three buttons. Each
 * button's Clicked handler calls a private method that raises the matching event with
 * EventArgs.Empty. The card stores no choice, so a caller learns which button was pressed only by
 * subscribing to the events before showing it.
 */
using System;
using Xamarin.Forms;

using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	/// <summary>
	/// A 300-wide card with three buttons; each button only raises its event, and the subscriber
	/// closes the card.
	/// </summary>
	public class ProfileImageSavePromptPopup : Card
	{
		/// <summary>
		/// Raised by the default button, with the popup itself as the sender.
		/// </summary>
		public event EventHandler<EventArgs> SaveDefault;
		public event EventHandler<EventArgs> Save;
		public event EventHandler<EventArgs> Cancel;

		public ProfileImageSavePromptPopup()
		{
			// The buttons ask for 75, 55 and 65 in width, with two gaps of 10, so the row needs
			// 215 plus 20 of padding on each side of this width.
			WidthRequest = Numbers.popup_width_size;

			var title_label = new Label
			{
				Text = MineVik.Resources.Strings.pu_title_save_as,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black,
			};

			var default_button = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.btn_default,
				WidthRequest = 75,
				FontSize = 12,
				BorderRadius = Device.OnPlatform(5, 6, 0),
				FontAttributes = FontAttributes.Bold,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				TextColor = Color.White
			};

			default_button.Clicked += (sender, e) =>
			{
				OnSaveDefault();
			};

			var save_button = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.btn_save,
				WidthRequest = 55,
				FontSize = 12,
				BorderRadius = Device.OnPlatform(5, 6, 0),
				FontAttributes = FontAttributes.Bold,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				TextColor = Color.White
			};

			save_button.Clicked += (sender, e) =>
			{
				OnSave();
			};

			var cancel_button = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.btn_cancel,
				WidthRequest = 65,
				FontSize = 12,
				BorderRadius = Device.OnPlatform(5, 6, 0),
				FontAttributes = FontAttributes.Bold,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				TextColor = Color.White
			};

			cancel_button.Clicked += (sender, e) =>
			{
				OnCancel();
			};

			var buttons_stack = new StackLayout
			{
				Spacing = 10,
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					default_button,
					save_button,
					cancel_button
				}
			};

			var main_stack = new StackLayout
			{
				Spacing = 20,
				Padding = new Thickness(20),
				Children =
				{
					title_label,
					buttons_stack
				}
			};

			Content = main_stack;
		}

		/// <summary>
		/// The null check avoids an exception when no one has subscribed.
		/// </summary>
		void OnSaveDefault()
		{
			if (SaveDefault != null)
			{
				SaveDefault(this, EventArgs.Empty);
			}
		}

		void OnSave()
		{
			// Handlers run synchronously inside the button's Clicked callback, so a handler that
			// closes the card does so before the click finishes.
			if (Save != null)
			{
				Save(this, EventArgs.Empty);
			}
		}

		void OnCancel()
		{
			if (Cancel != null)
			{
				Cancel(this, EventArgs.Empty);
			}
		}
	}
}
