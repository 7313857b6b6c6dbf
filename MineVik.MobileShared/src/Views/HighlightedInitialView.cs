/*
 * Shows a short text centered over a filled circle in a 35 by 35 view. The four bindable
 * properties are bound into an inner circle and label, with this view as their binding context, so
 * setting a property on this view updates the matching child. Both children sit in one
 * AbsoluteLayout and each fills the whole area, with the label drawn over the circle.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class HighlightedInitialView : ContentView
    {
        /// <summary>
        /// Background circle whose fill and outline follow HighlightColor and StrokeColor through
        /// the bindings made in the constructor.
        /// </summary>
        private ShapeView _high_light;
        private Label _initials;

        /// <summary>
        /// Defaults to an empty string, so the label shows nothing until Text is set.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
           propertyName: "Text",
           returnType: typeof(string),
           declaringType: typeof(HighlightedInitialView),
           defaultValue: string.Empty);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
          propertyName: "StrokeColor",
   returnType: typeof(Color),
         declaringType: typeof(HighlightedInitialView),
       defaultValue: Color.Black);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
        propertyName: "TextColor",
   returnType: typeof(Color),
  declaringType: typeof(HighlightedInitialView),
 defaultValue: Color.Black);

        public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(
       propertyName: "HighlightColor",
     returnType: typeof(Color),
  declaringType: typeof(HighlightedInitialView),
     defaultValue: Color.Black);

        public HighlightedInitialView()
        {
            // StrokeColor, WidthRequest and HeightRequest are read once here, before any caller
            // can set them, so they hold their default values; Aqua lasts only until the
            // HighlightColor binding below applies.
            _high_light = new ShapeView()
            {
                ShapeType = ShapeType.Circle,
                Color = Color.Aqua,
                StrokeWidth = 1,
                StrokeColor = StrokeColor,
                WidthRequest = WidthRequest,
                HeightRequest = HeightRequest
            };

            // With this view as the context, the binding paths resolve against its own properties;
            // for example, setting HighlightColor to Red recolors the circle.
            _high_light.BindingContext = this;
            _high_light.SetBinding(BoxView.ColorProperty, "HighlightColor");
            _high_light.SetBinding(ShapeView.StrokeColorProperty, nameof(StrokeColor));

            _initials = new Label()
            {
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Same pattern as the circle: Text and TextColor on this view drive the label's text
            // and color.
            _initials.BindingContext = this;
            _initials.SetBinding(Label.TextProperty, nameof(Text));
            _initials.SetBinding(Label.TextColorProperty, nameof(TextColor));

            // Width and height requests and their minimums are all fixed at 35, so the initials
            // keep a constant size.
            var layout = new AbsoluteLayout() 
            { 
                WidthRequest = 35, 
                MinimumWidthRequest=35,
                HeightRequest = 35,
                MinimumHeightRequest = 35
            };
            // Rectangle(0, 0, 1, 1) with AbsoluteLayoutFlags.All is proportional, so each child
            // covers the full layout.
            layout.Children.Add(_high_light, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Added after the circle, so the label is drawn on top of it.
            layout.Children.Add(_initials, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = layout;
        }

        /// <summary>
        /// These wrappers store values through the bindable properties, which is what lets the
        /// child bindings see each change.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(HighlightedInitialView.TextProperty); }
            set { SetValue(HighlightedInitialView.TextProperty, value); }
        }

        public Color StrokeColor
        {
            get { return (Color)GetValue(HighlightedInitialView.StrokeColorProperty); }
            set { SetValue(HighlightedInitialView.StrokeColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(HighlightedInitialView.TextColorProperty); }
            set { SetValue(HighlightedInitialView.TextColorProperty, value); }
        }

        public Color HighlightColor
        {
            get { return (Color)GetValue(HighlightedInitialView.HighlightColorProperty); }
            set { SetValue(HighlightedInitialView.HighlightColorProperty, value); }
        }
    }
}
