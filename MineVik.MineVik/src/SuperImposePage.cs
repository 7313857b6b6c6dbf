/*
 * Builds a page that overlays two patient images for comparison: image one sits above image two,
 * and a slider sets image one's opacity. Two side bars, bound to SideBySideViewModel, slide in
 * from the left and right to pick a timepoint and an image. Picking an image shows its thumbnail
 * on a miniature button and hands it to the view model, whose LeftImageLoaded and RightImageLoaded
 * events then deliver the full image bytes. Once both sides have an image, a button or an iOS
 * double tap toggles pan-zoom mode, where the miniature buttons choose which image, or both
 * together, receive pinch and pan gestures. The pinch and pan handlers share fields for scale,
 * mode and accumulated offset, and the layout overrides reapply those offsets and reposition the
 * side bars when the page size changes.
 */
using System;
using System.IO;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// All page state lives in fields shared by the gesture handlers, the mode switches and the
    /// layout overrides, so a change to one of these must be checked against the others.
    /// </summary>
    public class SuperImposePage : BaseContentPage
    {
        #region Fields

        /// <summary>
        /// Pinch bookkeeping. StartScale is the touched container's Scale when the pinch started,
        /// and LastScale is the most recent raw e.Scale, used to drop sudden jumps. The Other pair
        /// holds the matching values for the second container in both mode.
        /// </summary>
        double LastScale;
        double StartScale;
        double LastOtherScale;
        double OtherStartScale;

        /// <summary>
        /// pan_zoom_mode is the toggled mode. pan_mode is true only while a pan that began in
        /// pan-zoom mode is running, and a pinch start clears it. both_mode makes gestures move
        /// both images together. The img_*_selected flags record that each side has had an image
        /// chosen, which OnDoubleTapped requires before it will toggle.
        /// </summary>
        bool pan_mode = false;
        bool pan_zoom_mode = false;
        bool both_mode = false;
        bool img_one_selected = false;
        bool img_two_selected = false;

        /// <summary>
        /// Running totals of each container's committed pan offset in page units. They grow each
        /// time a pan ends, and ApplyTranslations writes them to the containers' TranslationX and
        /// TranslationY.
        /// </summary>
        double img_one_x_trans = 0;
        double img_one_y_trans = 0;
        double img_two_x_trans = 0;
        double img_two_y_trans = 0;

        /// <summary>
        /// Lowest scale a pinch may settle at; while fingers are down the scale may dip OVERSHOOT
        /// below it.
        /// </summary>
        const double MIN_SCALE = 1;
        /// <summary>
        /// Set per platform in the constructor; the highest scale a pinch may settle at.
        /// </summary>
        double MAX_SCALE;
        /// <summary>
        /// A pinch may go 0.15 below MIN_SCALE and 15% above MAX_SCALE before springing back on
        /// release. Twice this value, 0.3, is also the largest jump in raw pinch scale that is
        /// accepted.
        /// </summary>
        const double OVERSHOOT = 0.15;

        /// <summary>
        /// The two overlaid containers. image_one is added to the layout after image_two, so it
        /// draws on top, and its ImageOpacity follows the slider.
        /// </summary>
        HighlightImageContainer image_one;
        HighlightImageContainer image_two;
        SideBySideViewModel vm;
        SideBar left_pullout;
        SideBar right_pullout;
        Label name_lbl;
        ExtendedButton right_pullout_btn;
        ExtendedButton left_pullout_btn;
        StackLayout image_btn_layout;

        /// <summary>
        /// Miniature buttons shown only in pan-zoom mode. Their tap handlers keep exactly one of
        /// them Selected and decide which container receives gestures.
        /// </summary>
        MiniatureImageButton image_one_btn;
        MiniatureImageButton image_two_btn;
        MiniatureImageButton image_both_btn;

        /// <summary>
        /// Thumbnails inside the miniature buttons. img_one and img_two fill the single-image
        /// buttons, while img_both_one and img_both_two sit side by side in the both button.
        /// </summary>
        Image img_one;
        Image img_two;
        Image img_both_one;
        Image img_both_two;

        /// <summary>
        /// Last size seen by OnSizeAllocated, so its work runs only when the size actually changes.
        /// </summary>
        double _width;
        double _height;

        /// <summary>
        /// Whether each side bar is currently slid into view. OnSizeAllocated uses these to put
        /// each bar back at the right offset for a new size.
        /// </summary>
        bool left_bar_out = false;
        bool right_bar_out = false;
        ExtendedButton pan_zoom;

        StackLayout pullout_buttons_layout;

        /// <summary>
        /// Duration in milliseconds of the side bar slide animations.
        /// </summary>
        const int ANIM_MS = 500;

        /// <summary>
        /// Ratio of the touched container's scale to the other container's scale, captured at pinch
        /// start in both mode so the other container keeps the same proportion. Example: scales 2
        /// and 1 give a ratio of 2.
        /// </summary>
        double scale_ratio = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the view model for the patient, hooks its loading events, binds the page to it
        /// and builds the layout. The patient name is used only as the text of the name label.
        /// </summary>
        public SuperImposePage(string patient_id, string patient_name)
        {
            this.Title = Strings.title_super_impose;

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the largest settled zoom is 4 on iOS and 1.5 on Android.
            MAX_SCALE = Device.OnPlatform(4, 1.5, 0);

            vm = new SideBySideViewModel(patient_id);

            // When the first load finishes, the side bars, which were created with opacity 0,
            // become visible. If both sides have images to choose from, both bars slide fully into
            // view. Otherwise they stay hidden and only their pullout buttons are shown.
            vm.InitialPageLoadFinished += (object sender, EventArgs e) =>
            {
                left_pullout.Opacity = 1;
                right_pullout.Opacity = 1;

                if(vm.ImagesItemsSourceLeft != null && vm.ImagesItemsSourceLeft.Count > 0 && vm.ImagesItemsSourceRight != null && vm.ImagesItemsSourceRight.Count > 0)
                {
                    left_pullout.TranslateTo(0, 0, ANIM_MS, Easing.CubicOut);
                    // The right bar is half the page wide, so a translation of Width / 2 places it
                    // over the right half.
                    right_pullout.TranslateTo(Width / 2, 0, ANIM_MS, Easing.CubicOut);
                    left_bar_out = true;
                    right_bar_out = true;
                }
                else
                {
                    left_pullout.SetPulloutBtnVisibility(true);
                    right_pullout.SetPulloutBtnVisibility(true);
                }
            };

            // The image bytes arrive in ContentEventArgs.Content and are cast to a byte array. The
            // source is assigned on the main thread because it changes a UI element. The stream
            // factory wraps the captured array in a new MemoryStream each time the source is read.
            vm.LeftImageLoaded += (object sender, ContentEventArgs e) => 
                {
                    Device.BeginInvokeOnMainThread(() => {
                        var image_data = (byte[])e.Content;
                        this.image_one.Source = ImageSource.FromStream(() =>
                            {
                                return new MemoryStream(image_data);
                            });
                    });
                };

            // Same as the left handler, but it feeds the lower container, image_two.
            vm.RightImageLoaded += (object sender, ContentEventArgs e) => 
                {
                    Device.BeginInvokeOnMainThread(() => {
                        var image_data = (byte[])e.Content;
                        this.image_two.Source = ImageSource.FromStream(() =>
                            {
                                return new MemoryStream(image_data);
                            });
                    });
                };
            
            // Child views such as the side bars inherit this binding context, so the property
            // names passed to their Set...Binding calls refer to SideBySideViewModel properties.
            this.BindingContext = vm;
            
            SetupLayout(patient_name);
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Builds every view once and wires its handlers: the side bars, the pullout buttons, the
        /// name label, the opacity slider, the two overlaid containers, the flip and pan-zoom
        /// buttons, and the miniature buttons. It then stacks them all in one AbsoluteLayout inside
        /// the page's activity indicator.
        /// </summary>
        void SetupLayout(string name)
        {
            // The left bar starts invisible, with its pullout button hidden, until
            // InitialPageLoadFinished decides how to show it. Its bindings take the left timepoint
            // label, image list and busy flag from the view model.
            left_pullout = new SideBar
            {
                Opacity = 0
            };
            left_pullout.SetDropDownTextBinding("TimepointSelectionLeft");
            left_pullout.SetListSourceBinding("ImagesItemsSourceLeft");
            left_pullout.SetAIBusyBinding("IsLeftContentBusy");
            left_pullout.SetPulloutBtnText("<<");
            left_pullout.SetPulloutBtnVisibility(false);
            left_pullout.TimePointClicked += LeftTimepointClicked;
            // Choosing an image puts its thumbnail on the image-one and both miniature buttons and
            // hands the image to the view model, which later raises LeftImageLoaded with the full
            // bytes. The bars are then resized and this bar slides away. img_one_selected is set
            // only after the slide finishes, so pan-zoom mode cannot start before then.
            left_pullout.ImageClicked += async (object sender, ContentEventArgs e) =>
            {
                // left image clicked
                IPatientTimepointImage image = (IPatientTimepointImage)e.Content;
                // Each Image gets its own factory, so each one reads its own stream over the
                // thumbnail bytes.
                img_one.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(image.ThumbImage);
                    });
                img_both_one.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(image.ThumbImage);
                    });
                vm.LeftImageSelected(image);

                // The bars are resized to the current page before every slide, so the shown and
                // hidden offsets, which are fractions of Width, match the bar size.
                EditLayoutBounds(this.Width, this.Height);
                // A bar half the page wide, translated by -Width / 2, sits just off the left edge.
                await left_pullout.TranslateTo(-this.Width / 2, 0, ANIM_MS, Easing.CubicOut);
                left_pullout.SetPulloutBtnVisibility(true);
                img_one_selected = true;
                left_bar_out = false;
            };
            // The bar's own << button slides it away without choosing an image; the page's >>
            // button brings it back.
            left_pullout.PulloutClicked += (object sender, EventArgs e) => 
            {
                left_pullout.IsVisible = true;
                EditLayoutBounds(this.Width, this.Height);
                left_pullout.TranslateTo(-this.Width/2 , 0, ANIM_MS, Easing.CubicOut);
                left_bar_out = false;
            };

            // The right bar mirrors the left one but is bound to the right-side view model
            // properties.
            right_pullout = new SideBar
            {
                Opacity = 0
            };
            right_pullout.SetDropDownTextBinding("TimepointSelectionRight");
            right_pullout.SetListSourceBinding("ImagesItemsSourceRight");
            right_pullout.SetAIBusyBinding("IsRightContentBusy");
            right_pullout.SetPulloutBtnText(">>");
            right_pullout.SetPulloutBtnVisibility(false);
            right_pullout.TimePointClicked += RightTimepointClicked;
            // Mirrors the left handler for image two: it puts the thumbnails on the image-two and
            // both buttons, calls RightImageSelected, slides the bar out and then sets
            // img_two_selected.
            right_pullout.ImageClicked += async (object sender, ContentEventArgs e) =>
            {
                // right image clicked
                IPatientTimepointImage image = (IPatientTimepointImage)e.Content;
                img_two.Source = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(image.ThumbImage);
                });
                img_both_two.Source = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(image.ThumbImage);
                });
                vm.RightImageSelected(image);

                EditLayoutBounds(this.Width, this.Height);
                // Width * 1.5 moves a bar whose left edge starts at 0 fully past the right edge.
                await right_pullout.TranslateTo(this.Width * 1.5, 0, ANIM_MS, Easing.CubicIn);
                right_pullout.SetPulloutBtnVisibility(true);
                img_two_selected = true;
                right_bar_out = false;
            };
            right_pullout.PulloutClicked += (object sender, EventArgs e) =>
            {
                right_pullout.IsVisible = true;
                EditLayoutBounds(this.Width, this.Height);
                right_pullout.TranslateTo(this.Width * 1.5, 0, ANIM_MS, Easing.CubicIn);
                right_bar_out = false;
            };

            // Page-level button that brings the left bar back into view at translation 0.
            left_pullout_btn = new ExtendedButton
            {
                Text = ">>",
                Margin = 10,
                WidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            left_pullout_btn.Clicked += (object sender, EventArgs e) => 
            {
                left_pullout.IsVisible = true;
                EditLayoutBounds(this.Width, this.Height);
                left_pullout.TranslateTo(0, 0, ANIM_MS, Easing.CubicOut);
                left_bar_out = true;
            };

            // Page-level button that brings the right bar back over the right half of the page.
            right_pullout_btn = new ExtendedButton
            {
                Text = "<<",
                Margin = 10,
                WidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                TextColor = Color.White,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            right_pullout_btn.Clicked += (object sender, EventArgs e) => 
            {
                right_pullout.IsVisible = true;
                EditLayoutBounds(this.Width, this.Height);
                right_pullout.TranslateTo(this.Width / 2, 0, ANIM_MS, Easing.CubicOut);
                right_bar_out = true;
            };

            // Patient name label. On phones it fades out in landscape and in pan-zoom mode, and
            // fades back in when leaving either.
            name_lbl = new Label
            {
                Text = name,
                FontSize = 18,
                Margin = 10,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            pullout_buttons_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { left_pullout_btn, name_lbl, right_pullout_btn }
            };

            // The slider sets only image one's opacity, from 0, where image two shows fully, to 1,
            // where image one is opaque. The start value of 0.5 is also copied into image_one
            // below.
            var transparent_slider = new Slider
            {
                Minimum = 0,
                Maximum = 1,
                Value = 0.5,
                Margin = new Thickness(10, 0, 10, 10),
                VerticalOptions = LayoutOptions.End
            };
            transparent_slider.ValueChanged += TransparencyChangedEvent;

            // Every child is added with the proportional rectangle (0,0,1,1), so it spans the
            // whole layout and its own options place it within that space. Clipping keeps zoomed
            // or panned images inside the page.
            var img_layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };

            // toggle PanZoomMode
            // allows pan and zoom on images
            pan_zoom = new ExtendedButton
            {
                Text = Strings.btn_pan_zoom,
                WidthRequest = 100,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 40, 0, 0),
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            // The button toggles the mode through the same path as the iOS double tap, including
            // the check that both images are chosen.
            pan_zoom.Clicked += (object sender, EventArgs e) =>
                {
                    OnDoubleTapped();
                };

            // Each container is a square whose side is the shorter page dimension minus 30;
            // OnAppearing recomputes this from the page's own size. It starts input transparent,
            // so touches pass through until pan-zoom mode enables it.
            image_one = new HighlightImageContainer
            {
                ImageOpacity = transparent_slider.Value,
                ImageWidthRequest = (App.PageWidth < App.PageHeight ? App.PageWidth : App.PageHeight) - 30,
                ImageHeightRequest = (App.PageWidth < App.PageHeight ? App.PageWidth : App.PageHeight) - 30,
                InputTransparent = true,
                HighlightColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // On iOS the pan and pinch recognizers are attached once here, and the mode is
            // controlled through InputTransparent and the mode flags. On Android the recognizers
            // are added and cleared as the mode and the selected miniature button change.
            if(Device.RuntimePlatform == Device.iOS)
            {
                PanGestureRecognizer piogr = new PanGestureRecognizer();
                piogr.PanUpdated += OnPanUpdated;
                image_one.GestureRecognizers.Add(piogr);

                PinchGestureRecognizer pigr = new PinchGestureRecognizer();
                pigr.PinchUpdated += OnPinched;
                image_one.GestureRecognizers.Add(pigr);
            }

            image_two = new HighlightImageContainer
            {
                ImageWidthRequest = (App.PageWidth < App.PageHeight ? App.PageWidth : App.PageHeight) - 30,
                ImageHeightRequest = (App.PageWidth < App.PageHeight ? App.PageWidth : App.PageHeight) - 30,
                InputTransparent = true,
                HighlightColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                PanGestureRecognizer ptwogr = new PanGestureRecognizer();
                ptwogr.PanUpdated += OnPanUpdated;
                image_two.GestureRecognizers.Add(ptwogr);

                PinchGestureRecognizer ptgr = new PinchGestureRecognizer();
                ptgr.PinchUpdated += OnPinched;
                image_two.GestureRecognizers.Add(ptgr);
            }

            global::MineVik.MobileShared.Views.ImageButton flip_button = new global::MineVik.MobileShared.Views.ImageButton
            {
                Image = "flip.png",
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 45),
                CornerRadius = 6,
                ImageWidth = 30,
                ImageHeight = 30,
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                HeightRequest = 48,
                MinimumHeightRequest = 48,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                ButtonColor = Color.FromHex(Colors.primary)
            };
            // Mirrors the chosen image or images by setting a 180 degree rotation around the
            // vertical axis. With no miniature button selected, nothing changes.
            flip_button.Clicked += delegate(object sender, EventArgs e)
            {
                if(image_one_btn.Selected)
                {
                    image_one.RotationY = 180;
                } 
                else if(image_two_btn.Selected)
                {
                    image_two.RotationY = 180;
                }
                else if (image_both_btn.Selected)
                {
                    image_one.RotationY = 180;
                    image_two.RotationY = 180;
                }
            };

            img_one = new Image
            {
                WidthRequest = 40,
                MinimumWidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Red-backed button for image one; the container gets the matching red highlight when
            // it is chosen.
            image_one_btn = new MiniatureImageButton(img_one)
            {
                BackgroundColor = Color.Red,
                WidthRequest = 44,
                MinimumWidthRequest = 44,
                HeightRequest = 44,
                MinimumHeightRequest = 44
            };
            // Selecting image one means only its container accepts input and image two's highlight
            // is cleared. On Android all recognizers are cleared, and fresh pan and pinch
            // recognizers are put on image one only.
            image_one_btn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        image_one_btn.Selected = true;
                        image_two_btn.Selected = false;
                        image_both_btn.Selected = false;
                        both_mode = false;
                        image_two.HighlightColor = Color.Transparent;

                        image_one.InputTransparent = false;
                        image_two.InputTransparent = true;

                        if(Device.RuntimePlatform == Device.Android) {
                            image_one.GestureRecognizers.Clear();
                            image_two.GestureRecognizers.Clear();

                            PanGestureRecognizer pgr = new PanGestureRecognizer();
                            pgr.PanUpdated += OnPanUpdated;
                            image_one.GestureRecognizers.Add(pgr);

                            PinchGestureRecognizer gr = new PinchGestureRecognizer();
                            gr.PinchUpdated += OnPinched;
                            image_one.GestureRecognizers.Add(gr);
                        }

                        image_one.HighlightColor = Color.Red;

                    })
                });

            img_two = new Image
            {
                WidthRequest = 40,
                MinimumWidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Blue-backed button for image two; the container gets the matching blue highlight
            // when it is chosen.
            image_two_btn = new MiniatureImageButton(img_two)
            {
                BackgroundColor = Color.Blue,
                WidthRequest = 44,
                MinimumWidthRequest = 44,
                HeightRequest = 44,
                MinimumHeightRequest = 44
            };
            // Selecting image two mirrors the image-one case with the containers swapped.
            image_two_btn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        image_one_btn.Selected = false;
                        image_two_btn.Selected = true;
                        image_both_btn.Selected = false;
                        both_mode = false;
                        image_one.HighlightColor = Color.Transparent;

                        image_one.InputTransparent = true;
                        image_two.InputTransparent = false;

                        if(Device.RuntimePlatform == Device.Android) {
                            image_one.GestureRecognizers.Clear();
                            image_two.GestureRecognizers.Clear();

                            PanGestureRecognizer pgr = new PanGestureRecognizer();
                            pgr.PanUpdated += OnPanUpdated;
                            image_two.GestureRecognizers.Add(pgr);

                            PinchGestureRecognizer gr = new PinchGestureRecognizer();
                            gr.PinchUpdated += OnPinched;
                            image_two.GestureRecognizers.Add(gr);
                        }
                        image_two.HighlightColor = Color.Blue;

                    })
                });

            img_both_one = new Image
            {
                WidthRequest = 20,
                MinimumWidthRequest = 20,
                HeightRequest = 20,
                MinimumHeightRequest = 20,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            img_both_two = new 
                Image
                {
                    WidthRequest = 20,
                    MinimumWidthRequest = 20,
                    HeightRequest = 20,
                    MinimumHeightRequest = 20,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
            // Two 20-wide thumbnails sit side by side to fill the both button's 40-wide content.
            var image_both_layout = new StackLayout
                            {
                                WidthRequest = 40,
                                MinimumWidthRequest = 40,
                                HeightRequest = 40,
                                MinimumHeightRequest = 40,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                BackgroundColor = Color.White,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                InputTransparent = true,
                                Children =
                                {
                                    img_both_one,
                                    img_both_two
                                }
                            };
            image_both_btn = new MiniatureImageButton(image_both_layout)
            {
                BackgroundColor = Color.Purple,
                WidthRequest = 44,
                MinimumWidthRequest = 44,
                HeightRequest = 44,
                MinimumHeightRequest = 44
            };
            // Selecting both lets both containers take input and gives them the purple highlight,
            // and both_mode makes pinch and pan drive the two together. On Android each container
            // gets its own pan and pinch recognizers, so whichever one is touched becomes the
            // sender.
            image_both_btn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        image_one_btn.Selected = false;
                        image_two_btn.Selected = false;
                        image_both_btn.Selected = true;
                        both_mode = true;
                        image_one.HighlightColor = Color.Purple;
                        image_two.HighlightColor = Color.Purple;

                        image_one.InputTransparent = false;
                        image_two.InputTransparent = false;

                        if(Device.RuntimePlatform == Device.Android) {
                            image_one.GestureRecognizers.Clear();
                            image_two.GestureRecognizers.Clear();

                            PanGestureRecognizer pgr = new PanGestureRecognizer();
                            pgr.PanUpdated += OnPanUpdated;
                            image_one.GestureRecognizers.Add(pgr);

                            PinchGestureRecognizer gr = new PinchGestureRecognizer();
                            gr.PinchUpdated += OnPinched;
                            image_one.GestureRecognizers.Add(gr);

                            PanGestureRecognizer pgr2 = new PanGestureRecognizer();
                            pgr2.PanUpdated += OnPanUpdated;
                            image_two.GestureRecognizers.Add(pgr2);

                            PinchGestureRecognizer gr2 = new PinchGestureRecognizer();
                            gr2.PinchUpdated += OnPinched;
                            image_two.GestureRecognizers.Add(gr2);
                        }

                    })
                });

            // The miniature buttons start hidden and input transparent. PanZoomModeOn fades them
            // in and makes them tappable, and PanZoomModeOff reverses that.
            image_btn_layout = new StackLayout
            {
                Spacing = 0,
                Opacity = 0,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, 45),
                Children =
                {
                    image_one_btn,
                    image_two_btn,
                    image_both_btn
                } 
            };

            // Child order sets drawing order, with later children drawn above earlier ones. So
            // image_one covers image_two, and the side bars, added last, cover everything.
            img_layout.Children.Add(name_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(image_two, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(image_one, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(image_btn_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(pan_zoom, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(left_pullout_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(right_pullout_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(transparent_slider, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(left_pullout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            img_layout.Children.Add(right_pullout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // iOS double tap to toggle PanZoom
            if(Device.RuntimePlatform == Device.iOS) {
                // On iOS a double tap on the image area goes through the same toggle as the
                // pan-zoom button.
                img_layout.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 2,
                        Command = new Command(() =>
                            {
                                OnDoubleTapped();
                            })
                    });
            }

            // The layout is hosted in the base page's ActivityIndicator view, which becomes the
            // page content.
            ActivityIndicator.Content = img_layout;
            ActivityIndicator.IsClippedToBounds = true;
            this.Content = ActivityIndicator;
        }

        /// <summary>
        /// Enters pan-zoom mode. It is called only from OnDoubleTapped after pan_zoom_mode has been
        /// set. It selects image one by default, moves the controls for the phone layout and shows
        /// the miniature buttons.
        /// </summary>
        void PanZoomModeOn()
        {
            // In portrait the navigation bar is hidden here; in landscape OnSizeAllocated already
            // hides it.
            if(Height > Width)
            {
                HideNavBar = true;
            }
            pan_zoom.Text = Strings.btn_exit;
            image_one_btn.Selected = true;
            image_two_btn.Selected = false;
            image_both_btn.Selected = false;

            // Android gets recognizers on image one to match the default selection; iOS already
            // has them from SetupLayout.
            if (Device.RuntimePlatform == Device.Android)
            {
                PanGestureRecognizer pgr = new PanGestureRecognizer();
                pgr.PanUpdated += OnPanUpdated;
                image_one.GestureRecognizers.Add(pgr);

                PinchGestureRecognizer gr = new PinchGestureRecognizer();
                gr.PinchUpdated += OnPinched;
                image_one.GestureRecognizers.Add(gr);
            }

            // On phones the name label fades out and the pan-zoom button moves up. In portrait it
            // moves 20 on iOS and 30 on Android, and on iOS the pullout buttons drop by 10; in
            // landscape it moves up 30.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                name_lbl.FadeTo(0, 100);
                if (Width < Height)
                {
                    pan_zoom.TranslateTo(0, Device.OnPlatform(-20, -30, 0), 100);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        right_pullout_btn.TranslateTo(0, 10, 100);
                        left_pullout_btn.TranslateTo(0, 10, 100);
                    }
                }
                else
                {
                    pan_zoom.TranslateTo(0, -30, 100);
                }
            }
            image_btn_layout.FadeTo(1, 100);
            image_btn_layout.InputTransparent = false;
            image_one.HighlightColor = Color.Red;

            // Only image one accepts touches until another miniature button is chosen.
            image_one.InputTransparent = false;
            image_two.InputTransparent = true;
        }

        /// <summary>
        /// Leaves pan-zoom mode and undoes PanZoomModeOn. It restores the portrait navigation bar,
        /// clears both_mode and, on Android, all recognizers, moves the phone controls back, hides
        /// the miniature buttons and clears the highlights. Pan offsets and scales are kept.
        /// </summary>
        void PanZoomModeOff()
        {
            if(Height > Width)
            {
                HideNavBar = false;
            }
            pan_zoom.Text = Strings.btn_pan_zoom;
            both_mode = false;

            if (Device.RuntimePlatform == Device.Android)
            {
                image_one.GestureRecognizers.Clear();
                image_two.GestureRecognizers.Clear();
            }

            if (Device.Idiom != TargetIdiom.Tablet)
            {
                if (Height > Width)
                {
                    name_lbl.FadeTo(1, 100);
                    pan_zoom.TranslateTo(0, 0, 100);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    right_pullout_btn.TranslateTo(0, 0, 100);
                    left_pullout_btn.TranslateTo(0, 0, 100);
                }

            }
            image_btn_layout.FadeTo(0, 100);
            image_btn_layout.InputTransparent = true;
            image_one.HighlightColor = Color.Transparent;
            image_two.HighlightColor = Color.Transparent;

            // On iOS the recognizers stay attached but have no effect outside pan-zoom mode:
            // OnPinched returns early, and a pan start copies the false pan_zoom_mode into
            // pan_mode. On Android the containers go back to ignoring input.
            if (Device.RuntimePlatform == Device.iOS)
            {
                image_one.InputTransparent = false;
                image_two.InputTransparent = false;
            }
            else
            {
                image_one.InputTransparent = true;
                image_two.InputTransparent = true;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Each time the page appears, the bars are resized and snapped off screen with a 1 ms
        /// animation. Both containers are resized to a square whose side is the shorter page
        /// dimension minus 30. Example: a 375 by 667 page gives 345 by 345.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            EditLayoutBounds(Width, Height);

            left_pullout.TranslateTo(-Width / 2, 0, 1);
            right_pullout.TranslateTo(Width * 1.5, 0, 1);

            if (this.Width < this.Height)
            {
                this.image_one.WidthRequest = this.Width - 30;
                this.image_one.HeightRequest = this.Width - 30;
                this.image_one.ImageWidthRequest = this.Width - 30;
                this.image_one.ImageHeightRequest = this.Width - 30;
                this.image_two.WidthRequest = this.Width - 30;
                this.image_two.HeightRequest = this.Width - 30;
                this.image_two.ImageWidthRequest = this.Width - 30;
                this.image_two.ImageHeightRequest = this.Width - 30;
            }
            else
            {
                this.image_one.WidthRequest = this.Height - 30;
                this.image_one.HeightRequest = this.Height - 30;
                this.image_one.ImageWidthRequest = this.Height - 30;
                this.image_one.ImageHeightRequest = this.Height - 30;
                this.image_two.WidthRequest = this.Height - 30;
                this.image_two.HeightRequest = this.Height - 30;
                this.image_two.ImageWidthRequest = this.Height - 30;
                this.image_two.ImageHeightRequest = this.Height - 30;
            }

            // Turns off the gesture on HamburgerMenu.mdp while this page is shown; OnDisappearing
            // turns it back on.
            HamburgerMenu.mdp.IsGestureEnabled = false;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            HamburgerMenu.mdp.IsGestureEnabled = true;
        }

        /// <summary>
        /// Does its work only when the size changes. Landscape always hides the navigation bar, and
        /// portrait restores it unless pan-zoom mode is on. On phones the label and buttons are
        /// moved to match PanZoomModeOn and PanZoomModeOff. Then the stored pan offsets are
        /// reapplied, the bars are resized, and each bar moves at once to its shown or hidden
        /// offset for the new width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;

                if (width > height)
                {
                    HideNavBar = true;
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        name_lbl.FadeTo(0, 100);
                        pan_zoom.TranslateTo(0, -30, 100);
                        right_pullout_btn.TranslateTo(0, 0, 100);
                        left_pullout_btn.TranslateTo(0, 0, 100);
                    }
                }
                else
                {
                    if (!pan_zoom_mode)
                    {
                        HideNavBar = false;
                    }
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
						if (!pan_zoom_mode)
                        {
                            name_lbl.FadeTo(1, 100);
                            pan_zoom.TranslateTo(0, 0, 100);
                        }
                        else
                        {
                            pan_zoom.TranslateTo(0, Device.OnPlatform(-20, -30, 0), 100);
                            if (Device.OS == TargetPlatform.iOS)
                            {
                                right_pullout_btn.TranslateTo(0, 10, 100);
                                left_pullout_btn.TranslateTo(0, 10, 100);
                            }
                        }
                    }
                }

                // Writes the accumulated pan offsets into the containers' translations for the new
                // size.
                ApplyTranslations();

                EditLayoutBounds(width, height);
                // The hidden offsets here are width and -width, farther than the values used
                // elsewhere, which still leaves the half-width bars fully off screen.
                if (right_bar_out)
                {
                    right_pullout.TranslateTo(width / 2, 0, 1);
                }
                else
                {
                    right_pullout.TranslateTo(width, 0, 1);
                }
                if (left_bar_out)
                {
                    left_pullout.TranslateTo(0, 0, 1);
                }
                else
                {
                    left_pullout.TranslateTo(-width, 0, 1);
                }
            }
        }

        /// <summary>
        /// On exit both bars are hidden outright rather than just moved away.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            right_pullout.IsVisible = false;
            left_pullout.IsVisible = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens a timepoint chooser that shares the page's view model. The chosen item is passed
        /// to the left timepoint command as an ITimepoint, or as null if it is another type, and
        /// then the popup is dismissed and the bars resized.
        /// </summary>
        void LeftTimepointClicked(object sender, EventArgs e) 
        {
            ChooseTimepointPopup popup = new ChooseTimepointPopup
            {
                BindingContext = vm
            };
            popup.ItemSelected += (object s, ContentEventArgs args) => 
            {
                vm.LeftTimepointOptionSelectedCommand.Execute(args.Content as ITimepoint);
                PopupLayout.DismissLayout();
                EditLayoutBounds(this.Width, this.Height);
            };
            PopupLayout.SizeChanged += popup.PageSizeChanged;
            PopupLayout.ShowPopup(popup);
        }

        /// <summary>
        /// Same as the left chooser, but it runs the right timepoint command.
        /// </summary>
        void RightTimepointClicked(object sender, EventArgs e) 
        {
            ChooseTimepointPopup popup = new ChooseTimepointPopup
            {
                BindingContext = vm
            };
            popup.ItemSelected += (object s, ContentEventArgs args) => 
            {
                vm.RightTimepointOptionSelectedCommand.Execute(args.Content as ITimepoint);
                PopupLayout.DismissLayout();
                EditLayoutBounds(this.Width, this.Height);
            };
            PopupLayout.SizeChanged += popup.PageSizeChanged;
            PopupLayout.ShowPopup(popup);
        }

        /// <summary>
        /// Sizes each side bar to half the page width and the full height. Both the size requests
        /// and the current bounds are changed, and the bounds are animated over 250 ms to the new
        /// size with X and Y kept. Example: a 768 by 1024 page gives each bar 384 by 1024.
        /// </summary>
        void EditLayoutBounds(double width, double height)
        {
            left_pullout.WidthRequest = width / 2;
            left_pullout.MinimumWidthRequest = width / 2;
            left_pullout.HeightRequest = height;
            left_pullout.MinimumHeightRequest = height;
            Rectangle left_pullout_new_bounds = left_pullout.Bounds;
            left_pullout_new_bounds.Width = width / 2;
            left_pullout_new_bounds.Height = height;
            left_pullout.LayoutTo(left_pullout_new_bounds, 250);

            right_pullout.WidthRequest = width / 2;
            right_pullout.MinimumWidthRequest = width / 2;
            right_pullout.HeightRequest = height;
            right_pullout.MinimumHeightRequest = height;
            Rectangle right_pullout_new_bounds = right_pullout.Bounds;
            right_pullout_new_bounds.Width = width / 2;
            right_pullout_new_bounds.Height = height;
            right_pullout.LayoutTo(right_pullout_new_bounds, 250);
        }

        /// <summary>
        /// Only image one's opacity follows the slider, so image two, beneath it, shows through
        /// more as the value falls.
        /// </summary>
        void TransparencyChangedEvent(object sender, ValueChangedEventArgs e)
        {
            image_one.ImageOpacity = e.NewValue;
        }

        /// <summary>
        /// Toggles pan-zoom mode for both the pan-zoom button and the iOS double tap. Both sides
        /// must have an image chosen; otherwise a toast asks for two images and nothing changes.
        /// </summary>
        void OnDoubleTapped() 
        {
            if (!img_one_selected || !img_two_selected)
            {
                // two images needed, don't toggle modes
                var toast = new TextToast(Strings.tm_select_two_images);
                // The toast is centred on the page and moved down 20 on Android.
                ToastLayout.ShowToast(toast,
                    Constraint.RelativeToParent(p => (Width - toast.Width) / 2),
                    Constraint.RelativeToParent(p => (Height - toast.Height) / 2 + Device.OnPlatform(0, 20, 0)));
                return;
            }

            pan_zoom_mode = !pan_zoom_mode;

            if (pan_zoom_mode)
            {
                PanZoomModeOn();
            }
            else
            {
                PanZoomModeOff();
            }

            // Entering or leaving the mode snaps both side bars off screen with no animation and
            // marks them hidden.
            left_pullout.TranslateTo(-this.Width, 0, 0);
            right_pullout.TranslateTo(this.Width * 1.5, 0, 0);
            left_bar_out = false;
            right_bar_out = false;

            // if in portrait, translate out also
            if (Height > Width)
            {
                // In portrait the stored pan offsets are written back into the containers'
                // translations.
                ApplyTranslations();
            }

            EditLayoutBounds(this.Width, this.Height);
           
        }

        /// <summary>
        /// Pinch handler for either container, where sender is the touched container. It does
        /// nothing outside pan-zoom mode. In both mode the other container follows, keeping the
        /// scale ratio seen at the start.
        /// </summary>
        void OnPinched(object sender, PinchGestureUpdatedEventArgs e) 
        {
            // current image selected
            ContentView c_view = (ContentView)sender;

            if (!pan_zoom_mode)
                return;

            ContentView other_view = null;
            if (both_mode)
            {
                if (c_view == this.image_one)
                {
                    other_view = this.image_two;
                }
                else
                {
                    other_view = this.image_one;
                }
            }
            
            switch (e.Status) 
            {
                default:
                    break;
                
                case GestureStatus.Started:
                    {
                        // A pinch start ends any pan in progress, so the rest of that pan no
                        // longer moves the image.
                        pan_mode = false;
                        LastScale = StartScale = c_view.Scale;
                        
                        // both case
                        if(both_mode) 
                        {
                            LastOtherScale = OtherStartScale = other_view.Scale;
                            scale_ratio = c_view.Scale / other_view.Scale;
                        }
                        
                    }
                    break;
                
                case GestureStatus.Running:
                    {
                        // Skips updates with a negative scale or a jump of more than 0.3 from the
                        // previous raw value, still recording the value so the next update is
                        // compared with it. Example: a previous value of 1.02 and a new one of 1.4
                        // differ by 0.38, so that update is ignored.
                        if(e.Scale < 0 || Math.Abs(LastScale - e.Scale) > OVERSHOOT * 2) 
                        {
                            LastScale = e.Scale;
                            break;
                        }

                        LastScale = e.Scale;
                    
                        // Adds this update's change to the current scale, weighted by the start
                        // scale, then clamps it to the overshoot range. Example on iOS: start 1,
                        // current 1.2 and update 1.05 give 1.25, within limits of 0.85 and 4.6.
                        double scale = (c_view.Scale + (LastScale - 1) * StartScale);
                        c_view.Scale = Clamp(scale, MIN_SCALE - OVERSHOOT, MAX_SCALE * (1 + OVERSHOOT));

                        // The other container's scale works out to the new scale divided by the
                        // start ratio, so a ratio of 2 and a new scale of 3 give 1.5. It is not
                        // clamped until the pinch ends.
                        if (other_view != null)
                        {
                            // bigger to smaller
                            LastOtherScale = 1 / (scale_ratio * (1 / c_view.Scale));
                            other_view.Scale = LastOtherScale;
                        }
                    }
                    break;
                
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    {
                        // On release, each scale that ended outside MIN_SCALE to MAX_SCALE springs
                        // back to the nearest limit over 150 ms.
                        if (c_view.Scale > MAX_SCALE) 
                        {
                            c_view.ScaleTo(MAX_SCALE, 150, Easing.SpringOut);
                        } 
                        else if (c_view.Scale < MIN_SCALE) 
                        {
                            c_view.ScaleTo(MIN_SCALE, 150, Easing.SpringOut);
                        }

                        if (other_view != null)
                        {
                            if (other_view.Scale > MAX_SCALE) 
                            {
                                other_view.ScaleTo(MAX_SCALE, 150, Easing.SpringOut);
                            } 
                            else if (other_view.Scale < MIN_SCALE) 
                            {
                                other_view.ScaleTo(MIN_SCALE, 150, Easing.SpringOut);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pan handler for either container. While a pan runs, only the inner content is
        /// translated. When it ends, the offset moves onto the container's bounds and into the
        /// stored totals, and the content translation is reset. A pan does nothing unless pan-zoom
        /// mode was on when it started.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e) 
        {
            ContentView c_view = (ContentView)sender;
            View content = c_view.Content;
            double c_scale = c_view.Scale;
            // o_scale starts equal to c_scale, so the two differ only in both mode.
            double o_scale = c_view.Scale;
            ContentView other_view = null;
            View other_content = null;
            if (both_mode)
            {
                if(c_view == this.image_one)
                {
                    other_view = this.image_two;
                    other_content = this.image_two.Content;
                }
                else
                {
                    other_view = this.image_one;
                    other_content = this.image_one.Content;
                }

                o_scale = other_view.Scale;
            }

            switch (e.StatusType) 
            {
                default:
                    break;
                case GestureStatus.Started:
                {
                    pan_mode = pan_zoom_mode;
                    break;
                }
                case GestureStatus.Running:
                {
                    if(pan_mode) 
                    {
                        // TotalX and TotalY are the distance since the pan started, so they
                        // replace the translation rather than add to it.
                        content.TranslationX = e.TotalX;
                        content.TranslationY = e.TotalY;

                        if (other_content != null)
                        {
                            other_content.TranslationX = content.TranslationX;
                            other_content.TranslationY = content.TranslationY;

                            // In both mode both contents get the same offset, then the one with
                            // the smaller scale is multiplied by the scale ratio. Example: c_scale
                            // 1, o_scale 2 and TotalX 10 leave the other content at 10 and this
                            // content at 20.
                            if (o_scale > c_scale)
                            {
                                content.TranslationX = content.TranslationX * (o_scale / c_scale);
                                content.TranslationY = content.TranslationY * (o_scale / c_scale);
                            } 
                            else if (c_scale > o_scale)
                            {
                                other_content.TranslationX = other_content.TranslationX * (c_scale / o_scale);
                                other_content.TranslationY = other_content.TranslationY * (c_scale / o_scale);
                            }
                        }
                    }

                    break;
                }
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                {
                    if(pan_mode) 
                    {
                        pan_mode = false;

                        // The content offset is multiplied by the container's scale to get page
                        // units, and the container is laid out at its new position at once.
                        // Example: a translation of 10 at scale 2 moves the container by 20.
                        Rectangle new_bounds = c_view.Bounds;
                        new_bounds.X = c_view.X + content.TranslationX * c_view.Scale;
                        new_bounds.Y = c_view.Y + content.TranslationY * c_view.Scale;
                        c_view.LayoutTo(new_bounds, 0);

                        if (c_view == this.image_one)
                        {
                            img_one_x_trans += content.TranslationX * c_view.Scale;
                            img_one_y_trans += content.TranslationY * c_view.Scale;
                        }
                        else
                        {
                            img_two_x_trans += content.TranslationX * c_view.Scale;
                            img_two_y_trans += content.TranslationY * c_view.Scale;
                        }

                        // The content translation is reset so the next pan starts from the moved
                        // container.
                        content.TranslationX = 0;
                        content.TranslationY = 0;

                        // In both mode, the other container is committed the same way from its own
                        // content offset.
                        if (other_content != null)
                        {
                            Rectangle other_new_bounds = other_view.Bounds;
                            other_new_bounds.X = other_view.X + other_content.TranslationX * other_view.Scale;
                            other_new_bounds.Y = other_view.Y + other_content.TranslationY * other_view.Scale;
                            other_view.LayoutTo(other_new_bounds, 0);

                            if (other_view == this.image_one)
                            {
                                img_one_x_trans += other_content.TranslationX * other_view.Scale;
                                img_one_y_trans += other_content.TranslationY * other_view.Scale;
                            }
                            else
                            {
                                img_two_x_trans += other_content.TranslationX * other_view.Scale;
                                img_two_y_trans += other_content.TranslationY * other_view.Scale;
                            }

                            other_content.TranslationX = 0;
                            other_content.TranslationY = 0;
                        }
                    }

                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes each container's accumulated pan offset into its TranslationX and TranslationY.
        /// It is called from OnSizeAllocated and, in portrait, when pan-zoom mode is toggled.
        /// </summary>
        void ApplyTranslations()
        {
            image_one.TranslationX = img_one_x_trans;
            image_one.TranslationY = img_one_y_trans;
            image_two.TranslationX = img_two_x_trans;
            image_two.TranslationY = img_two_y_trans;
        }
            
        /// <summary>
        /// Returns value limited to the range minimum to maximum using CompareTo. With limits 0.85
        /// and 4.6, a value of 5 gives 4.6, 0.5 gives 0.85, and 2 stays 2.
        /// </summary>
        T Clamp<T>(T value, T minimum, T maximum) where T : IComparable
        {
            if (value.CompareTo(minimum) < 0) {
                return minimum;
            }
            if (value.CompareTo(maximum) > 0) {
                return maximum;
            }
            return value;
        }

    }
}
