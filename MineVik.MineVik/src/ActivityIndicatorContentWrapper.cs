/*
 * Overlays a dimmed backdrop and a centered card holding a spinner and a message label on top of
 * whatever view sits in Content, all inside one AbsoluteLayout. Setting IsBusy to true adds the
 * backdrop and card above the content, and setting it to false removes them, with each change
 * marshalled to the main thread. Message writes straight into the card's label. The card is built
 * once in the constructor and reused on every show.
 */
namespace MineVik.MineVik
{
    #region Usings

    using global::MineVik.MobileShared.Utils;
    using global::MineVik.MobileShared.Views;

    using Xamarin.Forms;


    #endregion

    public class ActivityIndicatorContentWrapper : ContentView
    {
        /// <summary>
        /// Held so the Content setter can remove the previous view from _layout before adding the
        /// new one.
        /// </summary>
        private View _content;

        private View _background;

        private Label _message;

        private ActivityIndicator _ai;

        /// <summary>
        /// The single child of the base ContentView. The content, backdrop and card all live here,
        /// and children added later draw above earlier ones.
        /// </summary>
        private readonly AbsoluteLayout _layout;

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value);}
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Hides ContentView.Content, so callers place their view inside _layout instead of
        /// replacing it. Bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the view fill the whole
        /// layout proportionally.
        /// </summary>
        public View Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (_content != null)
                {
                    _layout.Children.Remove(_content);
                }
                _content = value;
                _layout.Children.Add(_content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
        }

        /// <summary>
        /// The card holding the spinner and label, requested at a device-scaled 300 by 80.
        /// ShowLayout adds it and DismissLayout removes it.
        /// </summary>
        Card card;

        public ActivityIndicatorContentWrapper()
        {
            // Set Base View
            base.Content = _layout = new AbsoluteLayout();
            _background = new BoxView { BackgroundColor = Color.Black, Opacity = 0.38 };
            _ai = new ActivityIndicator { Color = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary), IsRunning = true };
            _message = new Label { TextColor = Color.Black, FontSize = Size.DeviceFontSize(16), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand };
            card = new Card
            {
                HeightRequest = Size.DeviceDimensionSize(80),
                WidthRequest = Size.DeviceDimensionSize(300),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Padding = 20,
                    Spacing = 15,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        _ai,
                        _message
                    }
                }
            };

            // Goes through this class's Content setter, so the card starts out as _content filling
            // the layout. It is removed once a caller assigns its own view.
            Content = card;
        }

        public void ShowLayout()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The backdrop is added before the card so the card draws above it, and both draw
                // above the content added earlier.
                _layout.Children.Add(_background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                // PositionProportional with 0.5,0.5 and AutoSize centers the card at its own
                // requested size instead of stretching it.
                _layout.Children.Add(card, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            });
        }

        public void DismissLayout()
        {
            // Only the backdrop and card are removed, so the content view stays in place.
            if (_layout.Children.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        _layout.Children.Remove(_background);
                        _layout.Children.Remove(card);
                    });
            }
        }

        /// <summary>
        /// Two-way by default, so a bound view model sees changes made here. The change callback is
        /// what shows or hides the overlay, so setting the same value twice does nothing.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(propertyName: "IsBusy",
            returnType: typeof(bool),
            declaringType: typeof(ActivityIndicatorContentWrapper),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsBusyChanged);

        static void OnIsBusyChanged(BindableObject obj, object oldValue, object newValue)
        {
            ActivityIndicatorContentWrapper layout = obj as ActivityIndicatorContentWrapper;
            if (layout != null)
            {
                if ((bool)newValue)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            layout.ShowLayout();
                        });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            layout.DismissLayout();
                        });
                }
            }
        }

        /// <summary>
        /// The label has no text until Message first changes, because the callback fires only on a
        /// change away from the empty default.
        /// </summary>
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(propertyName: "Message",
            returnType: typeof(string),
            declaringType: typeof(ActivityIndicatorContentWrapper),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnMessageChanged);

        static void OnMessageChanged(BindableObject obj, object oldValue, object newValue)
        {
            ActivityIndicatorContentWrapper layout = obj as ActivityIndicatorContentWrapper;
            if (layout != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        // Runs on the main thread, so a Message change raised from a background
                        // thread still reaches the label.
                        layout._message.Text = (string)newValue;
                    });

            }
        }
    }
}
