/*
 * Shows a white popup where the user picks a signature mode from a numbered radio list. The mode
 * field holds the chosen number. It starts at the list's initial value and changes on each Clicked
 * event. The confirm button raises Confirmed with that number as Content. The cancel button raises
 * Cancelled with null Content.
 */
namespace MineVik.MineVik
{
	using System;
	using global::MineVik.MineVik.Resources;
	using global::MineVik.MobileShared;
	using Xamarin.Forms;

	public class SignModeSelectionPopup : BasePopup
	{
		public SignModeSelectionPopup ()
		{
			this.WidthRequest = Numbers.popup_width_size;
			this.BackgroundColor = Color.White;
			this.SetupLayout ();
		}

		private int mode;

		public event EventHandler<ContentEventArgs> Confirmed;

		public event EventHandler<ContentEventArgs> Cancelled;

		private void SetupLayout()
		{
			var title = new Label {
				Text = Strings.label_sig_mode,
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			};

			var description = new Label {
				Text = Strings.label_sig_mode_desc,
				FontSize = 16,
				TextColor = Color.Black
			};

			var radio_list = new ModeRadioList {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				SelectedNum = 1
			};
			// mode starts at 1, so confirming without touching the list reports 1. After this
			// line, mode changes only through the Clicked handler below.
			this.mode = radio_list.SelectedNum;
			radio_list.SetBinding (ModeRadioList.SelectedNumProperty, "Mode");
			radio_list.Clicked += delegate(object sender, ContentEventArgs e) {
				// This unboxes e.Content, so it throws unless the content is a boxed int.
				this.mode = (int)e.Content;
			};

			var confirm_btn = new Button {
				Text = Strings.okay_confirm,
				FontSize = 16,
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				HeightRequest = Device.OnPlatform(30, 40, 0),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				BorderColor = Color.Transparent
			};

			confirm_btn.Clicked += (sender, e) => {
				this.OnConfirmed(this.mode);
			};

			var cancel_btn = new Button {
				Text = Strings.btn_cap_cancel,
				FontSize = 16,
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				HeightRequest = Device.OnPlatform(30, 40, 0),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			cancel_btn.Clicked += (sender, e) => {
				this.OnCancelled();
			};

			// Cancel comes first, so the confirm button sits at the right-hand end.
			var button_layout = new StackLayout {
				Spacing = 20,
				Padding = new Thickness(0, 0, Device.OnPlatform(10, 0, 0), 0),
				Orientation = StackOrientation.Horizontal,
				Children = { cancel_btn, confirm_btn }
			};

			var content = new StackLayout {
				Padding = new Thickness(20, 15, Device.OnPlatform(20, 15, 0), 15),
				Children = {
					title,
					description,
					radio_list,
					button_layout
				}
			};

			this.Content = content;
		}

		/// <summary>
		/// If nothing is subscribed, the call does nothing.
		/// </summary>
		protected void OnConfirmed(object obj = null)
		{
			if (this.Confirmed != null) {
				this.Confirmed(this, new ContentEventArgs{ Content = obj });
			}
		}

		protected void OnCancelled(object obj = null)
		{
			// The cancel button passes no argument, so subscribers always receive null Content.
			if (this.Cancelled != null) {
				this.Cancelled(this, new ContentEventArgs{ Content = obj });
			}
		}
	}
}
