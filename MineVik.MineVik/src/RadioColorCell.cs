/*
 * Builds a selectable row with a check-mark image and a title whose text and background colours
 * come from the bound item. The check mark follows IsSelected, so the row updates when that
 * property changes, and the cell does no selection handling itself.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	/// <summary>
	/// Basic ViewCell for a selectable Radio item with colored background
	/// and foreground color
	/// </summary>
	public class RadioColorCell : ViewCell
	{
		public RadioColorCell ()
		{
			var checkMarkImage = new Image { 
				WidthRequest = 20, 
				HeightRequest = 20,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// The image source is chosen from the IsSelected flag by a converter, not by a fixed
			// file.
			checkMarkImage.SetBinding (
				Image.SourceProperty, 
				"IsSelected", 
				converter: new SelectableRadioToImageConverter()
			);

			//title label
			var titleLabel = new Label
			{
				FontSize = 16,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap
			};
			titleLabel.SetBinding (Label.TextProperty, "Title");
			// BGColor and FGColor are strings turned into colours by a converter. Once bound,
			// FGColor replaces the Black set above, and the background tints only the label, not
			// the padding or check mark.
			titleLabel.SetBinding (
				VisualElement.BackgroundColorProperty, 
				"BGColor", 
				converter: new StringToColorConverter()
			);
			titleLabel.SetBinding (
				Label.TextColorProperty, 
				"FGColor", 
				converter: new StringToColorConverter()
			);


			var viewSwitchLayout = new StackLayout
			{
				Padding = new Thickness (20, 0, 20, 0),
				Children = { checkMarkImage, titleLabel },
				Spacing = 5,
				Orientation = StackOrientation.Horizontal
			};

			View = viewSwitchLayout;
		}
	}
}
