/*
 * Builds a Xamarin.Forms chair tile in code. A top strip holds a grey track, a colored progress
 * bar and a name label. Below it is a bordered frame that layers a large faint label, two rotated
 * corner markers, an info label and a priority badge. Most text and colors are bound to properties
 * of the BindingContext. Four bindable properties drive the rest: Progress resizes the bar, while
 * ChairColor, TextColor and Flashing either set the frame background and info text color directly
 * or run a repeating "Flashing" animation that swaps them. Each property-changed callback casts
 * the sender to this view and works on the fields the constructor created.
 */
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;
using System;
using Xamarin.Forms;

namespace MineVik.MineVik {
    public class LightBarChairView : ContentView
    {
        /// <summary>
        /// Setting the default value does not raise ProgressChanged, so color_bar is not placed in
        /// the grid and the bar stays empty until Progress first changes.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create("Progress", typeof(double), typeof(LightBarChairView),
            defaultValue: 0d, defaultBindingMode: BindingMode.OneWay, propertyChanged: ProgressChanged);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(LightBarChairView),
            defaultValue: default(Color), defaultBindingMode: BindingMode.OneWay, propertyChanged: TextColorChanged);

        public static readonly BindableProperty ChairColorProperty = BindableProperty.Create("ChairColor", typeof(Color), typeof(LightBarChairView),
            defaultValue: default(Color), defaultBindingMode: BindingMode.OneWay, propertyChanged: ChairColorChanged);

        public static readonly BindableProperty FlashingProperty = BindableProperty.Create("Flashing", typeof(bool), typeof(LightBarChairView),
            defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: FlashingChanged);

        /// <summary>
        /// Info text whose color comes from TextColor, or from the swap in GenerateAnimation while
        /// flashing.
        /// </summary>
        private Label chair_info_lbl;
        /// <summary>
        /// Inner frame whose background shows ChairColor; it is also the owner the "Flashing"
        /// animation is committed to and aborted on.
        /// </summary>
        private Frame btn_content;
        /// <summary>
        /// Grid that gets two star columns in ProgressChanged; color_bar sits in column 0.
        /// </summary>
        private Grid progress_bar;
        private ContentView color_bar;

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color ChairColor
        {
            get { return (Color)GetValue(ChairColorProperty); }
            set { SetValue(ChairColorProperty, value); }
        }

        public bool Flashing
        {
            get { return (bool)GetValue(FlashingProperty); }
            set { SetValue(FlashingProperty, value); }
        }

        public LightBarChairView()
        {
            // Name label drawn over the progress strip, with its text bound to ChairName.
            var chair_name_lbl = new Label
            {
                Padding = 0,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            chair_name_lbl.SetBinding(Label.TextProperty, new Binding("ChairName"));
            // Full-width grey track that stays visible behind the unfilled part of the bar.
            var progress_track = new ShapeView
            {
                ShapeType = ShapeType.Rectangle,
                CornerRadius = 0f,
                HeightRequest = 20,
                BackgroundColor = Color.FromHex("#F0F0F0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            color_bar = new ContentView();
            // Fill color of the bar, bound to ProgressColor on the BindingContext.
            color_bar.SetBinding(BackgroundColorProperty, new Binding("ProgressColor"));
            progress_bar = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
            };
            var abs_layout = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // All three children use the proportional rectangle 0,0,1,1 with
            // AbsoluteLayoutFlags.All, so each covers the whole strip. Later children draw on top,
            // giving the order track, bar, then label.
            abs_layout.Children.Add(progress_track, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            abs_layout.Children.Add(progress_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            abs_layout.Children.Add(chair_name_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // TextColor here reads the property's value at construction time; later changes arrive
            // through TextColorChanged.
            chair_info_lbl = new Label
            {
                Padding = 0,
                FontSize = 14,
                TextColor = TextColor,
                HeightRequest = 80,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The bound FontSize replaces the 14 above once the binding resolves.
            chair_info_lbl.SetBinding(Label.FontSizeProperty, "FontSize");
            chair_info_lbl.SetBinding(Label.TextProperty, "Text");

            // Large bold text in 45% white, drawn behind the other tile content.
            var background_lbl = new Label
            {
                Padding = 0,
                TextColor = Color.White.MultiplyAlpha(.45),
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 48,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            background_lbl.SetBinding(Label.TextProperty, "Background");

            // A 30 by 30 square turned -45 degrees, aligned top-end and shifted 15 right and 15
            // up, so it sits across the top-right corner. Only the part inside btn_content shows,
            // because that frame clips to its bounds.
            var specialty_marker = new ShapeView
            {
                ShapeType = ShapeType.Rectangle,
                CornerRadius = 0f,
                HeightRequest = 30,
                WidthRequest = 30,
                Rotation = -45,
                StrokeWidth = 1,
                TranslationX = 15,
                TranslationY = -15,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
            };
            // The stroke gets SpecialtyColor through a DefaultValueConverter built with
            // default(Color) and Color.Black, while the fill below takes the raw bound value.
            specialty_marker.SetBinding(
                ShapeView.StrokeColorProperty, new Binding(
                    "SpecialtyColor", converter: new DefaultValueConverter(default(Color), Color.Black) as IValueConverter));
            specialty_marker.SetBinding(BackgroundColorProperty, "SpecialtyColor");

            // Mirror of the specialty marker: shifted 15 left and 15 up, aligned top-start, so it
            // covers the top-left corner.
            var appointment_type_marker = new ShapeView
            {
                ShapeType = ShapeType.Rectangle,
                CornerRadius = 0f,
                HeightRequest = 30,
                WidthRequest = 30,
                Rotation = -45,
                StrokeWidth = 1,
                TranslationX = -15,
                TranslationY = -15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            appointment_type_marker.SetBinding(
                ShapeView.StrokeColorProperty, new Binding(
                    "AppointmentTypeColor", converter: new DefaultValueConverter(default(Color), Color.Black) as IValueConverter));
            appointment_type_marker.SetBinding(BackgroundColorProperty, "AppointmentTypeColor");

            var priority_lbl = new Label
            {
                BackgroundColor = Color.Transparent,
                Padding = 0,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            priority_lbl.SetBinding(Label.TextProperty, "Priority");

            // Half-opaque white square with a black outline behind the priority text.
            var priority_box = new ShapeView
            {
                ShapeType = ShapeType.Rectangle,
                CornerRadius = 0f,
                HeightRequest = 20,
                WidthRequest = 20,
                Opacity = .5,
                StrokeWidth = 1,
                BackgroundColor = Color.White,
                StrokeColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            // A 20 by 20 badge aligned to the bottom-end corner of the tile.
            var priority_layout = new AbsoluteLayout
            {
                HeightRequest = 20,
                WidthRequest = 20,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
            };
            // Shown or hidden according to Priority, passed through NonEmptyStringBoolConverter.
            priority_layout.SetBinding(IsVisibleProperty, new Binding("Priority", converter: new NonEmptyStringBoolConverter()));
            priority_layout.Children.Add(priority_box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            priority_layout.Children.Add(priority_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var content_layout = new AbsoluteLayout
            {
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // All five children fill the content area. The add order sets the stacking: background
            // text lowest, then both markers, the info label, and the priority badge on top.
            content_layout.Children.Add(background_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(specialty_marker, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(appointment_type_marker, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(chair_info_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(priority_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Frame with no padding that holds the tile content. It clips the rotated markers to
            // its edges.
            btn_content = new Frame
            {
                Padding = 0,
                CornerRadius = 0f,
                HasShadow = false,
                IsClippedToBounds = true,
                BorderColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                Content = content_layout
            };
            // Outer frame whose 1-unit padding lets its 30%-black background show as a thin border
            // around btn_content.
            var btn = new Frame()
            {
                Padding = 1,
                HasShadow = false,
                CornerRadius = 0,
                BackgroundColor = Color.Black.MultiplyAlpha(.3),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = btn_content
            };

            // Progress strip above, tile below, with no gap between them.
            Content = new StackLayout()
            {
                Spacing = 0,
                Children = {
                    abs_layout,
                    btn
                }
            };
        }

        /// <summary>
        /// Builds a two-phase cycle whose callbacks ignore the interpolated value and only assign
        /// colors. They read ChairColor and TextColor at each tick. With the 1500 ms length used by
        /// Commit, the first 25% (375 ms) shows inverted colors (background TextColor, text
        /// ChairColor). The remaining 1125 ms restores the normal pairing.
        /// </summary>
        Animation GenerateAnimation()
        {
            var rootAnimation = new Animation();
            var firstAnimation = new Animation(v =>
            {
                btn_content.BackgroundColor = TextColor;
                chair_info_lbl.TextColor = ChairColor;
            }, 0, 1);
            var secondAnimation = new Animation(v =>
            {
                btn_content.BackgroundColor = ChairColor;
                chair_info_lbl.TextColor = TextColor;
            }, 0, 1);
            rootAnimation.Add(0, .25, firstAnimation);
            rootAnimation.Add(.25, 1, secondAnimation);

            return rootAnimation;
        }

        /// <summary>
        /// The bar is built from two star columns that are cleared and re-added on each change, so
        /// the grid never holds more than two. For example, 0.3 gives widths 0.3* and 0.7*, and
        /// color_bar in column 0 covers 30% of the strip. A value of 1.7 is clamped to 1, giving 1*
        /// and 0*; -0.2 is clamped to 0.
        /// </summary>
        private static void ProgressChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = (obj as LightBarChairView);
            double val = (double)newValue;
            val = Math.Max(Math.Min(val, 1), 0);
            view.progress_bar.ColumnDefinitions.Clear();
            view.progress_bar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(val, GridUnitType.Star)
            });
            view.progress_bar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1 - val, GridUnitType.Star)
            });

            // color_bar is added only on the first change; later calls only resize the columns.
            if (!view.progress_bar.Children.Contains(view.color_bar))
                view.progress_bar.Children.Add(view.color_bar, 0, 0);
        }

        /// <summary>
        /// While flashing, the running animation is aborted and a new one is committed with rate 1,
        /// length 1500 and a repeat callback that always returns true. It therefore loops until
        /// FlashingChanged aborts it, restarting from the inverted phase. Otherwise the new color
        /// is applied straight to the frame background.
        /// </summary>
        private static void ChairColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = (obj as LightBarChairView);
            if (view.Flashing)
            {
                view.btn_content.AbortAnimation("Flashing");
                view.GenerateAnimation().Commit(view.btn_content, "Flashing", 1, 1500, repeat: () => { return true; });
            }
            else
            {
                view.btn_content.BackgroundColor = (Color)newValue;
            }
        }

        /// <summary>
        /// Same pattern as ChairColorChanged: it restarts the looping animation while flashing, and
        /// otherwise sets the info label's text color directly.
        /// </summary>
        private static void TextColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = (obj as LightBarChairView);
            if (view.Flashing)
            {
                view.btn_content.AbortAnimation("Flashing");
                view.GenerateAnimation().Commit(view.btn_content, "Flashing", 1, 1500, repeat: () => { return true; });
            }
            else
            {
                view.chair_info_lbl.TextColor = (Color)newValue;
            }
        }

        /// <summary>
        /// Turning flashing on stops any running "Flashing" animation on btn_content before
        /// committing a fresh loop. Turning it off aborts the loop and writes back the current
        /// ChairColor and TextColor. This undoes whichever phase the animation last applied, which
        /// may be the inverted one.
        /// </summary>
        private static void FlashingChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = (obj as LightBarChairView);
            if ((bool)newValue)
            {
                view.btn_content.AbortAnimation("Flashing");
                view.GenerateAnimation().Commit(view.btn_content, "Flashing", 1, 1500, repeat: () => { return true; });
            }
            else
            {
                view.btn_content.AbortAnimation("Flashing");
                view.btn_content.BackgroundColor = view.ChairColor;
                view.chair_info_lbl.TextColor = view.TextColor;
            }
        }
    }
}
