/*
 * Builds a tappable card that shows a billing party's balance figures: a gray title sits above a
 * two-column grid of captions and value labels for total due, current due, past due and account
 * balance. The value labels get their text only from bindings, so the figures come from the
 * binding context the card inherits from its host page, not from the stored entity id. Tapping
 * anywhere in the card's row opens the balance summary page for that entity as a billing entity.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using DataModel = MineVik.DataModel;

namespace MineVik.MineVik
{
    public class BillingPartyBalanceSummaryCard : ContentView
    {
		BaseContentPage _page;
        /// <summary>
        /// Read only when the card is tapped, where it becomes the first navigation argument.
        /// </summary>
        string _entity_id;

        /// <summary>
        /// The fields are assigned before SetupLayout runs, and the layout is built once here;
        /// nothing later rebuilds it.
        /// </summary>
        public BillingPartyBalanceSummaryCard(string entity_id, BaseContentPage page)
        {
            _entity_id = entity_id;
			_page = page;
            SetupLayout();
        }

        void SetupLayout()
        {
            //Styles
            Style headerLabelStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = 14 },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Gray },
                    new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                }
            };
            // Shared by all four value labels. The style carries no text colour, so each value
            // label sets its own: black for totals and balance, green for current due, red for
            // past due.
            Style valueLabelStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
                    new Setter { Property = Label.FontSizeProperty, Value = 14 },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = LayoutOptions.End },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = LayoutOptions.Center },
                }
            };

            //TotalDue
            Label lblTotalDue = new Label
            {
                Text = MineVik.Resources.Strings.total_due,
                Style = headerLabelStyle,
            };
            Label lblTotalDueValue = new Label
            {
                TextColor = Color.Black,
                Style = valueLabelStyle,
            };
            // The path is resolved by name against the inherited BindingContext; on the profile
            // page that is the billing party view model, and a property it lacks leaves the label
            // without text.
            lblTotalDueValue.SetBinding(Label.TextProperty, "TotalDue");

            //TotalCurDue
            Label lblTotalCurDue = new Label
            {
                Text = MineVik.Resources.Strings.total_cur_due,
                Style = headerLabelStyle,
            };
            Label lblTotalCurDueValue = new Label
            {
                TextColor = Color.Green,
                Style = valueLabelStyle,
            };
            lblTotalCurDueValue.SetBinding(Label.TextProperty, "TotalCurDue");

            //TotalPastDue
            Label lblTotalPastDue = new Label
            {
                Text = MineVik.Resources.Strings.total_past_due,
                Style = headerLabelStyle,
            };
            Label lblTotalPastDueValue = new Label
            {
                TextColor = Color.Red,
                Style = valueLabelStyle,
            };
            lblTotalPastDueValue.SetBinding(Label.TextProperty, "TotalPastDue");

            //AccountBalance
            Label lblTAccountBalance = new Label
            {
                Text = MineVik.Resources.Strings.balsum_account_balance,
                Style = headerLabelStyle,
            };
            Label lblTAccountBalanceValue = new Label
            {
                TextColor = Color.Black,
                Style = valueLabelStyle,
            };
            lblTAccountBalanceValue.SetBinding(Label.TextProperty, "AccountBalance");

            // The two star columns split the width left after the 10-unit left margin in half (for
            // example 300 becomes 145 and 145). Each Auto row is as tall as its taller label.
            Grid grid = new Grid
            {
                Margin = new Thickness(10, 0, 0, 0),
                RowSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto },                        
                    new RowDefinition { Height = GridLength.Auto },                        
                    new RowDefinition { Height = GridLength.Auto },                        
                    new RowDefinition { Height = GridLength.Auto },   
                },

                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },   
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 
                },
            };
            // Grid.Children.Add takes the column before the row, so captions land in column 0 and
            // values in column 1 of the same row.
            grid.Children.Add(lblTotalDue, 0, 0);
            grid.Children.Add(lblTotalDueValue, 1, 0);

            grid.Children.Add(lblTotalCurDue, 0, 1);
            grid.Children.Add(lblTotalCurDueValue, 1, 1);

            grid.Children.Add(lblTotalPastDue, 0, 2);
            grid.Children.Add(lblTotalPastDueValue, 1, 2);

            grid.Children.Add(lblTAccountBalance, 0, 3);
            grid.Children.Add(lblTAccountBalanceValue, 1, 3);

            Label lblTitle = new Label
            {
                Text = MineVik.Resources.Strings.ch_balance_summary,
                FontSize = 16,
                TextColor = Color.Gray,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold
            };            

            // Device.OnPlatform picks values for iOS, Android and Windows Phone in that order, so
            // the bottom padding is 10 on iOS, 20 on Android and 0 otherwise.
            StackLayout stackLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 15, Device.OnPlatform(10,20,0)),
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { 
                    lblTitle,
                    grid,
                }
            };

            // This image is only a visual cue; the tap is handled by the enclosing stack, not by
            // the image.
            Image arrow = new Image
            {
                Source = "profile_option.png",
                Opacity = 0.5,
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // A horizontal stack puts the text block and the arrow side by side, and its 15-unit
            // right padding keeps the arrow off the card's edge.
            StackLayout outerStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 15, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    stackLayout,
                    arrow,
                }
            };
            // The recognizer is on the outer stack, so a tap on the title, the figures or the
            // arrow all run Work.
            outerStack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(Work) });

            Content = new Card()
            {
                CornerRadius = 0,
                Content = outerStack,
            };
        }

		/// <summary>
		/// The argument array holds the entity id followed by the Billing entity type, and that
		/// order is what NavigateToPage receives for BalanceSummaryPage.
		/// </summary>
		void Work()
		{
            BaseContentPage.NavigateToPage(Navigation, typeof(BalanceSummaryPage), 
                new object[]{ _entity_id, DataModel.Core.enumEntityType.Billing });
		}
    }
}
