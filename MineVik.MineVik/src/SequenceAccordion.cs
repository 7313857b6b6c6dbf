/*
 * Shows one section header row: a radio image bound to IsSelected on the binding context, the
 * title, and an arrow. Title is a bindable property whose change handler copies each new value
 * into the label. View is a plain property that is not bound. Only the arrow has a tap handler, so
 * tapping the title or the radio does nothing.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Header of a fold-out section: the bound title and an arrow; tapping the arrow shows or hides
    /// View, the section's content.
    /// </summary>
    public class SequenceAccordion : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(SequenceAccordion), string.Empty,
            propertyChanged: (b, o, n) => ((SequenceAccordion)b).title.Text = (string)n);

        readonly Label title = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Starts pointing down; each tap sets it to match the View's new visibility.
        /// </summary>
        readonly Image arrow = new Image { Source = "arrow_down.png", WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public View View { get; set; }

        public SequenceAccordion()
        {
            var radio = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            radio.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new SelectableRadioToImageConverter()));
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // A tap before View is assigned is ignored and leaves the arrow as it is.
                if (View == null)
                    return;
                // This only flips the current state, so View's initial IsVisible decides whether
                // the first tap opens or closes it.
                View.IsVisible = !View.IsVisible;
                arrow.Source = View.IsVisible ? "arrow_up.png" : "arrow_down.png";
            };
            arrow.GestureRecognizers.Add(tap);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children = { radio, title, arrow }
            };
        }
    }
}
