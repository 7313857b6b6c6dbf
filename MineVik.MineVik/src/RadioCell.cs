/*
 * List row that shows a radio image next to a title, bound to the row item's IsSelected and Title
 * properties. The comment page's popups use it as their item template.
 */
using Xamarin.Forms;


namespace MineVik.MineVik
{
    public class RadioCell : ViewCell
    {
        public RadioCell()
        {
            var circleRadioButton = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // IsSelected goes through SelectableRadioToImageConverter, which maps true and false
            // to the selected and unselected images.
            circleRadioButton.SetBinding(Image.SourceProperty,
                                         new Binding("IsSelected",
                                                     converter: new SelectableRadioToImageConverter()));

            // Tail truncation keeps long titles on one line within the row.
            var titleLabel = new Label
            {
                FontSize = 16,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var selectableLayout = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                Spacing = 5,
                Children = {
                    circleRadioButton,
                    titleLabel
                },
                Orientation = StackOrientation.Horizontal
            };

            View = selectableLayout;
        }
    }
}
