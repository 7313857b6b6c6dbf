/*
 * Builds a dark bottom bar for rotating an image and picking its fill colour, and reports the
 * user's choices only through events. The constructor lays out close and done buttons, a
 * dimensions label, a horizontally scrolling degree ruler, a 90° rotate button and a white/black
 * colour panel, and wires each control to a private On… raiser. Scrolling the ruler is turned into
 * a clamped degree between -45 and 45 that is shown in a label and raised as RotateOffset. Show
 * and Hide slide the whole view with TranslateTo and keep Showing in step, while color_layout is
 * slid separately between 0 (shown) and 120 (pushed down).
 */
using System;
using System.Collections.Generic;

using NControl.Controls;

using Xamarin.Forms;

using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    /// <summary>
    /// Every child is added with proportional bounds (0, 0, 1, 1), so each is given the full area
    /// of this layout and they overlap; the order of the Children.Add calls sets which one draws on
    /// top.
    /// </summary>
    public class ImageRotateCropSubmenuView : AbsoluteLayout
    {
        // Elements
        ScrollView rotate_scroll;

        /// <summary>
        /// Holds the degree labels above the dot row so both scroll together as one piece of
        /// content; Show centres the scroll view on it.
        /// </summary>
        StackLayout grid_layout;

        /// <summary>
        /// The colour panel. Its vertical translation is the only record of whether it is open: 0
        /// when open, 120 when pushed down.
        /// </summary>
        AbsoluteLayout color_layout;

        /// <summary>
        /// Kept as fields so SetBGOption can recolour them to mark the selected fill.
        /// </summary>
        Label white_lbl, black_lbl;
        /// <summary>
        /// Text is set only by ChangedDimensions and stays empty until that is called with two
        /// non-zero values.
        /// </summary>
        Label dimensions;

        /// <summary>
        /// Tick icons beside the colour labels; SetBGOption swaps their ColorMapping to highlight
        /// one.
        /// </summary>
        SvgImage white_check, black_check;

        /// <summary>
        /// Set to true at the start of Show and to false at the start of Hide, before either
        /// animation is awaited.
        /// </summary>
        public bool Showing { get; protected set; }

        /// <summary>
        /// Raised after Hide has been started, so the slide-out is already running when handlers
        /// run.
        /// </summary>
        public event EventHandler<EventArgs> Close, Done;

        /// <summary>
        /// Content carries a float for Rotate (always -90) and RotateOffset (-45 to 45), and a hex
        /// string for SetFillBGColor.
        /// </summary>
        public event EventHandler<ContentEventArgs> Rotate, RotateOffset, SetFillBGColor;

        /// <summary>
        /// Builds the whole control tree and hooks every handler. The views that other methods
        /// reach are stored in fields, and the rest live only in locals captured by the lambdas.
        /// </summary>
        public ImageRotateCropSubmenuView()
        {
            // Close Button
            ViewButton closeButton = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Rectangle,
                Color = Color.Transparent,
                Margin = new Thickness(10, 5, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                View = new SvgImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,

                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.close.svg",

                    ColorMapping = $"#000000=#FFFFFF",
                }
            };
            // ColorMapping recolours black in the SVG to white so the icon shows on the dark bar;
            // the other buttons use the same mapping.
            closeButton.Clicked += (sender, e) => { OnClose(); };

            // Done Button
            ViewButton doneButton = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Rectangle,
                Color = Color.Transparent,
                Margin = new Thickness(0, 5, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                View = new SvgImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,

                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.done.svg",

                    ColorMapping = $"#000000=#FFFFFF",
                }
            };
            // Done and Close both hide the bar; they differ only in which event they raise.
            doneButton.Clicked += (sender, e) => { OnDone(); };

            // BG Color Change Button
            ViewButton colorButton = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Rectangle,
                Color = Color.Transparent,
                Margin = new Thickness (10, 0, 0, 15),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                View = new SvgImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,

                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.fill_color.svg",

                    ColorMapping = $"#000000=#FFFFFF",
                }
            };

            // Slides the colour panel up to its laid-out position. Picking a colour is what pushes
            // it back down to 120.
            colorButton.Clicked += (sender, e) => { color_layout.TranslateTo (0, 0); };

            // Rotate Button
            ViewButton rotateButton = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Rectangle,
                Color = Color.Transparent,
                Margin = new Thickness (0, 0, 10, 15),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                View = new SvgImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,

                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.rotate_90_degrees.svg",

                    ColorMapping = $"#000000=#FFFFFF"
                }
            };

            // Each tap raises a fixed -90 step. The bar does not track the running total, so the
            // subscriber must add it up.
            rotateButton.Clicked += (sender, e) => { OnRotate(-90); };

            // Current Rotation Degree Label
            Label current_degree = new Label
            {
                Text = "0",
                TextColor = Color.White,
                FontSize = 14,
                Margin = new Thickness (0, 0, 0, 3),
                FontAttributes = FontAttributes.Bold,
                InputTransparent = true,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End
            };

            // Centre marker drawn over the ruler. InputTransparent lets drags pass through to the
            // scroll view underneath. The chained assignment in its initializer also sets this
            // layout's own BackgroundColor, which the end of the constructor sets again.
            BoxView radius_index = new BoxView
            {
                WidthRequest = 40,
                MinimumWidthRequest = 40,
                HeightRequest = 35,
                MinimumHeightRequest = 35,
                InputTransparent = true,
                BackgroundColor = this.BackgroundColor = Color.FromHex ("#202124"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // Rotation Degree Grid Text
            Grid grid = new Grid { Padding = 0, Margin = 0, ColumnSpacing = 0, RowSpacing = -10 };
            // RowSpacing -10 on the grid above only matters once there is more than one row; this
            // single 15-unit row holds all the labels.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Absolute) });

            // Starting value for the ruler labels, raised by 15 after each one is created.
            int start = -90;

            // 13 columns of 50 give a 650-unit strip labelled -90°, -75° … 90°, since -90 + 12 ×
            // 15 = 90.
            for (int i = 0; i < 13; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                Label label = new Label
                {
                    Text = start.ToString() + "°",
                    FontSize = 12,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Incremented after the label's text has been taken, so the first label reads
                // -90°.
                start += 15;

                grid.Children.Add(label, i, 0);
            }

            // Grid Dot List
            Grid grid_dot = new Grid { Padding = 0, Margin = 0, ColumnSpacing = 0, RowSpacing = 0 };
            // The dot row is 10 units high, under the degree labels.
            grid_dot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });

            // 65 columns of 10 units also total 650, so the dot row is as wide as the label row
            // above it.
            for (int i = 0; i < (60 + 5); i++)
            {
                grid_dot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

                Label dot = new Label
                {
                    Text = ".",
                    FontSize = 10,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Each dot goes in its own column of the single row.
                grid_dot.Children.Add(dot, i, 0);
            }

            // Half opacity keeps the ruler behind the bold current-degree label and the marker
            // that sit above it.
            grid_layout = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Opacity = 0.5,
                Children =
                {
                    grid,
                    grid_dot
                }
            };

            // Scroll bars are hidden, so the ruler's position and the degree label are the only
            // feedback while dragging.
            rotate_scroll = new ScrollView
            {
                Padding = new Thickness (5, 0, 5, 5),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Content = grid_layout
            };

            // Maps the horizontal scroll offset to a whole-degree offset and pushes it both to the
            // label and to RotateOffset on every scroll event.
            rotate_scroll.Scrolled += (sender, e) =>
            {
                // Scroll offsets bounding the usable range: 79 maps to -45° and 379 to +45°, a
                // 300-unit span.
                float grid_left_index = 79;
                float grid_right_index = 379;

                float degree = 0;

                // Past either bound the view is snapped back to that bound without animation and
                // the degree is pinned to ±45.
                if (e.ScrollX > grid_right_index) // right index
                {
                    // Not awaited, so the snap back runs while this handler goes on to update the
                    // label and raise the event.
                    rotate_scroll.ScrollToAsync(grid_right_index, 0, false);
                    degree = 45;
                }
                else if (e.ScrollX < grid_left_index) // left index
                {
                    rotate_scroll.ScrollToAsync(grid_left_index, 0, false);
                    degree = -45;
                }
                else
                {
                    // Divides by 3.3 units per degree and floors. For example ScrollX 200 gives
                    // -45 + 121 / 3.3 = -8.33, floored to -9; ScrollX 228 gives 0.15, floored to
                    // 0; ScrollX 379 gives 45.9, floored to 45.
                    degree = Convert.ToInt32(Math.Floor(-45 + ((float)e.ScrollX - grid_left_index) / 3.3));
                }

                // The label is updated before subscribers hear the new offset.
                current_degree.Text = $"{degree}°";
                // Raised for every scroll event, including clamped ones, so subscribers can
                // receive the same value many times in a row.
                OnRotateOffset(degree);
            };

            // Rotate Container
            AbsoluteLayout rotate_container = new AbsoluteLayout
            {
                WidthRequest = 200,
                MinimumWidthRequest = 200,
                Margin = new Thickness(0, 0, 0, 30),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                Children =
                {
                    { rotate_scroll, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { radius_index, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { current_degree, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };
            
            // Dimensions
            dimensions = new Label
            {
                TextColor = Color.White,
                Opacity = 0.8,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness (0, 10, 0, 0)
            };

            // Bg Color Button
            BoxView color_background = new BoxView
            {
                BackgroundColor = Color.FromHex ("#4C4D4F"),
                HeightRequest = 90,
                MinimumHeightRequest = 90,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // White
            white_check = new SvgImage
            {
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.done.svg",

                ColorMapping = $"#000000=#FFFFFF",
            };

            // Label text comes from the app's localized string resources.
            white_lbl = new Label
            {
                Text = MineVik.Resources.Strings.lbl_white,
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            // The whole row, tick plus label, carries the tap gesture, so either part selects the
            // colour.
            StackLayout white_option = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    white_check,
                    white_lbl
                }
            };
            
            // Highlights and reports the choice first, then slides the panel down to 120.
            white_option.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => {
                // Passes the exact upper-case string that SetBGOption compares against.
                OnSetFillBGColor("#FFFFFF");
                // Awaited only inside the command; the tap does not wait for the panel to finish
                // moving.
                await color_layout.TranslateTo (0, 120);
            })});

            // Black
            black_check = new SvgImage
            {
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = $"{typeof(Resources.SVG.ResourceLoader).Namespace}.done.svg",

                ColorMapping = $"#000000=#FFFFFF",
            };

            // Built the same way as the white label; only its text differs.
            black_lbl = new Label
            {
                Text = MineVik.Resources.Strings.lbl_black,
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Black option row, laid out like the white one.
            StackLayout black_option = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    black_check,
                    black_lbl
                }
            };

            // Same flow as the white option, with the black hex string.
            black_option.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => {
                OnSetFillBGColor("#000000");
                await color_layout.TranslateTo (0, 120);
            })});
            
            // The top and left padding insets the two options from the panel's rounded background.
            StackLayout color_list = new StackLayout
            {
                Spacing = 5,
                Padding = new Thickness (10, 10, 0, 0),
                Children =
                {
                    white_option,
                    black_option
                }
            };

            // 90 high, so translating it down 120 moves it fully below its own laid-out area.
            color_layout = new AbsoluteLayout
            { 
                HeightRequest = 90,
                MinimumHeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,

                Children =
                {
                    { color_background, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { color_list, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };

            // Added first, so the buttons and labels in the next lines draw above it.
            Children.Add(closeButton, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(doneButton, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(dimensions, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(rotate_container, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(colorButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(rotateButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Added last so that, once slid into place, the colour panel draws over the ruler and
            // the buttons.
            Children.Add(color_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Fixed 100-unit bar height, a little less than the 120 that Hide slides it down by.
            this.HeightRequest = 100;
            this.MinimumHeightRequest = 100;
            this.BackgroundColor = Color.FromHex ("#202124");
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.EndAndExpand;
        }

        /// <summary>
        /// Shows the image size as "width x height", for example 1920 x 1080.
        /// </summary>
        public void ChangedDimensions(int width, int height)
        {
            // A zero in either value leaves the previous text unchanged instead of showing
            // something like "0 x 0".
            if (!width.Equals(0) && !height.Equals(0))
            {
                dimensions.Text = width.ToString() + " x " + height.ToString();
            }
        }

        // Show/Hide
        public async void Show(string color)
        {
            Showing = true;

            // Refreshes the tick highlight before the bar slides in.
            SetBGOption (color);

            // Awaited, so the ruler is centred without animation before the slide-in starts.
            await rotate_scroll.ScrollToAsync(grid_layout, ScrollToPosition.Center, false);
            await this.TranslateTo(0, 0);
        }

        /// <summary>
        /// Resets both options to white before applying a highlight, so at most one option is ever
        /// marked.
        /// </summary>
        public void SetBGOption(string color)
        {
            white_lbl.TextColor = Color.White;
            white_check.ColorMapping = $"#000000=#FFFFFF";

            black_lbl.TextColor = Color.White;
            black_check.ColorMapping = $"#000000=#FFFFFF";

            // Null or empty input leaves both options unhighlighted.
            if (string.IsNullOrEmpty (color))
                return;

            // The comparison is ordinal and case-sensitive, so "#ffffff" or any other colour
            // leaves both options plain.
            if (color.Equals("#000000"))
            {
                // Marks the selected option by turning both its label and its tick icon blue.
                black_lbl.TextColor = Color.FromHex("#2196F3");
                black_check.ColorMapping = $"#000000=#2196F3";
            }
            else if (color.Equals("#FFFFFF"))
            {
                // Marks the white option in the same blue.
                white_lbl.TextColor = Color.FromHex("#2196F3");
                white_check.ColorMapping = $"#000000=#2196F3";
            }
        }

        /// <summary>
        /// Returns to the caller at the first await, so code that runs right after a Hide call sees
        /// Showing already false.
        /// </summary>
        public async void Hide()
        {
            Showing = false;

            // Slides the bar down 120 units, past its 100-unit height.
            await this.TranslateTo(0, 120);
            // Runs only after the bar has finished moving, so an open colour panel is reset out of
            // sight and will be closed the next time the bar is shown.
            color_layout.TranslateTo (0, 120);
        }

        // Events
        public void OnClose()
        {
            // Starts the slide-out before notifying. The event fires while the animation is still
            // running.
            Hide();
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call if the last handler unsubscribes.
            EventHandler<EventArgs> handler = Close;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnDone()
        {
            // Done follows the same hide-then-raise order as Close.
            Hide();
            EventHandler<EventArgs> handler = Done;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Receives the fixed step from the rotate button and wraps it in ContentEventArgs.
        /// </summary>
        private void OnRotate(float rotation)
        {
            // Same local-copy pattern as the other raisers.
            EventHandler<ContentEventArgs> handler = Rotate;
            if (handler != null)
            {
                handler(this, new ContentEventArgs() { Content = rotation });
            }
        }

        /// <summary>
        /// Receives the clamped ruler offset computed in the Scrolled handler.
        /// </summary>
        private void OnRotateOffset (float rotation_offset)
        {
            // Same local-copy pattern, so an unsubscribe between the check and the call cannot
            // null the delegate.
            EventHandler<ContentEventArgs> handler = RotateOffset;
            if (handler != null)
            {
                handler(this, new ContentEventArgs() { Content = rotation_offset });
            }
        }

        /// <summary>
        /// Used by both colour options. Only this method raises SetFillBGColor; SetBGOption by
        /// itself does not.
        /// </summary>
        private void OnSetFillBGColor(string hex_color)
        {
            // Updates the visual selection before notifying, so handlers already see the new
            // highlight.
            SetBGOption(hex_color);

            EventHandler<ContentEventArgs> handler = SetFillBGColor;
            if (handler != null)
            {
                // Sends the hex string unchanged as Content.
                handler(this, new ContentEventArgs() { Content = hex_color });
            }
        }
    }
}
