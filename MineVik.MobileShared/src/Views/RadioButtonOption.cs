using System;

using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    /// <summary>
    /// Label + Radio button
    /// </summary>
    public class RadioButtonOption : ContentView
    {
        #region Radio button

        Label rb_label;

        RadioButton rbtn;

        /// <summary>
        /// Changing this does not repaint an already selected button. The new colour appears only
        /// the next time Selected is set.
        /// </summary>
        public Color RadioButtonColor { get; set; }

        #endregion

        #region Bindable Properties

        // Label properties
        /// <summary>
        /// Text color bindable property
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButtonOption), Color.Black, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => { ((RadioButtonOption)bindable).rb_label.TextColor = (Color)newValue; }, null, null, null);

        /// <summary>
        /// The color of this control's text.
        /// </summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// FontSize bindable property
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(float), typeof(RadioButtonOption), 16f, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => { ((RadioButtonOption)bindable).rb_label.FontSize = (float)newValue; }, null, null, null);

        /// <summary>
        /// What to show as this control's FontSize.
        /// </summary>
        public float FontSize
        {
            get => (float)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// FontAttributes bindable property
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(RadioButtonOption), FontAttributes.Bold, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => { ((RadioButtonOption)bindable).rb_label.FontAttributes = (FontAttributes)newValue; }, null, null, null);

        /// <summary>
        /// What to show as this control's FontAttributes.
        /// </summary>
        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        /// <summary>
        /// Text bindable property
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButtonOption), "NOTSET", BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => { ((RadioButtonOption)bindable).rb_label.Text = (string)newValue; }, null, null, null);

        /// <summary>
        /// What to show as this control's Text.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// IsSelected is not bindable. Its setter also recolours the button, so set RadioButtonColor
        /// before setting IsSelected.
        /// </summary>
        public bool IsSelected
        {
            get => this.rbtn.Selected;
            set
            {
                this.rbtn.Selected = value;
                this.rbtn.RadioColor = this.rbtn.Selected ? this.RadioButtonColor : Color.Black;
            }
        }
        
        #endregion

        public event EventHandler<ContentEventArgs> Selected;

        /// <summary>
        /// Constructor
        /// </summary>
        public RadioButtonOption()
        {
            this.RadioButtonColor = Color.Black;

            // InputTransparent lets taps pass through the button to the row's tap recognizer, so
            // the whole row, button included, responds as one target.
            this.rbtn = new RadioButton
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                InputTransparent = true
            };

            this.rb_label = new Label()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    rbtn, rb_label
                }
            };
            
            // A tap does not change the selection. It only reports the current state, and the
            // owner decides whether to set IsSelected.
            stack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // With no subscribers, a tap does nothing.
                    if (this.Selected != null)
                    {
                        // Content is the state before the tap, because nothing here toggles it
                        // first.
                        this.Selected(this, new ContentEventArgs
                        {
                            Content = this.rbtn.Selected
                        });
                    }
                })
            });

            this.Content = stack;
        }
    }
}
