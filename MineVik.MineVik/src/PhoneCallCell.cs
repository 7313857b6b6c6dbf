/*
 * Settings cell for a phone-call prefix. A switch turns the prefix on or off and greys or enables
 * the entry below it. Both controls start from the stored Program settings and write back on every
 * change.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	/// <summary>
	/// Phone call cell.
	/// </summary>
	public class PhoneCallCell : ViewCell
	{
		BorderedEntry prefix_entry;

		/// <summary>
		/// Initializes a new instance of the <see cref="MineVik.MineVik.PhoneCallCell"/> class.
		/// </summary>
		public PhoneCallCell()
		{
			Label lbl = new Label 
					{ 
						Text = Strings.phone_number_prefix, 
						TextColor = Color.Black, 
						FontSize = 18, 
						FontAttributes=FontAttributes.Bold,
						HorizontalOptions=LayoutOptions.StartAndExpand
					};

			Switch sw = new Switch
					{ 
						IsToggled = Program.GetPhoneCallPrefixEnabledSetting(),
						HorizontalOptions=LayoutOptions.End
					};

			// The handler refers to prefix_entry, which is assigned further down. It runs only
			// when the user toggles the switch, after the constructor has finished.
			sw.Toggled += (sender, e) => 
			{
				prefix_entry.IsEnabled = e.Value;
				if (prefix_entry.IsEnabled)
					prefix_entry.TextColor = Color.Black;
				else
					prefix_entry.TextColor = Color.Gray;
				
				Program.SetPhoneCallPrefixEnabledSetting(e.Value);
			};

			StackLayout inner1 = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { lbl, sw }
			};

			prefix_entry = new BorderedEntry()
			{
				Text = Program.GetStoredPhoneCallPrefix(),
				FontSize = 18,
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.Center
			};
			prefix_entry.IsEnabled = Program.GetPhoneCallPrefixEnabledSetting();
			// Gray text marks the entry as disabled, matching the switch handler's colouring.
			prefix_entry.TextColor = prefix_entry.IsEnabled ? Color.Black : Color.Gray;
			prefix_entry.TextChanged += (sender, e) =>
			{
				// The prefix is saved on every keystroke, including when the text is cleared to
				// empty.
				Program.SetPhoneCallPrefixSetting(e.NewTextValue);
			};

			StackLayout inner = new StackLayout
			{
				Padding = new Thickness(15, Device.OnPlatform(iOS: 10, Android: 5, WinPhone: 0), 15, 10),
				Children = { inner1, prefix_entry}
			};

			// Build the page.
			this.View = inner;
		}
	}
}
