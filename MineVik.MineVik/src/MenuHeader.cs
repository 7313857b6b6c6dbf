/*
 * Builds the header at the top of the hamburger menu on a 150-unit-high absolute layout. It layers
 * a faded app icon, the user's circular picture and name, and a server label with an arrow. The
 * bindings and the tap handler both read the inherited BindingContext, and the handler casts it to
 * HamburgerMenuViewModel. The header therefore works only under a context of that type, which
 * MenuPage provides.
 */
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    public class MenuHeader : ContentView
    {
        public MenuHeader()
        {
            SetupLayout();
        }

        private void SetupLayout()
        {
            var hlayout = new AbsoluteLayout() { 
                HeightRequest = 150,
                BackgroundColor = Color.FromHex(Colors.primary)
            };

            var image = new Image()
            {
                Source = "icon.png",
                Opacity = 0.3,
                WidthRequest = 130,
                HeightRequest = 130,
                Margin = new Thickness(-20, -35, 0, 0)
            };

            // The icon is auto-sized at the origin, and its negative margin shifts it 20 units
            // left and 35 up so only part of it sits inside the header.
            hlayout.Children.Add(image, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            var user_image = new CircleImage()
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 48,
                HeightRequest = 48,
                BorderThickness = 2,
                BorderColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
            // UserImageBytes holds the picture as bytes, so it goes through
            // ByteToImageFieldConverter, which is built with profile_default.png.
            user_image.SetBinding(Image.SourceProperty, new Binding("UserImageBytes", BindingMode.Default, 
                new ByteToImageFieldConverter("profile_default.png")));

            var profile_name = new Label()
            {
                FontSize = 18,
                TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start
            };
            profile_name.SetBinding(Label.TextProperty, "Username");

            var header = new StackLayout() { 
                Spacing = 5,
                Margin = new Thickness(10, 0, 10, 0),
                Children = { user_image, profile_name }
            };

            // WidthProportional applies only to width, so 1.0 means the full header width while x,
            // y (30) and height stay absolute.
            hlayout.Children.Add(header, new Rectangle(0, 30, 1.0, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.WidthProportional);

            var label = new Label()
            {
                FontSize = 16,
                Opacity = 0.87,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
            };
            label.SetBinding(Label.TextProperty, "ServerLabel");

            var arrow = new Image()
            { 
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            arrow.SetBinding(Image.SourceProperty, "DownArrow");

            var server = new StackLayout()
            {
                Spacing = 10,
                Margin = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children = { label, arrow }
            };

            // Placed at y = 120, which leaves 30 of the 150-unit height for the server row.
            hlayout.Children.Add(server, new Rectangle(0, 120, 1.0, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.WidthProportional);

            var tgr = new TapGestureRecognizer();
            // The cast happens on every tap, so a BindingContext of another type throws there; the
            // tap event args become the command parameter.
            tgr.Tapped += (s, e) => ((HamburgerMenuViewModel)this.BindingContext).HeaderClickedCommand.Execute(e);
            // The recognizer is attached to the whole header, so a tap anywhere in it runs the
            // command.
            hlayout.GestureRecognizers.Add(tgr);

            Content = hlayout;
        }
    }
}
