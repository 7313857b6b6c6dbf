using System;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// First-run prompt for the name this device registers under with a server (it is sent when a
	/// ClientID is requested). Saving a name stores it and raises Closed.
	/// </summary>
	public class DeviceNamePopup : Card
	{
		public event EventHandler<EventArgs> Closed;

		public DeviceNamePopup()
		{
			WidthRequest = Numbers.popup_width_size;

			var name_entry = new BorderedEntry
			{
				Placeholder = Strings.device_name,
				Text = Program.GetAppSettings().DeviceName,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var save_btn = new ExtendedButton
			{
				Text = Strings.btn_save,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.End
			};
			// An empty name is not taken: the popup stays until one is given.
			save_btn.Clicked += (sender, e) =>
			{
				if (string.IsNullOrWhiteSpace(name_entry.Text))
					return;
				Program.GetAppSettings().DeviceName = name_entry.Text.Trim();
				Program.SaveAppSettings();
				Closed?.Invoke(this, EventArgs.Empty);
			};

			Content = new StackLayout
			{
				Spacing = 15,
				Padding = new Thickness(20, 20, Device.OnPlatform(20, 10, 0), 20),
				Children =
				{
					new Label { Text = Strings.a_header_device_name, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
					name_entry,
					save_btn
				}
			};
		}
	}
}
