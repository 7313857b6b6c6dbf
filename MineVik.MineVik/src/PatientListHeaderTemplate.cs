/*
 * Defines a 30-unit-high header cell for a grouped patient list. It shows the group's Key in bold
 * gray text above a 2-unit separator line, on a white background.
 */
using MineVik.DataModel.Core;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class PatientListHeaderTemplate : ViewCell
    {
        public PatientListHeaderTemplate()
        {
            Height = 30;

            var label = new Label
            {
                TextColor = Color.Gray,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            // Key is the property a grouping exposes for its heading, so the header's
            // BindingContext must provide it.
            label.SetBinding(Label.TextProperty, "Key");

            var separator = new BoxView
            {
                Color = Color.FromHex(Resources.Colors.separator_color),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(15, 6, 15, 6),
                Spacing = 0,
                BackgroundColor = Color.White,
                Children = {label, separator},
            };


            View = layout;
        }
    }
}
