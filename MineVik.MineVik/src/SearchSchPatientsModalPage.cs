/*
 * Shows the patient search as a modal page with its own top bar: a primary-coloured strip holding
 * a round cancel button and a bold title. The inherited search content is moved into a stack
 * beneath the bar, and the cancel button pops the modal.
 */
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class SearchSchPatientsModalPage : SearchSchPatientsPage
	{
		public SearchSchPatientsModalPage()
		{
			SetupLayout();
		}

		void SetupLayout()
		{
			var topNavBar = new BoxView
			{
				Color = Color.FromHex(Colors.primary),
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Sized 40 on iOS, 50 on Android and 0 on Windows Phone through Device.OnPlatform; the
			// cross icon inside draws the cancel mark.
			var CancelButton = new ViewButton() {
				ShapeType = ShapeType.Oval,
				BackgroundColor = Color.FromHex(Colors.primary),
				StrokeWidth = 0,
				WidthRequest = Device.OnPlatform(40, 50, 0),
				MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
				HeightRequest = Device.OnPlatform(40, 50, 0),
				MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				View = new CrossIcon { LineWidth = 3, LineHeight = 24, IconColor = Color.White }
			};
			CancelButton.Clicked += (sender, e) => Navigation.PopModalAsync();

			var titleLabel = new Label
			{
				Text = Strings.title_search_patients,
				FontSize = 20,
				TextColor = Color.White,
				Margin = new Thickness(60, 0, 0, 0),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			var navBar = new AbsoluteLayout
			{
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Width 55 is absolute while position and height are proportional, so the element sits
			// at the left edge and spans the full bar height.
			navBar.Children.Add(topNavBar, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			// The title spans the whole bar; its 60-unit left margin keeps the text clear of the
			// 55-wide button area.
			navBar.Children.Add(titleLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			navBar.Children.Add(CancelButton, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

			var mainLayout = new StackLayout
			{
				Spacing = 0
			};
			mainLayout.Children.Add(navBar);
			// Content still holds the base page's view here, so it must be read before the next
			// line replaces it.
			mainLayout.Children.Add(Content);

			Content = mainLayout;
		}
	}
}
