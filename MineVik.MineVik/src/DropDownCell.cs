/*
 * Builds a list row with one end-truncated label bound to the item's Title. A data trigger
 * restyles the label while the item's Selected value equals true.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Option row of a drop-down list; the selected option shows bold in the primary colour.
    /// </summary>
    public class DropDownCell : ViewCell
    {
        public DropDownCell()
        {
            var title = new Label { FontSize = 16, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, "Title");
            // The trigger's setters apply only while Selected is true. When it turns false, the
            // label returns to the plain black, non-bold style set above.
            title.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = true,
                Setters =
                {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(MineVik.Resources.Colors.primary) }
                }
            });
            View = new StackLayout { Padding = new Thickness(10, 0), Children = { title } };
        }
    }
}
