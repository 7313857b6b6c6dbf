/*
 * Shows an SVG icon above a small text label as a tappable tile. It exposes the icon resource,
 * icon color mapping, label text and label color as bindable properties. Each property's change
 * callback copies the new value onto the inner SvgImage or Label, so setting these properties is
 * how the children are updated. A tap plays a short scale pulse on the content and raises Clicked.
 */
using System;

using Xamarin.Forms;

using NControl.Controls;

using MineVik.MineVik.Resources.SVG;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class SvgIconDescView : ContentView
    {
        /// <summary>
        /// Each property has a propertyChanged callback, which Xamarin.Forms calls only when the
        /// value actually changes; assigning the default (an empty string, or White for TextColor)
        /// to a fresh instance therefore never reaches the child.
        /// </summary>
        public static readonly BindableProperty SvgResourceProperty = BindableProperty.Create("SvgResource", typeof(string), typeof(SvgIconDescView), string.Empty, BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), new BindableProperty.BindingPropertyChangedDelegate(OnSvgResourceChanged));
        public static readonly BindableProperty ColorMappingProperty = BindableProperty.Create("ColorMapping", typeof(string), typeof(SvgIconDescView), string.Empty, BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), new BindableProperty.BindingPropertyChangedDelegate(OnColorMappingChanged));
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(SvgIconDescView), string.Empty, BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), new BindableProperty.BindingPropertyChangedDelegate(OnDescriptionChanged));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(SvgIconDescView), Color.White, BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), new BindableProperty.BindingPropertyChangedDelegate(OnTextColorChanged));

        public string SvgResource
        {
            get { return (string)GetValue(SvgResourceProperty); }
            set { SetValue(SvgResourceProperty, value); }
        }

        public string ColorMapping
        {
            get { return (string)GetValue(ColorMappingProperty); }
            set { SetValue(ColorMappingProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Created in the constructor, before any property can be set from outside; the static
        /// callbacks rely on this when they use these fields.
        /// </summary>
        SvgImage svg_img;
        Label desc;

        public event EventHandler Clicked;

        public SvgIconDescView()
        {
            svg_img = new SvgImage
            {
                SvgAssemblyType = typeof(ResourceLoader),
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Because the callback doesn't run for a value equal to the default, the label is
            // seeded from TextColor here, which is White until set.
            desc = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = TextColor,
                FontSize = 10
            };

            StackLayout layout = new StackLayout
            {
                Children = { svg_img, desc },
                Spacing = 5,
            };

            // A tap starts the pulse without awaiting it and then raises Clicked at once, so
            // handlers run while the 100 ms animation is still playing.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(delegate ()
                {
                    ClickAnimation(layout);
                    OnClicked();
                }),
            });

            // A requested width of 60 gives each tile the same footprint in a horizontal row.
            WidthRequest = MinimumWidthRequest = 60;
            Content = layout;
        }

        private static void OnSvgResourceChanged(BindableObject obj, object oldValue, object newValue)
        {
            // A callback on an object that isn't an SvgIconDescView is ignored rather than
            // throwing.
            SvgIconDescView svg = obj as SvgIconDescView;
            if (svg != null)
            {
                svg.svg_img.SvgResource = (string)newValue;
            }
        }

        private static void OnColorMappingChanged(BindableObject obj, object oldValue, object newValue)
        {
            SvgIconDescView svg = obj as SvgIconDescView;
            if (svg != null)
            {
                svg.svg_img.ColorMapping = (string)newValue;
            }
        }

        private static void OnDescriptionChanged(BindableObject obj, object oldValue, object newValue)
        {
            SvgIconDescView svg = obj as SvgIconDescView;
            if (svg != null)
            {
                svg.desc.Text = (string)newValue;
            }
        }

        private static void OnTextColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            SvgIconDescView svg = obj as SvgIconDescView;
            if (svg != null)
            {
                svg.desc.TextColor = (Color)newValue;
            }
        }

        /// <summary>The brief shrink ViewButton plays on a tap.</summary>
        static async void ClickAnimation(View view)
        {
            // Shrinks to 90% over 50 ms, then returns to full size over another 50 ms.
            await view.ScaleTo(0.9, 50);
            await view.ScaleTo(1, 50);
        }

        /// <summary>
        /// Raises nothing when there are no subscribers; otherwise it passes EventArgs.Empty.
        /// </summary>
        private void OnClicked()
        {
            if (Clicked != null)
            {
                Clicked(this, EventArgs.Empty);
            }
        }
    }
}
