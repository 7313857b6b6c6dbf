/*
 * Shows one SMS template as a single label bound to its Description, filling the row width with a
 * 15-unit margin all round.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// A ViewCell for displaying an SMS template
	/// </summary>
	public class SMSTemplateCell : ViewCell
	{
		public SMSTemplateCell ()
		{
			var descriptionLabel = new Label () 
			{ 
				FontSize = 16,
				TextColor = Color.Black,
				Margin = 15,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			descriptionLabel.SetBinding (Label.TextProperty, "Description");

			View = descriptionLabel;
		}
	}
}
