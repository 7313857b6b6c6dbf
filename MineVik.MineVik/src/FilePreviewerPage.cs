/*
 * Shows one document, either as a zoomable image or in a web-based previewer, and lets the user
 * sign PDF signature slots on a signature pad that slides up from the bottom. The constructors
 * store either a local path or a document item together with a view model, and SetupLayout then
 * builds every view and uses the file extension to choose between the image and the web view. On
 * first appearance the page subscribes to the view model's download, upload and signature events
 * and starts the download or preview, and FileDownloaded later loads the resulting path into the
 * web view. Signing goes from the sign button to a mode popup, then ShowSignaturePad, then the
 * pad's Signed and Cleared handlers, which save through the view model; the DONE and back actions
 * prompt the user to save, review or exit. The field current_signature, the sign button's opacity
 * and the sheet's TranslationY are shared state that several handlers read to tell whether the pad
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.XamForms.SignaturePad;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core.Documents;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Popups;
using MineVik.Utility.IO;
using NControl.Controls;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Builds its whole view tree once, from the constructor. The view model controls which overlay
    /// is visible through bindings, and the handlers here read that state back to decide what to
    /// do.
    /// </summary>
    public class FilePreviewerPage: BaseContentPage
    {
        /// <summary>
        /// Stops OnAppearing from subscribing to the view model events and starting the load more
        /// than once; nothing in this class sets it back to false.
        /// </summary>
        bool initial_load = false;
        /// <summary>
        /// Last size handled by OnSizeAllocated. Both start at 0, so the first nonzero allocation
        /// always counts as a change.
        /// </summary>
        double _width, _height;
        /// <summary>
        /// Set only by the path constructor; when it is used, file_info stays null.
        /// </summary>
        string file_path;
        Image image;
        WebViewFilePreviewer web_view;
        Label message;
        /// <summary>
        /// Set only by the document-item constructor; OnAppearing checks it first and, when it is
        /// non-null, downloads it.
        /// </summary>
        IDocumentItem file_info;
        DocumentsViewModel vm;
        SignaturePadView sig_pad;
        ViewButton close_sig, sign_btn;
        SvgImage options_btn;
        ContentView message_layout, downloading_layout;
        AbsoluteLayout signature_layout;
        StackLayout sigpad_btn_layout, sign_nav_bar;
        /// <summary>
        /// Local path reported by the last FileDownloaded event; the Open button passes it to the
        /// platform file opener.
        /// </summary>
        string download_file_path;
        AbsoluteLayout page_layout;
        //static single time use
        double portrait_sig_height = App.PageHeight > App.PageWidth ? App.PageHeight * 0.2 : App.PageWidth * 0.2;
        /// <summary>
        /// Signature slot the pad is currently editing. It is null until ShowSignaturePad, next or
        /// prev assigns it, and the Android rezoom in Signed, Cleared and OnSizeAllocated is
        /// skipped while it is null.
        /// </summary>
        RequiredSignature current_signature;

        /// <summary>
        /// The view model is created here, before SetupLayout runs, because SetupLayout binds to it
        /// and reads file_path to choose between the image view and the web view.
        /// </summary>
        public FilePreviewerPage(string path)
        {
            Title = MineVik.Resources.Strings.title_file_preview;
            file_path = path;
            BindingContext = vm = new DocumentsViewModel();
            SetupLayout();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MineVik.MineVik.FilePreviewerPage"/> class.
        /// </summary>
        /// <param name="m">M.</param>
        /// <param name="file">File.</param>
		public FilePreviewerPage(DocumentsViewModel m, IDocumentItem file)
        {
            Title = MineVik.Resources.Strings.title_file_preview;
            // file_info must be assigned before SetupLayout, because SetupLayout checks the
            // extension of its Path.
            file_info = file;
            BindingContext = vm = m;
            SetupLayout();
        }

        /// <summary>
        /// Layers the page with an AbsoluteLayout in this order: viewer, sign button, signature
        /// sheet, message overlay, downloading overlay. Later children are drawn on top, so a
        /// visible downloading overlay covers everything else.
        /// </summary>
        private void SetupLayout()
        {
            options_btn = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + Device.OnPlatform(".share_ios.svg", ".share_android.svg", ""),
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColorMapping = "#231F20=#FFFFFF"
            };
            // The share icon goes into the base page's nav bar slot; clicks come back through
            // NavBarItemClicked.
            SetNavBarItem(options_btn);
            NavBarItemClicked += (sender, e) =>
            {
                // Opacity 1 serves as the enabled flag for the icon, and a share only happens once
                // the view model holds a document path.
                if(options_btn.Opacity.Equals(1) && !string.IsNullOrEmpty(vm.DocumentFilePath))
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            if (vm.CanShareDocument)
                            {
                                DependencyService.Get<IShare>().ShareFileFromPath(vm.DocumentFilePath);
                            }
                        });
                }
            };

            // Handles the nav bar back action. If a PDF that needs signing has been edited, a
            // confirm popup asks before the changes are dropped; otherwise the page simply pops.
            BackButtonPressed += async (sender, e) =>
            {
                if (vm.PDFNeedsSignature && vm.PDFEdited())
                {
                    ConfirmPopup popup = new ConfirmPopup()
                    {
                        Message = MineVik.Resources.Strings.document_signed_not_submitted,
                        ConfirmBtnText = MineVik.Resources.Strings.okay_confirm,
                        DenyBtnText = MineVik.Resources.Strings.btn_cap_cancel
                    };
                    popup.Confirmed += async (s, args) =>
                    {
                        // The view model's page state is reset before popping, so the discarded
                        // signatures are cleared.
                        vm.ResetPageVars();
                        await Navigation.PopAsync();
                    };
                    popup.Cancelled += (s, args) =>
                    {
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.DismissLayout();
                    };
                    // The background gesture is turned off so that only the popup's buttons can
                    // close it; the Cancelled handler turns it back on.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(popup);
                }
                else
                {
                    await Navigation.PopAsync();
                }
            };

            // Full-screen loading overlay; its visibility follows ShowDownloadLayout.
            ActivityIndicator ai = new ActivityIndicator { IsRunning = true, Color = Color.FromHex(MineVik.Resources.Colors.primary) };
            Label l = new Label
            {
                Text = MineVik.Resources.Strings.ai_downloading,
                Opacity = 0.54,
                FontSize = 16,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            StackLayout stack_download = new StackLayout() {
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    ai, l
                }
            };
            downloading_layout = new ContentView()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = stack_download
            };
            downloading_layout.SetBinding(ContentView.IsVisibleProperty, "ShowDownloadLayout");

            // Text shown when the file is not previewed in place; it comes from FileMessage.
            message = new Label
            {
                Opacity = 0.54,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            message.SetBinding(Label.TextProperty, "FileMessage");
            // Lets the user open the downloaded file in another app through IDirectoryWrapper. It
            // depends on download_file_path, which FileDownloaded sets.
            ExtendedButton open_file = new ExtendedButton
            {
                Text = MineVik.Resources.Strings.btn_open,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                WidthRequest = 100,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.Center
            };
            open_file.SetBinding(ContentView.IsVisibleProperty, "ShowChooseBtn");
            open_file.Clicked += (sender, e) =>
            {
                DependencyService.Get<IDirectoryWrapper>().OpenFile(download_file_path);
            };
            StackLayout controls_stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { message, open_file }
            };
            // Starts hidden; the ShowMessageLayout binding on the next line then takes over its
            // visibility.
            message_layout = new ContentView()
            {
                BackgroundColor = Color.White,
                Content = controls_stack,
                IsVisible = false
            };
            message_layout.SetBinding(ContentView.IsVisibleProperty, "ShowMessageLayout");

            // The height is 20 percent of the larger page dimension, taken once when the field is
            // initialised. For example, with a height of 800 and a width of 400 the pad is 160
            // tall. The prompt is a single dot drawn in white on the white pad.
            sig_pad = new SignaturePadView
            {
                BackgroundColor = Color.White,
                ClearTextColor = Color.Red,
                PromptText = ".",
                PromptTextColor = Color.White,
                ClearText = MineVik.Resources.Strings.sign_clear,
                SignatureLineColor = Color.Black,
                StrokeColor = Color.Black,
                StrokeWidth = 3,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = portrait_sig_height,
                MinimumHeightRequest = portrait_sig_height
            };
            // The draw points and caption come from the view model, so switching slots or modes
            // can refill the pad through the binding as well as through LoadDrawPoints.
            sig_pad.SetBinding(SignaturePadView.DrawPointsProperty, "SigPadDrawPoints");
            sig_pad.SetBinding(SignaturePadView.CaptionTextProperty, "SigPadCaptionText");
            // Saves only when the pad is enabled, the sign button is hidden (opacity 0) and the
            // sheet is fully slid in (TranslationY 0). Pad changes made by code while it is
            // disabled or closed are therefore never written into the PDF.
            sig_pad.Signed += async (sender, e) =>
            {
                if (sig_pad.IsEnabled && sign_btn.Opacity == 0 && signature_layout.TranslationY == 0)
                {
                    if(Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the handler waits 100 ms before reading the image and points
                        // from the pad.
                        await Task.Delay(100);
                    }
                    // Writes a JPEG of the pad together with its raw points into the pending PDF
                    // for the current slot.
                    vm.SaveSignatureToPendingPDF(sig_pad.GetImage(ImageFormatType.Jpg), sig_pad.GetDrawPoints().ToList());
                    if(Device.RuntimePlatform == Device.Android)
                    {
                        //ZoomToRect as width and height when they should be place holders for zoom.  Zoom doesn't work with
                        //width and height on android much like the web.  For rendering with ZoomToRect width and height on
                        //Android not only does it zoom into a section but can move around if the webpage can scroll.  On iOS
                        //you can unzoom to a section and not actually move around on  scroll able view.  In short zooming works
                        //weird on Android with width and height properties.
                        if (current_signature != null)
                        {
                            await Task.Delay(400);
                            // The width of 200 and height of -50 are used only by the iOS branch
                            // of ConvertPDFRectToOS; on Android that method takes just X and Y and
                            // uses the page height.
                            web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                    200, -50));
                        }
                    }

                }
            };
            // Follows the same guard as Signed. Clearing the pad saves nulls, which removes the
            // current slot's signature from the pending PDF.
            sig_pad.Cleared += async (sender, e) =>
            {
                if (sig_pad.IsEnabled && sign_btn.Opacity == 0 && signature_layout.TranslationY == 0)
                {
                    // Null image and null points are the way this page tells the view model that
                    // the slot is now empty.
                    vm.SaveSignatureToPendingPDF(null, null);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        //ZoomToRect as width and height when they should be place holders for zoom.  Zoom doesn't work with
                        //width and height on android much like the web.  For rendering with ZoomToRect width and height on
                        //Android not only does it zoom into a section but can move around if the webpage can scroll.  On iOS
                        //you can unzoom to a section and not actually move around on  scroll able view.  In short zooming works
                        //weird on Android with width and height properties.
                        if (current_signature != null)
                        {
                            await Task.Delay(400);
                            web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                   200, -50));
                        }
                    }
                }
            };
            // Round close button: 40 on iOS, 50 on Android, 0 elsewhere. OnSizeAllocated hides it
            // in landscape.
            close_sig = new ViewButton
            {
                ShapeType = ShapeType.Circle,
                Color = Color.FromHex(MineVik.Resources.Colors.primary_dark),
                WidthRequest = Device.OnPlatform(40, 50, 0),
                MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
                HeightRequest = Device.OnPlatform(40, 50, 0),
                MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 10, 0),
                View = new CrossIcon { IconColor = Color.White }
            };
            close_sig.Clicked += (sender, e) =>
            {
                HideSignaturePad();
            };
            // Name of the person expected to sign the current slot, bound to SignerName.
            Label signerName = new Label
            {
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            signerName.SetBinding(Label.TextProperty, "SignerName");
            SvgImage prev_icon = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColorMapping = "#000000=#FFFFFF"
            };
            ViewButton prev_btn = new ViewButton
            {
                HeightRequest = 35,
                WidthRequest = 35,
                ShapeType = ShapeType.Circle,
                BackgroundColor = Color.Transparent,
                View = prev_icon,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The binding sets opacity rather than visibility, so the button stays tappable, and
            // the click handler treats opacity 0 as disabled.
            prev_btn.SetBinding(ViewButton.OpacityProperty, "PrevBtnVis");
            SvgImage next_icon = new SvgImage
            {
                Rotation = 180,
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColorMapping = "#000000=#FFFFFF"
            };
            ViewButton next_btn = new ViewButton
            {
                HeightRequest = 35,
                WidthRequest = 35,
                ShapeType = ShapeType.Circle,
                BackgroundColor = Color.Transparent,
                View = next_icon,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 10, 0)
            };
            next_btn.SetBinding(ViewButton.OpacityProperty, "NextBtnVis");
            // Moves to the next signature slot, sizes the pad for it, reloads that slot's saved
            // strokes, then zooms the web view to the slot.
            next_btn.Clicked += async (sender, e) =>
            {
                if(next_btn.Opacity.Equals(0))
                {
                    return;
                }

                // The view model tracks the slot index and returns the slot it moved to.
                current_signature = vm.NextSignature();

                // Initials get a narrow, centred pad 120 wide. Other slots use -1, which clears
                // the size request so the pad fills the row.
                if(current_signature.SignatureType == SignatureType.Initials)
                {
                    sig_pad.HorizontalOptions = LayoutOptions.Center;
                    sig_pad.WidthRequest = 120;
                    sig_pad.MinimumWidthRequest = 120;
                }
                else
                {
                    sig_pad.HorizontalOptions = LayoutOptions.Fill;
                    sig_pad.WidthRequest = -1;
                    sig_pad.MinimumWidthRequest = -1;
                }

                // The pad is disabled while the strokes are replaced, so the Clear or
                // LoadDrawPoints below fail the Signed/Cleared guard and do not overwrite the slot
                // they came from.
                sig_pad.IsEnabled = false;

                List<DrawPoint> draw_points = vm.GetDrawPoints();

                // A slot with no saved points gets an empty pad; otherwise its strokes are
                // redrawn.
                if(draw_points == null || draw_points.Count == 0)
                {
                    sig_pad.Clear();
                }
                else
                {
                    sig_pad.LoadDrawPoints(draw_points);
                }

                // Waits 300 ms on Android and 100 ms elsewhere before re-enabling the pad and
                // zooming.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(300);
                }
                else
                {
                    await Task.Delay(100);
                }
                sig_pad.IsEnabled = true;

                web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                   200, -50));
            };
            // Same sequence as next_btn, but it steps back with PrevSignature.
            prev_btn.Clicked += async (sender, e) =>
            {
                if(prev_btn.Opacity.Equals(0))
                {
                    return;
                }

                current_signature = vm.PrevSignature();

                if (current_signature.SignatureType == SignatureType.Initials)
                {
                    sig_pad.HorizontalOptions = LayoutOptions.Center;
                    sig_pad.WidthRequest = 120;
                    sig_pad.MinimumWidthRequest = 120;
                }
                else
                {
                    sig_pad.HorizontalOptions = LayoutOptions.Fill;
                    sig_pad.WidthRequest = -1;
                    sig_pad.MinimumWidthRequest = -1;
                }

                sig_pad.IsEnabled = false;

                List<DrawPoint> draw_points = vm.GetDrawPoints();

                if (draw_points == null || draw_points.Count == 0)
                {
                    sig_pad.Clear();
                }
                else
                {
                    sig_pad.LoadDrawPoints(draw_points);
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(300);
                }
                else
                {
                    await Task.Delay(100);
                }
                sig_pad.IsEnabled = true;

                web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                   200, -50));
            };
            StackLayout controls_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { prev_btn, signerName, next_btn }
            };
            // The top margin is 30 on iOS and 35 on Android. OnSizeAllocated sets it to 0 in
            // landscape and back to this value in portrait.
            sigpad_btn_layout = new StackLayout
            {
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                Padding = new Thickness(5, 15, 5, 5),
                Margin = new Thickness(0, Device.OnPlatform(30, 35, 0), 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { sig_pad, controls_layout }
            };
            // TranslationY of 1000 keeps the sheet below the visible page. ShowSignaturePad
            // animates it to 0 and HideSignaturePad sets it back to 1000.
            signature_layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                TranslationY = 1000
            };
            signature_layout.Children.Add(sigpad_btn_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Both children fill the sheet; the close button's End/Start options put it at the
            // top-right corner above the pad.
            signature_layout.Children.Add(close_sig, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            page_layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            image = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // The image source comes from the view model's Image property and is used only when
            // the image branch below is taken.
            image.SetBinding(Image.SourceProperty, "Image");

            // The web view is created in every case, because the zoom, reset and path code
            // elsewhere on the page calls it even when the image view is the one added.
            web_view = new WebViewFilePreviewer { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // The choice uses the file extension: the document item's Path for the item
            // constructor, or file_path for the path constructor.
            if ((file_info != null && vm.SupportedImageFormat(Path.GetExtension(file_info.Path))) ||
                (!string.IsNullOrEmpty(file_path) && vm.SupportedImageFormat(Path.GetExtension(file_path))))
            {
                // Wraps the image so it can be pinch-zoomed and panned.
                ImageGestureContainer zoom_view = new ImageGestureContainer
                {
                    Content = image,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                page_layout.Children.Add(zoom_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
            {
                page_layout.Children.Add(web_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            sign_btn = new ViewButton
            {
                WidthRequest = 60,
                HeightRequest = 60,
                StrokeWidth = 0,
                Margin = new Thickness(0, 0, 30, 30),
                ShapeType = ShapeType.Circle,
                Color = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".signature.svg",
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    ColorMapping = "#000000=#FFFFFF"
                }
            };
            // Visibility follows CanShare. Opacity follows SignBtnOpacity and is also set to 0 by
            // ShowSignaturePad, so opacity 0 both means the pad is open and blocks clicks.
            sign_btn.SetBinding(ViewButton.IsVisibleProperty, "CanShare");
            sign_btn.SetBinding(ViewButton.OpacityProperty, "SignBtnOpacity");
            sign_btn.Clicked += (sender, e) =>
            {
                if (sign_btn.Opacity.Equals(0))
                {
                    return;
                }
                // The first press, while the normal nav bar is still shown, asks for a sign mode.
                // Later presses, with the nav bar already hidden, reopen the pad directly.
                if(!HideNavBar)
                {
                    SignModeSelectionPopup popup = new SignModeSelectionPopup();
                    popup.Confirmed += (s2, e2) =>
                    {
                        PopupLayout.DismissLayout();
                        PopupLayout.EnableBackgroundGesture = true;
                        // Confirming a mode swaps the regular nav bar for the signing bar, stores
                        // the chosen mode from the popup's content as an int, and opens the pad.
                        HideNavBar = true;
                        sign_nav_bar.IsVisible = true;
                        vm.SetSignMode((int)e2.Content);
                        ShowSignaturePad();
                    };
                    popup.Cancelled += (s2, e2) =>
                    {
                        PopupLayout.DismissLayout();
                        PopupLayout.EnableBackgroundGesture = true;
                    };
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(popup);
                }
                else
                {
                    ShowSignaturePad();
                }

            };
            // Order matters: these four layers are added after the viewer, so each one is drawn
            // above the layers added before it.
            page_layout.Children.Add(sign_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_layout.Children.Add(signature_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_layout.Children.Add(message_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_layout.Children.Add(downloading_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The signing bar sits above the page content and stays hidden until a sign mode is
            // confirmed.
            sign_nav_bar = BuildSignNavbarLayout();
            StackLayout layout = new StackLayout
            {
                Spacing = 0,
                Children = { sign_nav_bar, page_layout }
            };
            BackgroundColor = Color.White;
            // The layout is placed inside the base page's ActivityIndicator container, which
            // becomes the page content.
            ActivityIndicator.Content = layout;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = ActivityIndicator;
        }

        /// <summary>
        /// Closes the pad immediately, with no animation. Setting TranslationY to 1000 and the
        /// button opacity to 1 makes the Signed/Cleared guard fail from this point on.
        /// </summary>
        private void HideSignaturePad()
        {
            sign_btn.Opacity = 1;
            signature_layout.TranslationY = 1000;

            vm.HideSignaturePad();

            // The pad is reloaded from the view model after it hides, so it matches what the view
            // model now reports for the current slot.
            List<DrawPoint> draw_points = vm.GetDrawPoints();
            if (draw_points == null || draw_points.Count == 0)
            {
                sig_pad.Clear();
            }
            else
            {
                sig_pad.LoadDrawPoints(draw_points);
            }

            // Undoes the zoom that ShowSignaturePad or next/prev applied to the signature slot.
            web_view.ResetZoom();
        }

        /// <summary>
        /// Opens the pad on the view model's current slot and zooms to it. It is called by the sign
        /// button and, through UpdateSigPad, by the view model.
        /// </summary>
        private async void ShowSignaturePad()
        {
            sign_btn.Opacity = 0;
            // The slide is not awaited, so the platform delay below starts at the same time as the
            // 250 ms animation.
            signature_layout.TranslateTo(0, 0, 250);

            // The current slot comes from the view model and is kept for the later rezooms in
            // Signed, Cleared and OnSizeAllocated.
            current_signature = vm.CurrentSignature();

            if (current_signature.SignatureType == SignatureType.Initials)
            {
                sig_pad.HorizontalOptions = LayoutOptions.Center;
                sig_pad.WidthRequest = 120;
                sig_pad.MinimumWidthRequest = 120;
            }
            else
            {
                sig_pad.HorizontalOptions = LayoutOptions.Fill;
                sig_pad.WidthRequest = -1;
                sig_pad.MinimumWidthRequest = -1;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(300);
            }
            else
            {
                await Task.Delay(100);
            }

            web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                200, -50));
        }

        /// <summary>
        /// Builds the signing bar: a tappable mode row whose icon and text are bound to ModeIcon
        /// and ModeSelection, and a DONE label at the end.
        /// </summary>
        private StackLayout BuildSignNavbarLayout()
        {
            Label mode_label = new Label
            {
                FontSize = 14,
                Text = MineVik.Resources.Strings.staff_mode,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            mode_label.SetBinding(Label.TextProperty, "ModeSelection");
            Image mode_image = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "ic_lock_open.png",
                Margin = new Thickness(10, 0, 0, 0)
            };
            mode_image.SetBinding(Image.SourceProperty, "ModeIcon");

            StackLayout nav_action_layout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { mode_image, mode_label }
            };
            // Tapping the mode row switches the sign mode. Leaving Review mode first requires a
            // passcode page to pass; other modes switch at once.
            nav_action_layout.GestureRecognizers.Add(new TapGestureRecognizer 
            { 
				Command = new Command(async () =>
                {
                    if(vm.SignMode.Equals((int)PDFSignMode.Review))
					{
						QuestionnairePasscodePage passcode_page = await BuildPage<QuestionnairePasscodePage>(true);
						passcode_page.Passed += (s, args) =>
						{
							// The switch and the pad reload run only after the passcode has
							// passed.
							vm.SignModeChanged();
                            HamburgerMenu.mdp.IsGestureEnabled = false;

                            List<DrawPoint> passed_points = vm.GetDrawPoints();
                            if (passed_points == null || passed_points.Count == 0)
                            {
                                sig_pad.Clear();
                            }
                            else
                            {
                                sig_pad.LoadDrawPoints(passed_points);
                            }
						};
						await Navigation.PushAsyncSingle(passcode_page);
						// Returns so the shared switch and reload below do not run before the
						// passcode page reports Passed.
						return;
					}
					else
					{
						vm.SignModeChanged();
                    }
                    // After a switch the pad is refilled from the view model, so it shows the
                    // points returned for the new mode.
                    HamburgerMenu.mdp.IsGestureEnabled = false;

                    List<DrawPoint> draw_points = vm.GetDrawPoints();
                    if (draw_points == null || draw_points.Count == 0)
                    {
                        sig_pad.Clear();
                    }
                    else
                    {
                        sig_pad.LoadDrawPoints(draw_points);
                    }
				}) 
			});

            Label sign_done = new Label
            {
                Text = "DONE",
                FontSize = 16,
                Margin = new Thickness(0,0,10,0),
                TextColor = Color.FromHex("#007AFF"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };
            // DONE in Staff mode goes straight to StaffDonePrompt. In Review mode it confirms the
            // user is done, shows a thank-you note, then asks for the passcode before switching
            // modes and prompting. In any other mode it does nothing.
            sign_done.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(()=>
                {
                    if(vm.SignMode.Equals((int)PDFSignMode.Staff))
					{
                        StaffDonePrompt();
					}
                    else if (vm.SignMode.Equals((int)PDFSignMode.Review))
					{
						ConfirmPopup popup = new ConfirmPopup()
						{
							Title = MineVik.Resources.Strings.label_done_signing,
							Message = MineVik.Resources.Strings.label_done_signing_desc,
							ConfirmBtnText = MineVik.Resources.Strings.yes,
							DenyBtnText = MineVik.Resources.Strings.no
						};
						popup.Confirmed += (s2, e2) =>
						{
                            NotificationPopup note_popup = new NotificationPopup
                            {
                                Title = MineVik.Resources.Strings.label_thank_you,
                                Message = MineVik.Resources.Strings.label_return_device
                            };
                            note_popup.Confirmed += async (s3, e3) =>
							{
								// The passcode page is pushed from the thank-you note's confirm.
								// Only its Passed event switches the mode and opens
								// StaffDonePrompt.
								QuestionnairePasscodePage passcode_page = await BuildPage<QuestionnairePasscodePage>(false);
								passcode_page.Passed += (s, args) => 
								{
									vm.SignModeChanged();
									StaffDonePrompt();
								};
								await Navigation.PushAsyncSingle(passcode_page);

								// The note popup is dismissed only after the passcode page has
								// been pushed.
								PopupLayout.DismissLayout();
                            };
                            PopupLayout.ShowPopup(note_popup);
						};
						popup.Cancelled += (s2, e2) =>
						{
							PopupLayout.DismissLayout();
							PopupLayout.EnableBackgroundGesture = true;
						};
						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(popup);
					}
                }) 
            });

            // Starts hidden; the sign button's mode popup makes it visible.
            var layout = new StackLayout
            {
                IsVisible = false,
                Spacing = 10,
                Margin = new Thickness(0,5,0,5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { nav_action_layout, sign_done }
            };

            return layout;
        }

        /// <summary>
        /// Asks how to finish signing. The choice of popup depends on whether the view model
        /// reports edits to the PDF.
        /// </summary>
        private void StaffDonePrompt()
        {
            if (vm.PDFEdited())
            {
				ThreeOptionPopup popup = new ThreeOptionPopup()
				{
					Title = string.Empty,
					Message = MineVik.Resources.Strings.label_save_signed_doc_prompt,
					ConfirmBtnText = MineVik.Resources.Strings.btn_save.ToUpper(),
					CancelBtnText = MineVik.Resources.Strings.btn_review.ToUpper(),
					DenyBtnText = MineVik.Resources.Strings.btn_exit.ToUpper()
				};
				// Save dismisses the popup and submits. The result arrives later through the
				// FileUploaded or FileUploadFailed events.
				popup.Confirmed += (s2, e2) =>
				{
					PopupLayout.DismissLayout();
					vm.SubmitSignedPDF();
				};
				// Review only closes the popup, so signing can continue.
				popup.Cancelled += (s2, e2) =>
				{
					PopupLayout.DismissLayout();
					PopupLayout.EnableBackgroundGesture = true;
				};
                // Exit discards the page state in the view model and leaves the page.
                popup.Denied += async (s2, e2) =>
                {
                    vm.ResetPageVars();
                    await Navigation.PopAsync();
                };
                PopupLayout.EnableBackgroundGesture = false;
                PopupLayout.ShowPopup(popup);
			}
			else
			{
				ConfirmPopup popup = new ConfirmPopup()
				{
					Title = string.Empty,
					Message = MineVik.Resources.Strings.label_save_signed_doc_no_change_prompt,
					ConfirmBtnText = MineVik.Resources.Strings.btn_review.ToUpper(),
					DenyBtnText = MineVik.Resources.Strings.btn_exit.ToUpper()
				};
				// In this two-button popup, the confirm button is labelled Review and only closes
				// the popup.
				popup.Confirmed += (s2, e2) =>
				{
					PopupLayout.DismissLayout();
					PopupLayout.EnableBackgroundGesture = true;
				};
				// The deny button, labelled Exit, raises Cancelled, which resets the view model
				// and pops the page.
				popup.Cancelled += async (s2, e2) =>
				{
					vm.ResetPageVars();
					await Navigation.PopAsync();
				};
                PopupLayout.EnableBackgroundGesture = false;
                PopupLayout.ShowPopup(popup);
			}
        }

        /// <summary>
        /// Runs on the main thread with e.Content as the local path of the downloaded file. If the
        /// view model is showing the message layout, the file is opened externally; otherwise a
        /// non-image file is loaded into the web view. Image files are left to the Image binding.
        /// </summary>
        void FileDownloaded(object sender, ContentEventArgs e)
        {
            Device.BeginInvokeOnMainThread(()=>
            {
                download_file_path = (string)e.Content;
                if (vm.ShowMessageLayout)
                {
                    DependencyService.Get<IDirectoryWrapper>().OpenFile(download_file_path);
                }
                else if(!vm.SupportedImageFormat(Path.GetExtension(download_file_path)))
                {
                    //Xamarin Forms Webview has a bug preventing
                    //the reload of a file with the same path.
                    if(web_view.Path == download_file_path)
                    {
                        web_view.RefreshDocument();
                    }
                    else
                    {
                        web_view.Path = download_file_path;
                    }

                    // The title shows the signing title only while a PDF that needs signing has
                    // edits.
                    if(vm.PDFNeedsSignature && vm.PDFEdited())
                    {
                        Title = MineVik.Resources.Strings.title_sign_file_preview;
                    }
                    else
                    {
                        Title = MineVik.Resources.Strings.title_file_preview;
                    }
                }
            });
        }

        /// <summary>
        /// Leaves the page after a successful upload, but only when there is another page beneath
        /// it to return to (stack count above 1).
        /// </summary>
        void FileUploaded(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(Navigation != null && Navigation.NavigationStack != null && Navigation.NavigationStack.Count > 1)
                {
                    await Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// Lets the view model ask the page, from any thread, to reopen the pad and rezoom to the
        /// current slot.
        /// </summary>
        void UpdateSigPad(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowSignaturePad();
            });
        }

        /// <summary>
        /// Shows an upload-failed notification. The background gesture is disabled until its
        /// confirm button is pressed, and that handler turns the gesture back on.
        /// </summary>
        void FileUploadFailed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
						NotificationPopup popup = new NotificationPopup
						{
							Title = MineVik.Resources.Strings.error_occurred,
							Message = MineVik.Resources.Strings.label_upload_failed
						};
						popup.Confirmed += (s, args) =>
                        {
                            PopupLayout.EnableBackgroundGesture = true;
                            PopupLayout.DismissLayout();
						};
                        PopupLayout.EnableBackgroundGesture = false;
                        PopupLayout.ShowPopup(popup);
                    });
                });
        }

        /// <summary>
        /// Turns off the hamburger menu swipe on every appearance. On the first appearance only, it
        /// subscribes the four view model handlers and starts loading: a document item is
        /// downloaded, while a plain path goes to SetupPreview.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            HamburgerMenu.mdp.IsGestureEnabled = false;
            if (!initial_load)
            {
                initial_load = true;
                vm.FileUploaded += FileUploaded;
                vm.FileDownloaded += FileDownloaded;
                vm.FileUploadFailed += FileUploadFailed;
                vm.UpdateSigPad += UpdateSigPad;

                if (file_info != null)
                {
                    vm.DownloadFile(file_info);
                }
                else if (!string.IsNullOrEmpty(file_path))
                {
                    vm.SetupPreview(file_path);
                }
            }
        }

        /// <summary>
        /// Turns the hamburger swipe back on and removes the four handlers added in OnAppearing.
        /// initial_load stays true, so a later OnAppearing on this instance does not subscribe them
        /// again.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            HamburgerMenu.mdp.IsGestureEnabled = true;
            vm.FileUploaded -= FileUploaded;
            vm.FileDownloaded -= FileDownloaded;
            vm.FileUploadFailed -= FileUploadFailed;
            vm.UpdateSigPad -= UpdateSigPad;
        }

        /// <summary>
        /// On phones only, adapts the pad when the size really changes. Landscape hides the close
        /// button, removes the sheet margin and sizes the pad to App.PageHeight minus 115 on iOS or
        /// 145 on Android; for example, a PageHeight of 400 on iOS gives a pad 285 tall. Portrait
        /// restores the original values. If the pad is open, the view model is told and the view
        /// rezooms after 400 or 100 ms.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //Allow opening of signature pad horizontally -> Vertically + public index change
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (width != _width || height != _height)
                {
                    _width = width;
                    _height = height;

                    if (width > height)
                    {
                        close_sig.IsVisible = false;
                        sigpad_btn_layout.Margin = new Thickness(0, 0, 0, 0);
                        sig_pad.HeightRequest = App.PageHeight - Device.OnPlatform(115, 145, 0);
                        sig_pad.MinimumHeightRequest = App.PageHeight - Device.OnPlatform(115, 145, 0);
                    }
                    else
                    {
                        close_sig.IsVisible = true;
                        sigpad_btn_layout.Margin = new Thickness(0, Device.OnPlatform(30, 35, 0), 0, 0);
                        sig_pad.HeightRequest = portrait_sig_height;
                        sig_pad.MinimumHeightRequest = portrait_sig_height;
                    }

                    // Sign button opacity 0 means the pad is currently open; see ShowSignaturePad.
                    if (sign_btn.Opacity == 0)
                    {
                        vm.OrientationChange();

                        if (current_signature != null)
                        {
                            if (Device.OS == TargetPlatform.Android)
                            {
                                await Task.Delay(400);
                            }
                            else
                            {
                                await Task.Delay(100); 
                            }

                            web_view.ZoomToRect(ConvertPDFRectToOS(current_signature.Rectangle.X, current_signature.Rectangle.Y,
                                                                    200, -50));
                        }
                    }
                    
                }
            }
        }

		/// <summary>
		/// Handles the hardware back button. Returning true consumes the press. While a popup is
		/// open, back only closes popups that allow background dismissal. Unsaved signing edits get
		/// the same discard confirm as the nav bar back action.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            if(PopupLayout.IsPopupActive)
            {
                if(PopupLayout.EnableBackgroundGesture)
                {
                    PopupLayout.DismissLayout();
                }
                return true;
            }
			if (vm.PDFNeedsSignature && vm.PDFEdited())
			{
				ConfirmPopup popup = new ConfirmPopup()
				{
					Message = MineVik.Resources.Strings.document_signed_not_submitted,
					ConfirmBtnText = MineVik.Resources.Strings.okay_confirm,
					DenyBtnText = MineVik.Resources.Strings.btn_cap_cancel
				};
				popup.Confirmed += async (s, args) =>
				{
					vm.ResetPageVars();
					await Navigation.PopAsync();
				};
				popup.Cancelled += (s, args) =>
				{
					PopupLayout.EnableBackgroundGesture = true;
					PopupLayout.DismissLayout();
				};
				PopupLayout.EnableBackgroundGesture = false;
				PopupLayout.ShowPopup(popup);
                return true;
			}
			else
			{
				return base.OnBackButtonPressed();
			}
		}

        /// <summary>
        /// Maps a rectangle in PDF page units to web view coordinates. On iOS, with ContentWidth
        /// 1224 and PageWidth 612, the width ratio is 2; with ContentHeight 3168 over 2 pages and
        /// PageHeight 792, the height ratio is 1584/792 = 2. So (100, 50, 200, -50) becomes (200,
        /// 100, 400, -100). Elsewhere X and Y pass through unscaled, Width stays 0 and Height
        /// becomes the PDF page height.
        /// </summary>
        private Rectangle ConvertPDFRectToOS(double x, double y, double width, double height)
        {
            Rectangle rect = new Rectangle();

            if(Device.RuntimePlatform == Device.iOS)
            {
                // The content height is split evenly across NumPages to get the height of one
                // rendered page.
                double page_height = web_view.ContentHeight / vm.PDFInfo.NumPages;
				double width_ratio = web_view.ContentWidth / vm.PDFInfo.PageWidth;
				double height_ratio = page_height / vm.PDFInfo.PageHeight;

				rect.X = x * width_ratio;
				rect.Y = y * height_ratio;
				rect.Width = width * width_ratio;
				rect.Height = height * height_ratio;
            }
            else
            {
			    rect.X = x;
                rect.Y = y;
                rect.Height = vm.PDFInfo.PageHeight;
            }

            return rect;
        }
    }
}
