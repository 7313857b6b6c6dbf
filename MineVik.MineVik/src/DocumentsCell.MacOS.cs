/*
 * Builds a document row with a 48x48 file-type icon beside the bold document name, both bound to
 * the cell's BindingContext item.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DocumentsCell : ViewCell
    {
        public DocumentsCell()
        {
            var fileImage = new Image();
            fileImage.HeightRequest = 48;
            fileImage.WidthRequest = 48;
            fileImage.HorizontalOptions = LayoutOptions.Center;
            fileImage.VerticalOptions = LayoutOptions.Center;
            // The icon is produced from the item's TypeExtension by the converter, not read from
            // stored image data.
            fileImage.SetBinding(Image.SourceProperty, new Binding("TypeExtension", BindingMode.Default, new FileTypeToImageSourceConverter()));

            var name = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.Black };
            name.VerticalOptions = LayoutOptions.Center;
            // FillAndExpand gives the name all the width left after the icon, the 10-unit spacing
            // and the padding.
            name.HorizontalOptions = LayoutOptions.FillAndExpand;
            name.SetBinding(Label.TextProperty, "Name");

            var layout = new StackLayout { Spacing = 10 };
            layout.Padding = new Thickness(15, 5, 10, 5);
            layout.Orientation = StackOrientation.Horizontal;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(fileImage);
            layout.Children.Add(name);

            View = layout;
        }
    }
}
