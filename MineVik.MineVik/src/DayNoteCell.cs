/*
 * Builds a padded note row with a small gray, right-aligned time above a bold description, both
 * bound to the list item set as the cell's BindingContext.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    internal class DayNoteCell : ViewCell
    {
        public DayNoteCell()
        {
            var description = new Label { FontSize = 17, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            description.VerticalOptions = LayoutOptions.Center;
            description.SetBinding(Label.TextProperty, "Text");

            var time = new Label
            {
                FontSize = 10,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            time.VerticalOptions = LayoutOptions.Center;
            time.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The "." path binds to the whole item instead of one property, so the converter
            // receives the complete note object and derives the time text from it.
            time.SetBinding(Label.TextProperty, new Binding(".", BindingMode.Default, new DayNoteTimeExtractConverter()));

            var layout = new StackLayout();
            layout.Padding = new Thickness(15, 5, 15, 5);
            layout.Children.Add(time);
            layout.Children.Add(description);

            View = layout;
        }
    }
}
