/*
 * Builds one list row in code, with no markup, and sets no values itself: the image and both
 * labels get their content only through bindings, so each row shows whichever item the list
 * assigns as its binding context. The constructor creates and binds the controls, stacks the two
 * labels vertically, then places that stack beside the image in a horizontal row.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
namespace MineVik.MineVik
{
    /// <summary>
    /// List cell for a patient referral: a round 48x48 thumbnail beside a bold name and a smaller
    /// grey description, bound to ThumbImageInfo, Name and Description.
    /// </summary>
    internal class PatientReferralDetailCell : ViewCell
    {
        /// <summary>
        /// The layout is built once per cell, and later changes of binding context need no code
        /// here.
        /// </summary>
        public PatientReferralDetailCell()
        {
            var image = new CircleImage()
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex (Colors.prof_image_border_color),
                BorderThickness = 1,
                WidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The converter turns the bound ThumbImageInfo value into an image source;
            // Image.Source is bound directly because CircleImage derives from Image.
            image.SetBinding(Image.SourceProperty, new Binding("ThumbImageInfo", converter: new EntityTypeByteToImageFieldConverter()));

            var name = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Binding paths are plain strings, so renaming the bound property leaves the label
            // empty without any compile error.
            name.SetBinding(Label.TextProperty, "Name");

            var description = new Label
            {
                FontSize = 12,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            description.SetBinding(Label.TextProperty, "Description");

            // The negative spacing pulls the description 3 units up toward the name, so the two
            // lines sit close together.
            var textStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Spacing = -3,
                Children = { 
                    name, 
                    description
                }
            };

            // With 5 units of padding above and below, the 48-unit image alone makes the row at
            // least 58 units tall.
            var stack = new StackLayout
            {
                Padding = new Thickness(15, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children = { 
                    image,
                    textStack
                }
            };

            // Until View is assigned, the cell has no content to display.
            View = stack;
        }
    }
}
