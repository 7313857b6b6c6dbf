/*
 * An employee search page that hides the standard navigation bar and draws its own: a
 * primary-coloured strip with a back arrow and a bold title. The base page's content is moved
 * under this bar, and tapping the arrow pops the page off the navigation stack.
 */
using System;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class SearchShareEmployeePage : SearchPage
	{
		EmployeeSearchViewModel vm;

		public SearchShareEmployeePage(EmployeeSearchViewModel vm) : base(vm)
		{
			HideNavBar = true;
			Title = Strings.title_search_employees;
			// The field is filled from BindingContext rather than from the constructor parameter.
			this.vm = (EmployeeSearchViewModel)BindingContext;
			// Must run after Title is set, because the title label copies Title once and does not
			// track later changes.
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

			var CancelButton = new ArrowIcon()
			{
				IconColor = Color.White,
				Margin = new Thickness(20, 0, 0, 0),
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// The 55-by-55 transparent container gives the small arrow a larger tap target.
			var container = new ContentView()
			{
				HeightRequest = 55,
				WidthRequest = 55,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Content = CancelButton
			};
			container.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Navigation.PopAsync()) });

			var titleLabel = new Label
			{
				Text = Title,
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
			navBar.Children.Add(topNavBar, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			navBar.Children.Add(container, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			navBar.Children.Add(titleLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			var mainLayout = new StackLayout
			{
				Spacing = 0
			};
			mainLayout.Children.Add(navBar);
			// Content is still the base page's view here and must be read before the next line
			// replaces it.
			mainLayout.Children.Add(Content);

			Content = mainLayout;
		}
	}
}
