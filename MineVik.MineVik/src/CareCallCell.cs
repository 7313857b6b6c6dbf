/*
 * Builds a list row for a care call from a binding context that supplies ThumbImage, IndexName,
 * CareCallDate and AssignedEmployeeName. The thumbnail is bound through a converter that is given
 * a default profile image name, and the three text lines stack beside it.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using MineVik.MobileShared.Converters;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Care-call row: the patient's round thumbnail, name, call date and assigned employee.
    /// </summary>
    public class CareCallCell : ViewCell
    {
        public CareCallCell()
        {
            var image = new CircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex(MineVik.Resources.Colors.prof_image_border_color),
                BorderThickness = 1,
                WidthRequest = 48,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, new Binding("ThumbImage", converter: new ByteToImageFieldConverter("profile_default.png")));

            var name = new Label { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "IndexName");
            var date = new Label { FontSize = 12, TextColor = Color.Gray };
            // The format {0:d} applies the current culture's short date pattern, so the time of
            // day is not shown.
            date.SetBinding(Label.TextProperty, new Binding("CareCallDate", stringFormat: "{0:d}"));
            var employee = new Label { FontSize = 12, TextColor = Color.Gray };
            employee.SetBinding(Label.TextProperty, "AssignedEmployeeName");

            // The inner stack's Spacing of -3 pulls the name, date and employee lines slightly
            // into each other's line boxes, keeping the three lines close together beside the
            // 48-unit thumbnail.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 5, 10, 5),
                Spacing = 10,
                Children =
                {
                    image,
                    new StackLayout { Spacing = -3, VerticalOptions = LayoutOptions.Center, Children = { name, date, employee } }
                }
            };
        }
    }
}
