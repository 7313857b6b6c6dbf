/*
 * Shows the privacy policy in a WebView wrapped by the page's ActivityIndicator, which is set busy
 * when each navigation starts and idle when it ends. The parameterless constructor leaves out the
 * header. Passing true adds a coloured bar with a close button that pops the modal stack, so the
 * header only fits a page shown modally.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core;
using MineVik.Data.Ocean;
using MineVik.Data;
using MineVik.Utility;
using MineVik.MobileShared;

namespace MineVik.MineVik.Views.Settings
{
    public class PrivacyPolicyPage : BaseContentPage
    {
        /// <summary>
        /// Defaults to no custom header.
        /// </summary>
        public PrivacyPolicyPage() : this(false)
        {
            
        }

        public PrivacyPolicyPage(bool header)
        {
            Title = Strings.privacy_policy;

            string url = "https://www.privacy.example/privacy-policy/default.aspx";
            WebView wv_Browse = new WebView()
            {
                Source = url,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Navigating fires before each load and Navigated after it, so following a link inside
            // the page shows the loading indicator again.
            wv_Browse.Navigating += Navigating;
            wv_Browse.Navigated += Navigated;

            // Zero spacing keeps the navbar and the web view touching.
            StackLayout stack = new StackLayout { Spacing = 00 };
            if (header)
                stack.Children.Add(BuildNavbar());
            stack.Children.Add(wv_Browse);

            // The wrapper holds the stack and itself becomes the page content, so the indicator
            // can overlay the web view.
            ActivityIndicator.Content = stack;
            ActivityIndicator.Message = Strings.ai_loading;
            Content = ActivityIndicator;

        }

        public View BuildNavbar()
        {
            AbsoluteLayout navbar = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            // OnPlatform takes iOS, Android and Windows Phone values in that order: 40, 50 and 0.
            ViewButton btn_back = new ViewButton
            {
                ShapeType = ShapeType.RoundedRectangle,
                BackgroundColor = Color.FromHex(Colors.primary),
                StrokeWidth = 0F,
                WidthRequest = Device.OnPlatform<int>(40, 50, 0),
                MinimumWidthRequest = Device.OnPlatform<int>(40, 50, 0),
                HeightRequest = Device.OnPlatform<int>(40, 50, 0),
                MinimumHeightRequest = Device.OnPlatform<int>(40, 50, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                View = new CrossIcon { LineWidth = 3, LineHeight = 24, IconColor = Color.White },
            };

            // Pops a modal page, so this only has an effect when the page was pushed modally; the
            // returned task is not awaited.
            btn_back.Clicked += (sender, e) => Navigation.PopModalAsync();


            Label title = new Label
            {
                Text = Strings.privacy_policy,
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(55, 0, 0, 0)
            };

            // Proportional bounds (0,0,1,1) with all flags give each child the whole navbar, so
            // they overlap and the title's 55-unit left margin keeps its text to the right of the
            // button.
            navbar.Children.Add(btn_back, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            navbar.Children.Add(title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            return navbar;
        }

        void Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Hides the loading indicator once the page has finished loading.
            ActivityIndicator.IsBusy = false;
        }

        void Navigating(object sender, WebNavigatingEventArgs e)
        {
            ActivityIndicator.IsBusy = true;
        }
    }
}
