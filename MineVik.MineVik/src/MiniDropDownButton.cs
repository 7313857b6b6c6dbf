/*
 * Builds a compact tappable drop-down style button. A rounded ShapeView fills the whole layout,
 * and a horizontal stack holding a truncating label and an arrow image sits on top of it. Six
 * bindable properties each pass their new value to one child view through a static change
 * callback, so styling set on the outer control reaches its children. A tap anywhere on the layout
 * raises Clicked with null event data. The child views are built in the constructor and kept in
 * fields for the callbacks to reach.
 */
using System;
using System.Linq;

using MineVik.MobileShared.Views;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class MiniDropDownButton : AbsoluteLayout
    {
        /// <summary>
        /// The default of 5 is copied into the ShapeView by the constructor; later changes reach it
        /// through BorderRadiusChanged.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(MiniDropDownButton), defaultValue: 5, propertyChanged: BorderRadiusChanged);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(MiniDropDownButton), defaultValue: Color.Transparent, propertyChanged: BackgroundColorChanged);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(MiniDropDownButton), defaultValue: FontAttributes.None, propertyChanged: FontAttributesChanged);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MiniDropDownButton), defaultValue: 12.0, propertyChanged: FontSizeChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MiniDropDownButton), defaultValue: string.Empty, propertyChanged: TextChanged);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DropDownButton), defaultValue: Color.Black, propertyChanged: TextColorChanged);

        /// <summary>
        /// Created once in the constructor and kept so the change callbacks can restyle them after
        /// construction.
        /// </summary>
        ShapeView background;
        Label label;
        Image carrot;

        public int BorderRadius
        {
            get => (int)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public event EventHandler<EventArgs> Clicked;

        public MiniDropDownButton()
        {
            // These values are read from the bindable properties, which at this point still hold
            // their defaults, such as radius 5 and a transparent colour.
            background = new ShapeView { ShapeType = ShapeType.Box, BackgroundColor = BackgroundColor, CornerRadius = BorderRadius };
            // A proportional rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All makes the shape
            // cover the whole control at any size.
            this.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // FillAndExpand lets the label take the width the arrow leaves. Tail truncation ends
            // overlong text with an ellipsis instead of wrapping inside the 25-unit height.
            label = new Label { FontSize = 14, TextColor = TextColor, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.FillAndExpand };
            // The negative right margin of 10 pulls the arrow into the stack's 15-unit right
            // padding, leaving it 5 units from the right edge.
            carrot = new Image { Source = "drop_down_button_arrow.png", WidthRequest = 15, HeightRequest = 15, Margin = new Thickness(0, 0, -10, 0), VerticalOptions = LayoutOptions.Center };
            StackLayout layout = new StackLayout { Padding = new Thickness(15, 0), Orientation = StackOrientation.Horizontal, Children = { label, carrot } };

            // Added after the background, so it is drawn above the shape and covers the same full
            // area.
            this.Children.Add(layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The recognizer sits on the whole layout, so taps on the label, the arrow or the bare
            // background all raise Clicked.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, ev) =>
            {
                // The sender is the control itself, and no event data is passed.
                Clicked?.Invoke(this, null);
            };
            GestureRecognizers.Add(tgr);

            // Sets the starting height; a caller can still change HeightRequest after
            // construction.
            HeightRequest = 25;
        }

        static void BorderRadiusChanged(BindableObject obj, object oldValue, object newValue)
        {
            // Each callback follows the same pattern: cast the sender, return silently if it is
            // not a MiniDropDownButton, then copy the new value into one child view.
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            minidropdownbutton.background.CornerRadius = (int)newValue;
        }

        static void BackgroundColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            ((BoxView)minidropdownbutton.background).Color = (Color)newValue;
        }

        static void FontAttributesChanged(BindableObject obj, object oldValue, object newValue)
        {
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            minidropdownbutton.label.FontAttributes = (FontAttributes)newValue;
        }

        static void FontSizeChanged(BindableObject obj, object oldValue, object newValue)
        {
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            minidropdownbutton.label.FontSize = (double)newValue;
        }

        static void TextChanged(BindableObject obj, object oldValue, object newValue)
        {
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            minidropdownbutton.label.Text = (string)newValue;
        }

        static void TextColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            var minidropdownbutton = obj as MiniDropDownButton;
            if (minidropdownbutton == null)
                return;

            minidropdownbutton.label.TextColor = (Color)newValue;
        }
    }
}
