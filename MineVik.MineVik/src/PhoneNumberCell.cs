/*
 * Lays out one phone number row on a single line, bound to the item's PhoneEntityName, PhoneNumber
 * and PhoneType.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Phone number row of a care call: whose number it is, the number and its type.
    /// </summary>
    public class PhoneNumberCell : ViewCell
    {
        public PhoneNumberCell()
        {
            // The name takes the width left over and is cut at its end, so the number and its
            // smaller gray type stay whole.
            var name = new Label { FontSize = 14, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            name.SetBinding(Label.TextProperty, "PhoneEntityName");
            var number = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            number.SetBinding(Label.TextProperty, "PhoneNumber");
            var type = new Label { FontSize = 12, TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center };
            type.SetBinding(Label.TextProperty, "PhoneType");
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 0, 10, 0), Spacing = 10, Children = { name, number, type } };
        }
    }
}
