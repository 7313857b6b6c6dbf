/*
 * Builds a read-only patient header: a status label above a two-column grid of caption and value
 * labels, all wrapped in a scroll view. Every value and most visibility flags come from bindings
 * by property name, resolved against whatever BindingContext this view inherits. The constructor
 * builds the tree once, and after that the display changes only through those bindings.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    public class PatientHeaderExtraContent : ContentView
    {
        /// <summary>
        /// The whole visual tree is built here, and Content is assigned only at the end of
        /// SetupLayout.
        /// </summary>
        public PatientHeaderExtraContent()
        {
            SetupLayout();
        }

        private void SetupLayout()
        {
            // This caption style is for column 0. It is grey and start-aligned at 12 points, so
            // captions read quieter than the values beside them.
            var headerStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = (double)12
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Color.Gray
                    },
                    new Setter {
                        Property = Label.HorizontalTextAlignmentProperty,
                        Value = TextAlignment.Start
                    }
                }
            };
            // This value style uses the same 12-point size, but bold and black, and is end-aligned
            // against the right edge of column 1. Vertical centering lines each value up with its
            // caption when the two labels in an Auto row have different heights.
            var dataStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = (double)12 
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    },
                    new Setter {
                        Property = Label.HorizontalTextAlignmentProperty,
                        Value = TextAlignment.End
                    },
                    new Setter {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    }
                }
            };

            // The grid has eight Auto rows, but only rows 1 to 7 get children, so row 0 has zero
            // content height. The two star columns of weight 1 each split the width in half.
            var grid = new Grid
            {
                RowSpacing = 8,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star) }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var labelStartDate = new Label { Text = MineVik.Resources.Strings.start_date, Style = headerStyle };
            var labelMonths = new Label { Text = MineVik.Resources.Strings.treat_months, Style = headerStyle };
            var labelDeband = new Label { Text = MineVik.Resources.Strings.deband_date, Style = headerStyle };
            // ShowDebandDate is bound straight to IsVisible with no converter, so the source
            // property must give a bool. debandText binds the same property so that caption and
            // value hide together.
            labelDeband.SetBinding(Label.IsVisibleProperty, "ShowDebandDate");
            var labelRecall = new Label { Text = MineVik.Resources.Strings.recall, Style = headerStyle };
            // Each optional row binds its caption and its value to the same source property
            // through NonEmptyStringBoolConverter. This keeps the pair showing or hiding as a
            // unit, and a change in one binding must be made in its twin.
            labelRecall.SetBinding(Label.IsVisibleProperty, "Recall", BindingMode.Default, new NonEmptyStringBoolConverter());
            var labelAppointmentType = new Label { Text = MineVik.Resources.Strings.lbl_recall_appt_type, Style = headerStyle };
            labelAppointmentType.SetBinding(Label.IsVisibleProperty, "RecallType", BindingMode.Default, new NonEmptyStringBoolConverter());
            var labelLocation = new Label { Text = MineVik.Resources.Strings.lbl_location, Style = headerStyle };
            labelLocation.SetBinding(Label.IsVisibleProperty, "Location", BindingMode.Default, new NonEmptyStringBoolConverter());
            var labelProvider = new Label { Text = MineVik.Resources.Strings.lbl_provider, Style = headerStyle };
            labelProvider.SetBinding(Label.IsVisibleProperty, "Provider", BindingMode.Default, new NonEmptyStringBoolConverter()); 
            // The value labels get only a style here; their text comes entirely from the bound
            // properties below.
            var startDateText = new Label { Style = dataStyle };
            startDateText.SetBinding(Label.TextProperty, "StartDate");
            var monthsText = new Label { Style = dataStyle };
            monthsText.SetBinding(Label.TextProperty, "TreatmentMonths");
            var debandText = new Label { Style = dataStyle };
            debandText.SetBinding(Label.TextProperty, "DebandDate");
            debandText.SetBinding(Label.IsVisibleProperty, "ShowDebandDate");
            var recallText = new Label { Style = dataStyle };
            recallText.SetBinding(Label.IsVisibleProperty, "Recall", BindingMode.Default, new NonEmptyStringBoolConverter());
            recallText.SetBinding(Label.TextProperty, "Recall");
            var recallTypeText = new Label { Style = dataStyle };
            recallTypeText.SetBinding(Label.IsVisibleProperty, "RecallType", BindingMode.Default, new NonEmptyStringBoolConverter());
            recallTypeText.SetBinding(Label.TextProperty, "RecallType");
            var locationText = new Label { Style = dataStyle };
            locationText.SetBinding(Label.IsVisibleProperty, "Location", BindingMode.Default, new NonEmptyStringBoolConverter());
            locationText.SetBinding(Label.TextProperty, "Location");
            var providerText = new Label { Style = dataStyle };
            providerText.SetBinding(Label.IsVisibleProperty, "Provider", BindingMode.Default, new NonEmptyStringBoolConverter());
            providerText.SetBinding(Label.TextProperty, "Provider");

            // Grid.Children.Add takes the view, then the column, then the row. For example,
            // (startDateText, 1, 1) places the start date value in the right column of row 1,
            // beside its caption at (0, 1).
            grid.Children.Add(labelStartDate, 0, 1);
            grid.Children.Add(startDateText, 1, 1);
            grid.Children.Add(labelMonths, 0, 2);
            grid.Children.Add(monthsText, 1, 2);
            grid.Children.Add(labelDeband, 0, 3);
            grid.Children.Add(debandText, 1, 3);

            // Rows 4 to 7 hold the recall, appointment type, location and provider pairs, in that
            // order.
            grid.Children.Add(labelRecall, 0,4);
            grid.Children.Add(recallText, 1, 4);
            grid.Children.Add(labelAppointmentType, 0, 5);
            grid.Children.Add(recallTypeText, 1, 5);
            grid.Children.Add(labelLocation, 0, 6);
            grid.Children.Add(locationText, 1, 6);
            grid.Children.Add(labelProvider, 0, 7);
            grid.Children.Add(providerText, 1, 7);

            // DMFieldsLicense controls the whole grid, and it also controls the status label. When
            // it is false, the stack shows neither part.
            grid.SetBinding(Grid.IsVisibleProperty, "DMFieldsLicense");

            // TailTruncation keeps a long status on one line, cutting it off with an ellipsis.
            var labelMemberStatus = new Label { 
                FontSize = 14, 
                FontAttributes = FontAttributes.Bold, 
                Margin = new Thickness(0, 0, 0, 0), 
                HorizontalTextAlignment = TextAlignment.Start, 
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The text and both colours come from the source, so StatusBackColor and
            // StatusForeColor must supply values that can be used as a Color.
            labelMemberStatus.SetBinding(Label.TextProperty, "Status");
            labelMemberStatus.SetBinding(Label.BackgroundColorProperty, "StatusBackColor");
            labelMemberStatus.SetBinding(Label.TextColorProperty, "StatusForeColor");
            labelMemberStatus.SetBinding(Label.IsVisibleProperty, "DMFieldsLicense");


            // The status label is stacked above the grid, with 10 units of space between them.
            var stackLayout = new StackLayout{
                Padding = 0,
                Spacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    labelMemberStatus,
                    grid
                }
            };


            // The ScrollView lets the header scroll when all eight rows are taller than the space
            // the parent gives it.
            Content = new ScrollView
            {
                Content = stackLayout,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}
