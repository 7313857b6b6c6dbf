using MineVik.MobileShared.Converters;
using Xamarin.Forms;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
    /// <summary>
    /// Presentation row: thumbnail, title and, for shareable items, a check box bound to IsShared
    /// (the list form of the media grid's check box).
    /// </summary>
    public class AquariumCell : ViewCell
    {
        public AquariumCell() : this(ShareBox())
        {
        }

        /// <summary>
        /// The row with the given view at its end.
        /// </summary>
        protected AquariumCell(View end)
        {
            var image = new Image { WidthRequest = 69, HeightRequest = 48, VerticalOptions = LayoutOptions.Center };
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource", converter: new ByteToImageFieldConverter("aquarium_no_thumbnail.png")));

            var title = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            title.SetBinding(Label.TextProperty, "Title");

            View = new StackLayout
            {
                Padding = new Thickness(15, 5, 10, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                Children = { image, title, end }
            };
        }

        static View ShareBox()
        {
            var share = new CheckBox { WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center };
            share.SetBinding(CheckBox.IsSelectedProperty, "IsShared", BindingMode.TwoWay);
            share.SetBinding(VisualElement.IsVisibleProperty, new Binding("Status", converter: new AquariumPresentationStatusConverter()));
            return share;
        }
    }
}
