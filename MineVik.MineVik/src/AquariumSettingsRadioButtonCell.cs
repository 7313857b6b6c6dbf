using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Library row of the aquarium settings table: a radio image and a title. The page sets
    /// IsSelected itself, so the cell needs no binding context.
    /// </summary>
    public class AquariumSettingsRadioButtonCell : ViewCell
    {
        readonly Image radio;
        readonly Label title;
        bool is_selected;

        public string ID { get; set; }

        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public bool IsSelected
        {
            get { return is_selected; }
            set
            {
                is_selected = value;
                radio.Source = value ? "radio_selected_aquarium.png" : "radio_unselected.png";
            }
        }

        public AquariumSettingsRadioButtonCell()
        {
            radio = new Image { WidthRequest = 20, HeightRequest = 20, Source = "radio_unselected.png", VerticalOptions = LayoutOptions.Center };
            title = new Label { FontSize = 18, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 10, 15, 10),
                Spacing = 10,
                Children = { radio, title }
            };
        }
    }
}
