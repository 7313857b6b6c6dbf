/*
 * Shows one option row with its Title and a small checkbox bound to Selected, and toggles the
 * checkbox whenever the cell is tapped.
 */
using MineVik.MobileShared.Views;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
	public class OptionItemCell : MovableViewCell
	{
		CheckBox checkbox;

		public OptionItemCell() : base()
		{
			var title_label = new Label
			{
				FontSize = 16,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			title_label.SetBinding(Label.TextProperty, "Title");

			checkbox = new CheckBox
			{
				WidthRequest = 15,
				HeightRequest = 15,
			};

			// Removing the checkbox's own recognizers leaves the cell tap in OnTapped as the only
			// path that flips it, so one tap toggles it once.
			checkbox.GestureRecognizers.Clear();

			checkbox.SetBinding(CheckBox.IsSelectedProperty, "Selected");

			var stack = new StackLayout
			{
				Spacing = 10,
				Padding = new Thickness(15, 5, 10, 5),
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					title_label,
					checkbox
				}
			};

			View = stack;
		}

		protected override void OnTapped()
		{
			base.OnTapped();

			checkbox.IsSelected = !checkbox.IsSelected;
		}
	}
}
