using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Entity row of the recent searches, marked with a history icon.
    /// </summary>
    internal class RecentEntityCell : EntityCell
    {
        public RecentEntityCell()
        {
            ((StackLayout)View).Children.Add(new Image { Source = "ic_history.png", WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand });
        }
    }

    /// <summary>
    /// Entity row with description of the recent searches, marked with a history icon.
    /// </summary>
    internal class RecentEntityDetailCell : EntityDetailCell
    {
        public RecentEntityDetailCell()
        {
            ((StackLayout)View).Children.Add(new Image { Source = "ic_history.png", WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand });
        }
    }
}
