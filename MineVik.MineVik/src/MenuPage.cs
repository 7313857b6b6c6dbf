/*
 * Builds the menu page, which creates its own HamburgerMenuViewModel, stacks a MenuHeader above a
 * body whose content comes from the view model, and refreshes the server header each time the page
 * appears.
 */
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;


namespace MineVik.MineVik
{
	public class MenuPage : BaseContentPage
	{
		public MenuPage()
		{
            Icon = "hamburger_icon.png";
            Title = "Not Visible";

			// This is set before SetupLayout, so the header and body built there inherit this
			// context for their bindings.
			BindingContext = new HamburgerMenuViewModel();

			SetupLayout();
		}
		
		void SetupLayout()
		{
            var header = new MenuHeader();
            var body = new BaseContentView() { VerticalOptions = LayoutOptions.FillAndExpand };
            // Binding the body's Content to MenuBody lets the view model swap what the menu shows.
            body.SetBinding(BaseContentView.ContentProperty, "MenuBody");

            Content = new StackLayout()
            {
                BackgroundColor = Color.FromHex(Colors.main_bg),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { header, body }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Call directly to set header contents since we won't get a NotifyPropertyChanged by it being created after we were logged in
            ((HamburgerMenuViewModel)this.BindingContext).SetServerHeader();
        }
    }
}
