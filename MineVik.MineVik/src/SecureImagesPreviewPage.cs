/*
 * Shows a full-screen image preview with three stacked image slots, plus a sliding title bar for
 * going back and saving. The slots' images, loading spinners and the bar's labels all come from
 * view-model bindings. A pan over the transparent overlay only raises NextImage or PreviousImage.
 * The slots move later, when an "UpdatePreviewImage" message carrying "true" or "false" arrives;
 * UpdateImageInfo then animates the slots and advances current_image. The title bar starts above
 * the top edge, slides in on appearing, toggles on tap, reappears after each pan, and is hidden
 * again by a shared four-second timer.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using NControl.Controls;

using MineVik.Data;
using MineVik.DataModel;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Utils;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Converters;
using MineVik.Data.Core;
using MineVik.MobileShared;
using MineVik.MobileShared.Resources.SVG;
using System.Runtime.CompilerServices;

namespace MineVik.MineVik
{
    /// <summary>
    /// Expects a binding context exposing the Preview* image, loading, message and swiping
    /// properties plus ImageDownloadable; the page itself only tracks which of its three slots is
    /// on screen.
    /// </summary>
    public class SecureImagesPreviewPage : BaseContentPage
    {
        /// <summary>
        /// Raised when a completed pan ends at least 40 units to the left (NextImage) or right
        /// (PreviousImage); the page moves no slot until an UpdatePreviewImage message arrives.
        /// </summary>
        public event EventHandler<EventArgs> NextImage;
        public event EventHandler<EventArgs> PreviousImage;

        /// <summary>
        /// Raised only after the save tap passes the opacity check and the storage permission
        /// check.
        /// </summary>
        public event EventHandler<EventArgs> SaveImage;

        /// <summary>
        /// Static, so all instances share this one field; each SetupContent overwrites it, and the
        /// static TitleBarTimer acts on whichever bar the most recently built page stored.
        /// </summary>
        static AbsoluteLayout title_bar;

        /// <summary>
        /// Cumulative horizontal pan distance from the latest Running update, read when the pan
        /// completes.
        /// </summary>
        double total_change = 0f;
        Image image_one;
        Image image_two;
        Image image_three;
        /// <summary>
        /// Slot currently centered on screen; starts at PreviewImageTwo, the only slot not created
        /// at Opacity 0, and each UpdateImageInfo call moves it one step around the three slots.
        /// </summary>
        PreviewImageIndex current_image;

        ActivityIndicator one_ai;
        ActivityIndicator two_ai;
        ActivityIndicator three_ai;
        WebViewFilePreviewer web_view;
        Label message_date;
        Label message_owner;
        AbsoluteLayout image_layer;
        /// <summary>
        /// Horizontal distance used to push a slot off screen.
        /// </summary>
        double trans_x_offset;


        public SecureImagesPreviewPage()
        {
            Title = "Not visible";

            HideNavBar = true;

            // Taking the larger page dimension keeps a translated slot fully off screen in both
            // portrait and landscape; the value is only assigned here, so it is not recalculated
            // on rotation.
            trans_x_offset = (App.PageWidth > App.PageHeight) ? App.PageWidth : App.PageHeight;
            // The message sender is itself the payload: a string parsed as a bool. Boolean.Parse
            // accepts "true" or "false" in any letter case and throws on other text or null, and
            // that exception would be thrown inside the main-thread callback.
            MessagingCenter.Subscribe<string>(this, "UpdatePreviewImage", (swipe_right) =>
            {
                // Marshalled to the main thread because UpdateImageInfo changes view properties
                // and starts animations.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var swipe_value = Boolean.Parse(swipe_right);
                    UpdateImageInfo(swipe_value);
                });
            });

            SetupContent();
            // Set after the slots exist, matching image_two being the only slot created fully
            // opaque.
            current_image = PreviewImageIndex.PreviewImageTwo;
        }
        void SetupContent()
        {
            // Slots one and three start transparent, so only slot two shows at first.
            image_one = new Image()
            {
                Opacity = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            image_one.SetBinding(Image.SourceProperty, "PreviewImageOne");

            one_ai = new ActivityIndicator()
            {
                Color = Color.White,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Each spinner's visibility follows its slot's loading flag; it is added to
            // image_layer right after its image so it is drawn over that image.
            one_ai.SetBinding(VisualElement.IsVisibleProperty, "PreviewImageOneLoading");

            image_two = new Image()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            image_two.SetBinding(Image.SourceProperty, "PreviewImageTwo");

            two_ai = new ActivityIndicator()
            {
                Color = Color.White,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            two_ai.SetBinding(VisualElement.IsVisibleProperty, "PreviewImageTwoLoading");

            image_three = new Image()
            {
                Opacity = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            image_three.SetBinding(Image.SourceProperty, "PreviewImageThree");

            three_ai = new ActivityIndicator()
            {
                Color = Color.White,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            three_ai.SetBinding(VisualElement.IsVisibleProperty, "PreviewImageThreeLoading");

            image_layer = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Children added later are drawn on top, so the initial stack from bottom is three,
            // two, one, with one on top but transparent. The (0,0,1,1) bounds with
            // AbsoluteLayoutFlags.All make each child fill the layer.
            image_layer.Children.Add(image_three, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            image_layer.Children.Add(three_ai, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            image_layer.Children.Add(image_two, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            image_layer.Children.Add(two_ai, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            image_layer.Children.Add(image_one, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            image_layer.Children.Add(one_ai, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Transparent overlay above the images that receives the pan and tap gestures; when
            // PreviewEnableSwiping is false the overlay is hidden and neither gesture fires.
            ContentView image_touch = new ContentView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            image_touch.SetBinding(ContentView.IsVisibleProperty, "PreviewEnableSwiping");

            var pan_gesture = new PanGestureRecognizer();
            pan_gesture.PanUpdated += OnPanUpdated;
            image_touch.GestureRecognizers.Add(pan_gesture);

            title_bar = BuildTitleBar();
            // Starts one bar height (55) above its resting place, i.e. hidden; OnAppearing slides
            // it in.
            title_bar.TranslationY = -55;
            // A tap on the overlay toggles the bar between shown and hidden.
            image_touch.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    TranslateTitleBar();
                })
            });

            var title_bar_gradient = new BoxView()
            {
                BackgroundColor = Color.Black,
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                TranslationY = -55,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };

            web_view = new WebViewFilePreviewer()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var master_layout = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Stacking order: images at the bottom, then the gesture overlay, then the title bar,
            // so the bar's back and save targets sit above the overlay.
            master_layout.Children.Add(image_layer, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            master_layout.Children.Add(image_touch, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            master_layout.Children.Add(title_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            master_layout.Children.Add(title_bar_gradient, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            BackgroundColor = Color.Black;
            Content = master_layout;
        }
        /// <summary>
        /// Rotates the three slots one step and animates the change. swipe_right true maps
        /// One→Three, Two→One, Three→Two; false maps One→Two, Two→Three, Three→One. Each branch
        /// fully resets the incoming slot and its spinner, hides the idle third slot, and sets
        /// current_image at once. The 250 ms animations are not awaited, so they run together and
        /// the method returns before they end.
        /// </summary>
        void UpdateImageInfo(bool swipe_right)
        {
            // Right swipe: the incoming slot starts one offset to the left at full size and
            // opacity, then slides to center while the current slot fades and shrinks to nothing
            // in place.
            if (swipe_right)
            {
                if (current_image == PreviewImageIndex.PreviewImageOne)
                {
                    image_three.TranslationX = -trans_x_offset;
                    image_three.Scale = 1;
                    image_three.Opacity = 1;

                    three_ai.TranslationX = -trans_x_offset;
                    three_ai.Scale = 1;
                    three_ai.Opacity = 1;

                    image_two.Opacity = 0;
                    two_ai.Opacity = 0;

                    image_one.FadeTo(0, 250);
                    one_ai.FadeTo(0, 250);

                    image_one.ScaleTo(0, 250);
                    one_ai.ScaleTo(0, 250);

                    image_three.TranslateTo(0, 0, 250);
                    three_ai.TranslateTo(0, 0, 250);

                    // Raising the outgoing slot, then the incoming one, then the idle one leaves
                    // the idle slot on top at opacity 0 and the incoming slot above the outgoing
                    // one; each spinner is raised right after its image so it stays over it.
                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    current_image = PreviewImageIndex.PreviewImageThree;
                    return;
                }
                // From Two, slot one slides in and slot three is the idle slot.
                if (current_image == PreviewImageIndex.PreviewImageTwo)
                {
                    image_one.TranslationX = -trans_x_offset;
                    image_one.Scale = 1;
                    image_one.Opacity = 1;

                    one_ai.TranslationX = -trans_x_offset;
                    one_ai.Scale = 1;
                    one_ai.Opacity = 1;

                    image_three.Opacity = 0;
                    three_ai.Opacity = 0;

                    image_two.FadeTo(0, 250);
                    two_ai.FadeTo(0, 250);

                    image_two.ScaleTo(0, 250);
                    two_ai.ScaleTo(0, 250);

                    image_one.TranslateTo(0, 0, 250);
                    one_ai.TranslateTo(0, 0, 250);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    current_image = PreviewImageIndex.PreviewImageOne;
                    return;
                }
                // From Three, slot two slides in and slot one is the idle slot.
                if (current_image == PreviewImageIndex.PreviewImageThree)
                {
                    image_two.TranslationX = -trans_x_offset;
                    image_two.Scale = 1;
                    image_two.Opacity = 1;

                    two_ai.TranslationX = -trans_x_offset;
                    two_ai.Scale = 1;
                    two_ai.Opacity = 1;

                    image_one.Opacity = 0;
                    one_ai.Opacity = 0;

                    image_three.FadeTo(0, 250);
                    three_ai.FadeTo(0, 250);

                    image_three.ScaleTo(0, 250);
                    three_ai.ScaleTo(0, 250);

                    image_two.TranslateTo(0, 0, 250);
                    two_ai.TranslateTo(0, 0, 250);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    current_image = PreviewImageIndex.PreviewImageTwo;
                    return;
                }
            }
            else
            {
                // Left swipe: the incoming slot starts centered at scale 0 and opacity 0 and grows
                // and fades in, while the current slot slides one offset to the left. For example,
                // from One, slot two grows in and slot one ends at TranslationX -trans_x_offset
                // until a later branch resets it.
                if (current_image == PreviewImageIndex.PreviewImageOne)
                {
                    image_two.TranslationX = 0;
                    image_two.Scale = 0;
                    image_two.Opacity = 0;

                    two_ai.TranslationX = 0;
                    two_ai.Scale = 0;
                    two_ai.Opacity = 0;

                    image_three.Opacity = 0;
                    three_ai.Opacity = 0;

                    image_one.TranslateTo(-trans_x_offset, 0, 250);
                    one_ai.TranslateTo(-trans_x_offset, 0, 250);

                    image_two.ScaleTo(1, 250);
                    two_ai.ScaleTo(1, 250);

                    image_two.FadeTo(1, 250);
                    two_ai.FadeTo(1, 250);

                    // Same raise order as the right-swipe branches: outgoing, incoming, then idle.
                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    current_image = PreviewImageIndex.PreviewImageTwo;
                    return;
                }
                // From Two, slot three grows in while slot two slides out; slot one is idle.
                if (current_image == PreviewImageIndex.PreviewImageTwo)
                {
                    image_three.TranslationX = 0;
                    image_three.Scale = 0;
                    image_three.Opacity = 0;

                    three_ai.TranslationX = 0;
                    three_ai.Scale = 0;
                    three_ai.Opacity = 0;

                    image_one.Opacity = 0;
                    one_ai.Opacity = 0;

                    image_two.TranslateTo(-trans_x_offset, 0, 250);
                    two_ai.TranslateTo(-trans_x_offset, 0, 250);

                    image_three.ScaleTo(1, 250);
                    three_ai.ScaleTo(1, 250);

                    image_three.FadeTo(1, 250);
                    three_ai.FadeTo(1, 250);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    current_image = PreviewImageIndex.PreviewImageThree;
                    return;
                }
                // From Three, slot one grows in while slot three slides out; slot two is idle.
                if (current_image == PreviewImageIndex.PreviewImageThree)
                {
                    image_one.TranslationX = 0;
                    image_one.Scale = 0;
                    image_one.Opacity = 0;

                    one_ai.TranslationX = 0;
                    one_ai.Scale = 0;
                    one_ai.Opacity = 0;

                    image_two.Opacity = 0;
                    two_ai.Opacity = 0;

                    image_three.TranslateTo(-trans_x_offset, 0, 250);
                    three_ai.TranslateTo(-trans_x_offset, 0, 250);

                    image_one.ScaleTo(1, 250);
                    one_ai.ScaleTo(1, 250);

                    image_one.FadeTo(1, 250);
                    one_ai.FadeTo(1, 250);

                    image_layer.RaiseChild(image_three);
                    image_layer.RaiseChild(three_ai);

                    image_layer.RaiseChild(image_one);
                    image_layer.RaiseChild(one_ai);

                    image_layer.RaiseChild(image_two);
                    image_layer.RaiseChild(two_ai);

                    current_image = PreviewImageIndex.PreviewImageOne;
                    return;
                }
            }
        }

        /// <summary>
        /// Builds the 55-high translucent bar, with the back target on the left, owner and date
        /// labels in the middle and the save target on the right; it also assigns message_owner and
        /// message_date.
        /// </summary>
        AbsoluteLayout BuildTitleBar()
        {
            var title_holder = new AbsoluteLayout()
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,

                BackgroundColor = Color.Black.MultiplyAlpha(0.56),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Transparent 55×55 tap target; it is added after back_content_cover, so it lies over
            // the arrow and takes the tap.
            var back_content = new ContentView()
            {
                HeightRequest = 55,
                WidthRequest = 55,

                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var back_arrow = new ArrowIcon()
            {
                Margin = new Thickness(0, 0, 0, 20),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            var back_content_cover = new ContentView()
            {
                Content = back_arrow
            };

            // OnExit runs before the pop, so the UpdatePreviewImage subscription is removed before
            // the page leaves the modal stack.
            back_content.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    OnExit();

                    await Navigation.PopModalAsync();
                })
            });

            message_owner = new Label()
            {
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            // Visibility comes from the same property passed through StringNullConverter; the text
            // is bound directly.
            message_owner.SetBinding(IsVisibleProperty, new Binding("PreviewMessageOwner", converter: new StringNullConverter()));
            message_owner.SetBinding(Label.TextProperty, "PreviewMessageOwner");

            message_date = new Label()
            {
                FontSize = 16,
                Opacity = 0.86,
                TextColor = Color.White
            };

            message_date.SetBinding(IsVisibleProperty, new Binding("PreviewMessageDate", converter: new StringNullConverter()));
            message_date.SetBinding(Label.TextProperty, "PreviewMessageDate");

            // Left padding of 65 clears the 55-wide back target with 10 units to spare.
            var label_holder = new StackLayout()
            {
                Padding = new Thickness(65, 0, 0, 0),
                Spacing = 0,

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            label_holder.Children.Add(message_owner);
            label_holder.Children.Add(message_date);

            // Embedded SVG loaded from ResourceLoader's assembly by a namespace-qualified name,
            // with black remapped to white so it shows on the dark bar.
            var save_icon = new SvgImage()
            {
                Margin = new Thickness(0, 0, 15, 0),
                SvgAssemblyType = typeof(ResourceLoader),
                SvgResource = typeof(ResourceLoader).Namespace + ".save.svg",
                ColorMapping = "#000000=#FFFFFF",
                WidthRequest = 35,
                MinimumWidthRequest = 35,
                HeightRequest = 35,
                MinimumHeightRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            save_icon.SetBinding(OpacityProperty, "ImageDownloadable");

            var download_wrapper = new ContentView()
            {
                Margin = new Thickness(0, 0, 15, 0),
                HeightRequest = 55,
                WidthRequest = 55,

                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The icon and its tap wrapper both take their opacity from ImageDownloadable, and the
            // tap handler reads the wrapper's opacity as the enabled state.
            download_wrapper.SetBinding(OpacityProperty, "ImageDownloadable");

            download_wrapper.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // Taps are ignored while the wrapper is fully transparent. Otherwise storage
                    // permission is awaited and, if granted, the toast is queued on the main
                    // thread before SaveImage is raised.
                    if (download_wrapper.Opacity > 0)
                    {
                        if (await App.Current.CheckStoragePermission())
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var saved_toast = new TextToast("Image saved to Downloads");
                                ToastLayout.ShowToast(saved_toast, ToastWrapper.Position.Mid);
                            });

                            OnSaveImage();
                        }
                    }
                })
            });

            title_holder.Children.Add(
                label_holder,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            // Position and height are proportional (top-left corner, full bar height), while the
            // width of 55 is in absolute units.
            title_holder.Children.Add(
                back_content_cover,
                new Rectangle(0, 0, 55, 1),
                AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

            title_holder.Children.Add(
                back_content,
                new Rectangle(0, 0, 55, 1),
                AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

            title_holder.Children.Add(
                save_icon,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            // Added last, so it lies over save_icon and receives the tap.
            title_holder.Children.Add(
                download_wrapper,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            return title_holder;
        }

        /// <summary>
        /// The bar starts at -55, so each time the page appears TranslateTitleBar slides it in and
        /// starts the auto-hide timer.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            TranslateTitleBar();
        }
        /// <summary>
        /// Only removes the message subscription; the back tap calls it before the modal pop.
        /// </summary>
        public override void OnExit()
        {
            MessagingCenter.Unsubscribe<string>(this, "UpdatePreviewImage");
        }
        /// <summary>
        /// Slides the bar to its shown position (already there if visible), then stops and starts
        /// the timer; called after every completed pan.
        /// </summary>
        async void RefreshTitleBar()
        {
            await title_bar.TranslateTo(0, 0, 250);

            TitleBarTimer.Stop();
            TitleBarTimer.Start();
        }
        /// <summary>
        /// The toggle is keyed on the exact position. Any TranslationY other than -55, including
        /// mid-animation values, counts as shown: the bar slides up and the timer stops. Only
        /// exactly -55 slides it down and starts the timer.
        /// </summary>
        async void TranslateTitleBar()
        {
            if (title_bar.TranslationY != -55)
            {
                await title_bar.TranslateTo(0, -55, 250);

                TitleBarTimer.Stop();
            }
            else
            {
                await title_bar.TranslateTo(0, 0, 250);

                TitleBarTimer.Start();
            }
        }


        /// <summary>
        /// Static and shared by all instances. After four seconds the callback stops the timer
        /// first, then slides the static title_bar up. For example, a bar shown by a tap with no
        /// further input hides four seconds later.
        /// </summary>
        public static readonly Timer TitleBarTimer = new Timer(TimeSpan.FromSeconds(4), async () =>
        {
            TitleBarTimer.Stop();
            await title_bar.TranslateTo(0, -55, 250);
        });
        /// <summary>
        /// Only the final horizontal distance matters, because each Running update overwrites
        /// total_change and Completed reads it.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    break;
                case GestureStatus.Running:
                    total_change = e.TotalX;
                    break;
                case GestureStatus.Completed:
                    // Threshold of 40 units either way. For example, a drag ending at TotalX -60
                    // raises NextImage, +45 raises PreviousImage, and -25 raises neither; every
                    // completed pan then shows the bar again.
                    if (total_change <= -40)
                    {
                        OnNextImage();
                    }
                    else if (total_change >= 40)
                    {
                        OnPreviousImage();
                    }

                    RefreshTitleBar();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Null-conditional invoke, so with no subscribers nothing happens; the same holds for the
        /// two helpers below.
        /// </summary>
        void OnNextImage()
        {
            NextImage?.Invoke(this, EventArgs.Empty);
        }
        void OnPreviousImage()
        {
            PreviousImage?.Invoke(this, EventArgs.Empty);
        }
        void OnSaveImage()
        {
            SaveImage?.Invoke(this, EventArgs.Empty);
        }
    }
}
