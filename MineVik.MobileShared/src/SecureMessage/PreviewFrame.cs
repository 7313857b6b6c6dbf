/*
 * Shows a square, round-cornered thumbnail that the user switches on and off by tapping. The frame
 * reads Selected, ThumbImage and Number from its BindingContext. A tap flips Selected. The change
 * callback then fades in a half-dark overlay and a numbered white circle and shrinks the frame, or
 * reverses all three, and FrameSelected is raised after that. The overlay and the number badge
 * ignore touches, so taps reach the frame's own recognizer.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.SecureMessage
{
    public class PreviewFrame : Frame
    {
        /// <summary>
        /// Side length used for both the thumbnail and the frame, so the image fills the frame
        /// exactly.
        /// </summary>
        private int thumb_dimen = 90;
        private BoxView overlay;
        private ViewButton number_layout;

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public event EventHandler<EventArgs> FrameSelected;

        public PreviewFrame()
        {
            // Data Binding
            this.SetBinding(SelectedProperty, "Selected");

            Image thumb = new Image
            {
                Margin = 0,
                Aspect = Aspect.AspectFill,
                HeightRequest = thumb_dimen,
                MinimumHeightRequest = thumb_dimen,
                WidthRequest = thumb_dimen,
                MinimumWidthRequest = thumb_dimen,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            // The ThumbImage value passes through ByteToImageFieldConverter to become the image
            // source.
            thumb.SetBinding(Image.SourceProperty,
                new Binding("ThumbImage", BindingMode.Default, new ByteToImageFieldConverter()));

            // This black layer stays at opacity 0 until selection, when it fades to 0.5 to darken
            // the thumbnail.
            overlay = new BoxView
            {
                Opacity = 0,
                Color = Color.Black,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Label label = new Label
            {
                FontSize = 16,
                Opacity = 0.86,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            label.SetBinding(Label.TextProperty, "Number");

            // Device.OnPlatform picks 30 on iOS, 40 on Android and 0 on Windows Phone for every
            // size request, so the circle behind the Number label is sized per platform.
            number_layout = new ViewButton
            {
                Padding = 0,
                ShapeType = ShapeType.Circle,
                Color = Color.White,
                StrokeWidth = 0,
                Opacity = 0,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Device.OnPlatform<int>(30, 40, 0),
                MinimumWidthRequest = Device.OnPlatform<int>(30, 40, 0),
                HeightRequest = Device.OnPlatform<int>(30, 40, 0),
                MinimumHeightRequest = Device.OnPlatform<int>(30, 40, 0),
                DisableClickAnimation = true,
                View = label
            };

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // All three children get the proportional rectangle (0,0,1,1), so each fills the whole
            // layout. Children added later draw on top, giving thumbnail, then overlay, then
            // badge.
            layout.Children.Add(thumb,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);
            layout.Children.Add(overlay,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);
            layout.Children.Add(number_layout,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            Padding = 0;
            CornerRadius = 5;
            HasShadow = false;
            // Clipping together with CornerRadius 5 rounds the thumbnail's corners as well as the
            // frame's.
            IsClippedToBounds = true;
            HeightRequest = thumb_dimen;
            MinimumHeightRequest = thumb_dimen;
            WidthRequest = thumb_dimen;
            MinimumWidthRequest = thumb_dimen;
            Content = layout;

            this.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // Selected is flipped before the event is raised, so FrameSelected handlers
                    // already see the new value. The two-way binding also writes it back to the
                    // bound item.
                    Selected = !Selected;
                    OnFrameSelected();
                })
            });
        }

        #region Data Binding

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(
                "Selected",
                typeof(bool),
                typeof(PreviewFrame),
                false,
                BindingMode.TwoWay,
                propertyChanged: OnSelectedChanged
            );

        /// <summary>
        /// Runs on every change of Selected, whether it comes from a tap or from the bound item.
        /// The three 100 ms animations are started without awaiting, so they run together. For
        /// example, selecting fades the overlay from 0 to 0.5 and the badge from 0 to 1, and scales
        /// the frame from 1 to 0.9.
        /// </summary>
        private static void OnSelectedChanged(BindableObject obj, object oldValue, object newValue)
        {
            PreviewFrame preview = (PreviewFrame)obj;

            if (preview.Selected)
            {
                preview.overlay.FadeTo(0.5, 100);
                preview.number_layout.FadeTo(1, 100);
                preview.ScaleTo(0.9, 100);
            }
            else
            {
                preview.overlay.FadeTo(0, 100);
                preview.number_layout.FadeTo(0, 100);
                preview.ScaleTo(1, 100);
            }
        }

        #endregion

        #region Event Raisers

        private void OnFrameSelected()
        {
            if (FrameSelected != null)
            {
                FrameSelected(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
