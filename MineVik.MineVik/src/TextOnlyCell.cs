/*
 * Binds one black 16-point label to the item's Title, padded 15 units at the sides and 10 at top
 * and bottom.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Row showing only the item's Title.
    /// </summary>
    public class TextOnlyCell : ViewCell
    {
        public TextOnlyCell()
        {
            var title = new Label { FontSize = 16, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "Title");
            View = new StackLayout { Padding = new Thickness(15, 10), Children = { title } };
        }
    }
}
