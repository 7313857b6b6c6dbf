/*
 * Shows four caption and value pairs (starts in the last twelve months, starts all time, payments,
 * charges) as a two-column grid. The values are bound to properties of whatever BindingContext the
 * view receives. The constructor builds the whole layout once, and nothing here changes it
 * afterwards.
 */
using Xamarin.Forms;
namespace MineVik.MineVik
{
	public class DoctorHeaderExtraContent : ContentView
    {
        public DoctorHeaderExtraContent()
        {
            // The layout is built before any BindingContext exists. The bindings created here
            // resolve later, when a context is assigned or inherited from a parent.
            SetupLayout();
        }
        private void SetupLayout()
        {
            // Captions are gray, 12-point text placed at the start of the left column.
            Style labelHeaderStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = 12 },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Gray },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand }
                }
            };

            // Values are bold black 12-point text, aligned to the end both as a view and as text,
            // so they sit against the right edge of their column.
            Style labelValueStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
                    new Setter { Property = Label.FontSizeProperty, Value = 12 },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            // Caption text comes from the resource strings, so it follows the app's localized
            // resources rather than fixed literals.
            var labelStartsLastTwelveMos = new Label { Text = global::MineVik.MineVik.Resources.Strings.starts_last_twlve_mos, Style = labelHeaderStyle };
            var labelStartsAllTime = new Label { Text = global::MineVik.MineVik.Resources.Strings.starts_all_time, Style = labelHeaderStyle };
            var labelPayments = new Label { Text = global::MineVik.MineVik.Resources.Strings.payments, Style = labelHeaderStyle };
            var labelCharges = new Label { Text = global::MineVik.MineVik.Resources.Strings.charges, Style = labelHeaderStyle };
            var labelStartsLastTwelveMosValue = new Label { Style = labelValueStyle };
            // The binding path is a plain string, so a misspelled or renamed property is not
            // caught at compile time and leaves the label blank.
            labelStartsLastTwelveMosValue.SetBinding(Label.TextProperty, "StartLastMonths");
            var labelStartsAllTimeValue = new Label { Style = labelValueStyle };
            labelStartsAllTimeValue.SetBinding(Label.TextProperty, "StartAllTime");
            var labelPaymentsValue = new Label { Style = labelValueStyle };
            labelPaymentsValue.SetBinding(Label.TextProperty, "Payments");
            var labelChargesValue = new Label { Style = labelValueStyle };
            labelChargesValue.SetBinding(Label.TextProperty, "Charges");
            // The two star columns split the width equally, for example 150 and 150 on a 300-wide
            // header. The auto rows size to their labels, and the grid adds 15 units of padding at
            // the top.
            var mainGrid = new Grid
            {
                RowSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 15, 0, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Children.Add takes the column first and the row second, so each caption goes to
            // column 0 and its value to column 1 of the same row.
            mainGrid.Children.Add(labelStartsLastTwelveMos, 0, 0);
            mainGrid.Children.Add(labelStartsLastTwelveMosValue, 1, 0);
            mainGrid.Children.Add(labelStartsAllTime, 0, 1);
            mainGrid.Children.Add(labelStartsAllTimeValue, 1, 1);
            mainGrid.Children.Add(labelPayments, 0, 2);
            mainGrid.Children.Add(labelPaymentsValue, 1, 2);
            mainGrid.Children.Add(labelCharges, 0, 3);
            mainGrid.Children.Add(labelChargesValue, 1, 3);

            // Setting Content to the grid makes it the only child this view renders.
            Content = mainGrid;
        }

    }
}
