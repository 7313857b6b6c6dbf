/*
 * Builds a selectable list row with a check-mark image beside a bold title and a plain subtitle.
 * The check mark is driven by the item's IsSelected flag through a converter, so the row redraws
 * when selection changes, and the cell holds no selection state of its own.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Converters;


namespace MineVik.MineVik
{
	/// <summary>
	/// Generic ViewCell with a selection checkbox for various uses
	/// </summary>
	public class SelectableTitleSubTitleCell : ViewCell
	{
		public SelectableTitleSubTitleCell ()
		{
			// The check mark is fixed at 20 by 20 and centred, so rows line up whatever the text
			// length.
			var checkMarkImage = new Image { 
				WidthRequest = 20, 
				HeightRequest = 20,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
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
				LineBreakMode = LineBreakMode.TailTruncation,
				FontAttributes = FontAttributes.Bold
			};
			titleLabel.SetBinding (Label.TextProperty, "Title");

			//subtitle label
			var subtitleLabel = new Label
			{
				FontSize = 16,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			subtitleLabel.SetBinding (Label.TextProperty, "SubTitle");

			// A 2-unit gap keeps title and subtitle close together as one block, centred against
			// the check mark.
			var titleSubTitleLayout = new StackLayout {
				Children = { titleLabel, subtitleLabel },
				Spacing = 2,
				VerticalOptions = LayoutOptions.Center
			};

			var viewSwitchLayout = new StackLayout
			{
				Padding = new Thickness (20, 5, 20, 5),
				Children = { checkMarkImage, titleSubTitleLayout },
				Spacing = 5,
				Orientation = StackOrientation.Horizontal
			};

			View = viewSwitchLayout;
		}
	}
}
