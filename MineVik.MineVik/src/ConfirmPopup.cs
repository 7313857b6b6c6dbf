using System;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// A NotificationPopup with a deny button beside its confirm button: Confirmed or Cancelled
	/// is raised, and the handler closes the popup.
	/// </summary>
	public class ConfirmPopup : NotificationPopup
	{
		readonly Button deny_btn;

		public event EventHandler<ContentEventArgs> Cancelled;

		public string ConfirmBtnText
		{
			get { return confirm_btn.Text; }
			set { confirm_btn.Text = value; }
		}

		public string DenyBtnText
		{
			get { return deny_btn.Text; }
			set { deny_btn.Text = value; }
		}

		public ConfirmPopup()
		{
			deny_btn = new Button
			{
				Text = Strings.cancel,
				HeightRequest = confirm_btn.HeightRequest,
				FontSize = confirm_btn.FontSize,
				TextColor = confirm_btn.TextColor,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent
			};
			deny_btn.Clicked += (sender, e) => Cancelled?.Invoke(this, new ContentEventArgs());

			// The confirm button moves into a row, after the deny button, at the end.
			var layout = (StackLayout)Content;
			layout.Children.Remove(confirm_btn);
			layout.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End,
				Children = { deny_btn, confirm_btn }
			});
		}
	}
}
