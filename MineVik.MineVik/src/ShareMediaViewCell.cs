/*
 * Builds one row per shared file. The bound Title passes through FilePathToFilenameConverter so
 * that only the file name shows, and a long name is cut in the middle. The check box mirrors
 * IsSelected.
 */
using Xamarin.Forms;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
    /// <summary>
    /// Shared file row: its file name and a check box showing whether it will be uploaded.
    /// </summary>
    public class ShareMediaViewCell : ViewCell
    {
        public ShareMediaViewCell()
        {
            var name = new Label { FontSize = 16, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.MiddleTruncation };
            name.SetBinding(Label.TextProperty, new Binding("Title", converter: new FilePathToFilenameConverter()));
            // InputTransparent makes the box display-only, so taps go to the cell instead.
            var check = new CheckBox { InputTransparent = true, VerticalOptions = LayoutOptions.Center };
            check.SetBinding(CheckBox.IsSelectedProperty, "IsSelected");
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 10),
                Children = { name, check }
            };
        }
    }
}
