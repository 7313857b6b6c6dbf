/*
 * Builds a card-style list cell from bindings alone: a 10-unit colour strip on the left, then a
 * horizontal row with a left stack and a right-aligned stack. The left stack shows DateStr,
 * ProviderName and TemplateName, and the right stack shows TimeStr, MinsStr and ChairName. The
 * bound item must expose properties with exactly these names. A misspelled or missing name is not
 * an error in Xamarin.Forms; that view just keeps its default value.
 */
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewTemplates
{
    public class OpenReservationCell : ViewCell
    {
        public OpenReservationCell()
        {
            // Fixed at 10 wide and filling vertically, so the strip stretches to the row height
            // set by the content beside it.
            BoxView colorstrip = new BoxView
            {
                WidthRequest = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };
            colorstrip.SetBinding(BoxView.ColorProperty, "BackColor");

            Label lbl_reservation = new Label
            {
                FontSize = 22,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            lbl_reservation.SetBinding(Label.TextProperty, "DateStr");

            Label lbl_provider = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            lbl_provider.SetBinding(Label.TextProperty, "ProviderName");
            // ProviderVis must be a bool; when it is false the provider line is hidden and the
            // other lines close up.
            lbl_provider.SetBinding(Label.IsVisibleProperty, "ProviderVis");

            Label lbl_type = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            lbl_type.SetBinding(Label.TextProperty, "TemplateName");

            // FillAndExpand takes all spare width, which pushes stack_right against the right
            // edge.
            StackLayout stack_left = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lbl_reservation, lbl_provider, lbl_type }
            };

            Label lbl_time = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            lbl_time.SetBinding(Label.TextProperty, "TimeStr");

            Label lbl_duration = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            lbl_duration.SetBinding(Label.TextProperty, "MinsStr");

            Label lbl_chair = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            lbl_chair.SetBinding(Label.TextProperty, "ChairName");

            // The negative spacing draws time, minutes and chair closer together than the default
            // gap.
            StackLayout stack_right = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.End,
                Spacing = -3,
                Children = { lbl_time, lbl_duration, lbl_chair }
            };

            StackLayout stack_complete = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { stack_left, stack_right }
            };

            // The Auto column takes the strip's 10 units, the star column gets the rest, and the
            // single Auto row sizes to the taller child.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },

                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            // Arguments are column then row: the strip goes in column 0 and the content in column
            // 1.
            grid.Children.Add(colorstrip, 0, 0);
            grid.Children.Add(stack_complete, 1, 0);

            // With zero padding and corner radius the strip sits flush with the card's edge, while
            // the 5-unit margin separates neighbouring cells.
            Card cell = new Card
            {
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                CornerRadius = 0,
                Content = grid
            };
            // Assigning View makes the card the cell's visible content.
            View = cell;

        }
    }
}
