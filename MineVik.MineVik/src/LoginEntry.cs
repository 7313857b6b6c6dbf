/*
 * Builds one login input row: an icon beside a caller-supplied view, with a faint black line
 * underneath as an underline. A vertical stack holds the row above that line.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
   public class LoginEntry : ContentView
    {
        public LoginEntry(string icon, View entry)
         {
            Content = new StackLayout
            {
                Spacing = Device.OnPlatform(0, -8, 0),
                Children =
                    {
                        new StackLayout
                        {
                            // 15 units separate the icon from the entry.
                            Spacing = 15,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                                {
                                    new Image
                                    {
                                        // The icon string becomes the image source through an
                                        // implicit conversion.
                                        WidthRequest = 20,
                                        HeightRequest = 20,
                                        Opacity = 0.5,
                                        Source = icon,
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Center
                                    },
                                    entry,
                                }
                        },
                        new BoxView
                        {
                            Color = Color.Black,
                            Opacity = 0.5,
                            HeightRequest =Device.OnPlatform(1, 2, 0),
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        }
                    }
            };

        }
    }
}
