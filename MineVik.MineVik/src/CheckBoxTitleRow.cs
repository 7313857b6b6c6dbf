/*
 * Keeps the IsSelected bindable property and the inner box's IsSelected in step in both
 * directions. Setting the property pushes the value into the box, and a change made in the box is
 * written back into the property, which binds two-way to its source.
 */
using Xamarin.Forms;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
    /// <summary>
    /// A title with a check box beside it; IsSelected follows the box and binds two-way.
    /// </summary>
    public class CheckBoxTitleRow : ContentView
    {
        /// <summary>
        /// A bindable property raises propertyChanged only when the value actually differs, so the
        /// round trip through the box's PropertyChanged handler ends after one pass.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create("IsSelected", typeof(bool), typeof(CheckBoxTitleRow), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBoxTitleRow)b).check.IsSelected = (bool)n);

        readonly Label title = new Label { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly CheckBox check = new CheckBox { VerticalOptions = LayoutOptions.Center };

        public string Text
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public CheckBoxTitleRow()
        {
            check.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsSelected")
                    IsSelected = check.IsSelected;
            };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, check } };
        }
    }
}
