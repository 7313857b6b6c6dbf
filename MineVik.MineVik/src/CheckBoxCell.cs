/*
 * Builds a list row with a bold title bound to the item's Title beside a small check box bound to
 * its Selected value, and inverts the check box whenever the row is tapped.
 */
using Xamarin.Forms;

using MineVik.MobileShared.Views;
using CheckBox = MineVik.MobileShared.Views.CheckBox;


namespace MineVik.MineVik
{
    public class CheckBoxCell : ViewCell
    {
        #region Name Fields

        CheckBox checkbox;

        #endregion


        public CheckBoxCell()
        {
            Label TitleLbl = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            TitleLbl.SetBinding(Label.TextProperty, "Title");


            // The box is 15 by 15 and ignores input, so it only displays the state that the cell
            // sets.
            checkbox = new CheckBox
            {
                WidthRequest = 15.0,
                HeightRequest = 15.0,

                InputTransparent = true
            };
            // With no recognizers on the box, a touch over it goes to the row, and the change is
            // made in OnTapped.
            checkbox.GestureRecognizers.Clear();

            checkbox.SetBinding(CheckBox.IsSelectedProperty, "Selected");


            #region Add To Layout

            StackLayout holder = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 5, 10, 5),

                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    TitleLbl, checkbox
                }
            };

            #endregion

            View = holder;
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            // The box shows the inverted state, so a checked row becomes unchecked and an
            // unchecked row becomes checked.
            checkbox.IsSelected = !checkbox.IsSelected;
        }
    }
}
