/*
 * Builds a tappable button out of a relative layout: a rounded box shape fills the whole area as
 * the background, and a horizontal row holding a text label and a small arrow image sits on top of
 * it. Each bindable property has a static change callback that copies the new value onto the
 * matching inner view, so those views must exist before any value changes, and the constructor
 * creates them first. A few pass-through properties skip the bindable layer and read or write the
 * label directly. Taps anywhere on the layout are forwarded as the Clicked event.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class DropDownButton : RelativeLayout
    {
        #region Properties
        /// <summary>
        /// The default of 0 never reaches the shape, because a change callback runs only when the
        /// value actually changes. An unset button therefore keeps the constructor's radius of 5.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(
                propertyName: "BorderRadius",
                returnType: typeof(int),
                declaringType: typeof(DropDownButton),
                defaultValue: 0,
                propertyChanged: OnBorderRadiusChange);

        public int BorderRadius 
        {
            get { return (int)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        /// <summary>
        /// This field and the property below hide the inherited background color members, so
        /// setting BackgroundColor on a DropDownButton colors the inner shape, not the layout
        /// itself. A reference typed as a base class reaches the inherited property instead. The
        /// yellow default is not copied to the shape until a value is set.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(
                propertyName: "BackgroundColor",
                returnType: typeof(Color),
                declaringType: typeof(DropDownButton),
                defaultValue: Color.Yellow,
                propertyChanged: OnBackgroundColorChange);

        public Color BackgroundColor 
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(
                propertyName: "FontAttributes",
                returnType: typeof(FontAttributes),
                declaringType: typeof(DropDownButton),
                defaultValue: FontAttributes.None,
                propertyChanged: OnFontAttributesChange);

        public FontAttributes FontAttributes 
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        /// <summary>
        /// The default of 12 is not pushed to the label, so until FontSize is set the label keeps
        /// its own default size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(
                propertyName: "FontSize",
                returnType: typeof(double),
                declaringType: typeof(DropDownButton),
                defaultValue: 12d,
                propertyChanged: OnFontSizeChange);

        public double FontSize 
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Null by default, so the constructor's arrow stays until a new source is set. Setting
        /// null afterwards clears the arrow.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(
                propertyName: "Image",
                returnType: typeof(ImageSource),
                declaringType: typeof(DropDownButton),
                defaultValue: null,
                propertyChanged: OnImageChange);

        public ImageSource Image 
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Copied to the inner label. FormattedText below writes to the same label.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: "Text",
                returnType: typeof(string),
                declaringType: typeof(DropDownButton),
                defaultValue: string.Empty,
                propertyChanged: OnTextChange);

        public string Text 
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                propertyName: "TextColor",
                returnType: typeof(Color),
                declaringType: typeof(DropDownButton),
                defaultValue: Color.Black,
                propertyChanged: OnTextColorChange);

        public Color TextColor 
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>Background behind the text only, as opposed to the whole button.</summary>
        public static readonly BindableProperty TextBGColorProperty =
            BindableProperty.Create(nameof(TextBGColor), typeof(Color), typeof(DropDownButton), Color.Default,
                propertyChanged: (obj, o, n) => ((DropDownButton)obj).label.BackgroundColor = (Color)n);

        /// <summary>
        /// Unlike the other callbacks, this one casts the owner directly instead of using as with a
        /// null check. It therefore relies on the owner always being a DropDownButton.
        /// </summary>
        public Color TextBGColor
        {
            get { return (Color)GetValue(TextBGColorProperty); }
            set { SetValue(TextBGColorProperty, value); }
        }

        /// <summary>Styled text shown instead of Text.</summary>
        public FormattedString FormattedText
        {
            // Not bindable: it reads and writes the inner label directly. It has no default of its
            // own, raises no change notification on this button, and cannot be a binding target.
            get { return label.FormattedText; }
            set { label.FormattedText = value; }
        }

        /// <summary>
        /// Starts as tail truncation from the constructor, so long text is cut at the end instead
        /// of wrapping.
        /// </summary>
        public LineBreakMode TextLineBreakMode
        {
            get { return label.LineBreakMode; }
            set { label.LineBreakMode = value; }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Each callback below follows the same pattern: cast with as, skip if the object is not a
        /// DropDownButton, then copy the new value onto one inner view. The fields are filled by
        /// the base-first constructor chain before any value can change.
        /// </summary>
        private static void OnBorderRadiusChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.background.CornerRadius = (int) newValue;
        }

        private static void OnBackgroundColorChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.background.Color = (Color) newValue;
        }

        private static void OnFontAttributesChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.label.FontAttributes = (FontAttributes) newValue;
        }

        private static void OnFontSizeChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.label.FontSize = (double) newValue;
        }

        private static void OnImageChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.image.Source = (ImageSource) newValue;
        }

        private static void OnTextChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.label.Text = (string) newValue;
        }

        private static void OnTextColorChange(BindableObject obj, object oldValue, object newValue)
        {
            DropDownButton button = obj as DropDownButton;

            if (button != null)
                button.label.TextColor = (Color) newValue;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raised with null event args, so handlers must not read e.
        /// </summary>
        public event EventHandler<EventArgs> Clicked;
        #endregion

        #region UI Variables
        /// <summary>
        /// Inner views that the callbacks write to. They are created once in the constructor and
        /// never replaced.
        /// </summary>
        private Image image;
        private ShapeView background;
        private Label label;
        #endregion
                
        #region Constructor
        public DropDownButton()
        {
            // The arrow has a fixed 15 by 15 size. The Image property replaces only its source,
            // never its size.
            this.image = new Image { Source = "drop_down_button_arrow.png", WidthRequest = 15, HeightRequest = 15 };

            // The shape starts with radius 5 and a transparent view background. BorderRadius and
            // BackgroundColor later write its CornerRadius and Color.
            this.background = new ShapeView
            {
                ShapeType = ShapeType.Box,
                BackgroundColor = Color.Transparent,
                CornerRadius = 5
            };

            // The label takes the leftover width, which pushes the arrow to the right end of the
            // row. Truncation keeps long text from crowding the arrow out.
            this.label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Padding of 10 on the left and right keeps the text and arrow clear of the rounded
            // corners.
            var internalLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children = { label, image }
            };                

            // Added first so it draws underneath the row. Both children span the whole parent: a
            // 200 by 40 button gives each one 200 by 40 at (0,0).
            Children.Add(background,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            Children.Add(internalLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            TapGestureRecognizer gesture = new TapGestureRecognizer();
            gesture.Tapped += delegate {
                // The null check means a tap with no subscribers does nothing.
                if (Clicked != null)
                    Clicked(this, null);
            };

            GestureRecognizers.Add(gesture);
            VerticalOptions = LayoutOptions.Fill;
        }
        #endregion
    }
}
