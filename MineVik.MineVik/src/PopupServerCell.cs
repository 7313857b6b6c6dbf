/*
 * Builds a list row for a Server item. The row shows a star indicator and an edit button when the
 * item's ActivationKey is not "Add", and an add icon when it is. Tapping edit opens a ServerPage
 * modally for that row's Server. Saving or cancelling pops the modal. Deleting also closes the
 * popup layout on the main page before popping.
 */
using System;
using MineVik.DataModel.Settings;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class PopupServerCell: ViewCell
    {
        public PopupServerCell():base()
        {
            var list_indicator = new ShapeView
            {
                ShapeType = ShapeType.Star,
                Color = Color.Red,
                StrokeColor = Color.Blue,
                WidthRequest = 26,
                HeightRequest = 26,
                HorizontalOptions = LayoutOptions.Start
            };

            // ServerExistsConverter and ServerDoesntExistConverter are complementary for any
            // non-null key. A null key hides both the star and the add icon.
            list_indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivationKey", converter: new ServerExistsConverter()));

            Image add_image = new Image 
            {
                Source = ImageSource.FromFile("add_sign.png"),
                WidthRequest = 30,
                HeightRequest = 30
            };

            add_image.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivationKey", converter: new ServerDoesntExistConverter()));

            Label name = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            name.SetBinding(Label.TextProperty, "Name");

            var edit_image = new ExtendedButton
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                WidthRequest = 48,
                HeightRequest = 48,
				Image = (FileImageSource)"ic_mode_edit.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            edit_image.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivationKey", converter: new ServerExistsConverter()));
            // Binding "." puts the whole row item into CommandParameter, so the click handler can
            // get the Server back. The cast there requires the item to be a Server.
            edit_image.SetBinding(Button.CommandParameterProperty, ".");
            edit_image.Clicked += async (sender, args) => 
            {
                ServerPage page = new ServerPage((Server)((ExtendedButton)sender).CommandParameter);
                // The handlers are attached before the push, so each outcome the page raises is
                // caught.
                page.Edited += (s, e) => { App.Current.MainNavigation.PopModalAsync(); };
                page.Deleted += (s, e) => { 
                    ((BaseContentPage)App.Current.MainPage).PopupLayout.DismissLayout();
                    App.Current.MainNavigation.PopModalAsync(); 
                };
                page.Cancelled += (s, e) => { App.Current.MainNavigation.PopModalAsync(); };
                await App.Current.MainNavigation.PushModalAsync(page);
            };

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children = 
                {
                    list_indicator,
                    add_image,
                    name,
                    edit_image
                }
            };

            View = layout;
        }
    }
}
