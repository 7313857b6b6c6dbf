/*
 * Builds a position picker popup with a bold title, a 3 x 3 grid of unlabeled coloured buttons
 * (one per ScreenPosition), and a labelled button for ScreenPosition.Off below the grid.
 * PositionButton creates every button: it darkens the one equal to the position passed to the
 * constructor and wires its tap to SelectedPosition. The popup never moves its own highlight after
 * a tap, so whatever happens next is up to the subscriber. Title writes straight through to the
 * label and can be set at any time after construction.
 */
using System;
using MineVik.DataModel;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Picks a screen position from a 3 x 3 grid of buttons plus an "off" choice; the current one is
    /// highlighted and a tap raises SelectedPosition with the chosen ScreenPosition.
    /// </summary>
    public class ScreenPositionChooserPopup : BasePopup
    {
        readonly Label title;

        /// <summary>
        /// Raised with ContentEventArgs whose Content is the boxed ScreenPosition of the tapped
        /// button; a tap with no handler attached does nothing.
        /// </summary>
        public event EventHandler<ContentEventArgs> SelectedPosition;

        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public ScreenPositionChooserPopup(ScreenPosition current)
        {
            BackgroundColor = Color.White;
            title = new Label { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };

            var grid = new Grid { RowSpacing = 5, ColumnSpacing = 5, HeightRequest = 180 };
            // Row and column of each position; the enum values are not in grid order.
            var cells = new[,] {
                { ScreenPosition.TopLeft, ScreenPosition.TopCenter, ScreenPosition.TopRight },
                { ScreenPosition.CenterLeft, ScreenPosition.Center, ScreenPosition.CenterRight },
                { ScreenPosition.BottomLeft, ScreenPosition.BottomCenter, ScreenPosition.BottomRight } };
            // Grid.Children.Add takes the column before the row, so cells[row, col] lands at
            // column col and row row; for example cells[0, 2], TopRight, goes to column 2, row 0.
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                    grid.Children.Add(PositionButton(cells[row, col], string.Empty, current), col, row);

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10,
                Children = { title, grid, PositionButton(ScreenPosition.Off, MineVik.Resources.Strings.radio_disabled, current) }
            };
        }

        /// <summary>
        /// The grid cells pass empty text and only Off gets the localized label; the highlight
        /// colour is chosen once, when the button is created.
        /// </summary>
        Button PositionButton(ScreenPosition position, string text, ScreenPosition current)
        {
            var button = new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(position == current ? MineVik.Resources.Colors.aquarium_primary_dark : MineVik.Resources.Colors.aquarium_primary)
            };
            // The lambda captures this call's position, so each button reports its own value.
            button.Clicked += (sender, e) =>
            {
                if (SelectedPosition != null)
                    SelectedPosition(this, new ContentEventArgs { Content = position });
            };
            return button;
        }
    }
}
