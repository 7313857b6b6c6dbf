/*
 * Shows a patient's images, driven by PatientImagesViewModel as binding context. Bindings show
 * either the thumbnail grid or the positioned layout view, and view-model events lead to
 * navigation or a layout redraw. Timepoint and layout choices go through popups to view-model
 * commands, and taps on any thumbnail go to ImageSelectedCommand. The view model answers a tap
 * with ImageLoaded, which opens the ceph tracing or gallery page. Messaging-center reports from
 * the capture and upload pages are passed on to the view model by id.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Images;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik
{
    /// <summary>
    /// A patient's images by timepoint, opened from the profile picture: the thumbnails of one
    /// timepoint or one image layout, the gallery on a tap (ceph tracing for a traced image), and
    /// progress capture from the camera button. A horizontal swipe changes the timepoint.
    /// </summary>
    public class PatientImagesPage : BaseContentPage
    {
        readonly PatientImagesViewModel vm;
        readonly string patient_id;
        /// <summary>
        /// Holds the images of the chosen image layout at absolute positions; DrawLayout clears and
        /// refills it each time the view model changes the layout.
        /// </summary>
        readonly AbsoluteLayout layout_view = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Horizontal distance of the pan in progress, kept from the Running updates because the
        /// Completed update is judged on it.
        /// </summary>
        double pan_x;

        public PatientImagesPage(string patient_id, string patient_other_id, string patient_name)
        {
            Title = patient_name;
            this.patient_id = patient_id;
            vm = new PatientImagesViewModel(patient_id, patient_other_id);
            BindingContext = vm;

            // The view model answers an image selection with the tapped image and its timepoint's
            // images. An image with at least one analysis counts as traced and goes to ceph
            // tracing only when that feature is supported; otherwise it goes to the gallery with
            // the whole list.
            vm.ImageLoaded += (sender, e) =>
            {
                var images = (Tuple<IPatientTimepointImage, List<IPatientTimepointImage>>)e.Content;
                bool traced = images.Item1.ImageInfo.Analyses != null && images.Item1.ImageInfo.Analyses.Count > 0;
                if (traced && Program.FeatureSupported(enumAppFeature.CephTracing))
                    NavigateToPage(Navigation, typeof(CephTracingPage), images.Item1);
                else
                    NavigateToPage(Navigation, typeof(PatientImageGalleryPage), images.Item1, images.Item2);
            };
            // Capture and upload report through the messaging center, also while their pages are on
            // top of this one.
            MessagingCenter.Subscribe<string, string>(this, "ReloadTimepoints", (s, id) => vm.ReloadTimepoints(id));
            MessagingCenter.Subscribe<string, string>(this, "ReloadTimepointImages", (s, id) => vm.ReloadTimepointImages(id));
            MessagingCenter.Subscribe<string, string>(this, "FinishedUploadTimepointImages", (s, id) => vm.FinishedUploadTimepointImages(id));
            // The redraw replaces child views, so it runs on the main thread; e.Content carries
            // the timepoint and the chosen layout.
            vm.ChangeImageLayout += (sender, e) => Device.BeginInvokeOnMainThread(() => DrawLayout((Tuple<ITimepoint, IImageLayout>)e.Content));

            if (Program.FeatureSupported(enumAppFeature.PatientImageCapture))
            {
                SetNavBarItem(new Image { Source = "ic_camera_white.png", HeightRequest = 20, WidthRequest = 20 });
                NavBarItemClicked += async (sender, e) =>
                {
                    // Ignored while the view model is busy or the camera and storage permissions
                    // are refused; a null timepoint list is passed on as an empty one.
                    if (!vm.IsContentBusy && await App.Current.CheckCameraExternalStoragePermissions())
                        NavigateToPage(Navigation, typeof(ImageCapturePage), patient_id, vm.TimepointItemsSource ?? new List<ITimepoint>(), vm.SelectedTimepointId);
                };
            }

            SetupLayout();
        }

        void SetupLayout()
        {
            // Each drop-down binds its text and visibility to view-model paths; choosing an item
            // in its popup runs the matching command and closes the popup.
            var timepoint_dd = DropDown("TimepointSelection", "TpDropDownVis");
            timepoint_dd.Clicked += (sender, e) =>
            {
                var popup = new ChooseTimepointPopup { BindingContext = vm };
                popup.ItemSelected += (s, args) =>
                {
                    vm.TimepointOptionSelectedCommand.Execute((ITimepoint)args.Content);
                    PopupLayout.DismissLayout();
                };
                PopupLayout.ShowPopup(popup);
            };
            var layout_dd = DropDown("ImageLayoutSelection", "LayoutDropDownVis");
            layout_dd.Clicked += (sender, e) =>
            {
                var popup = new ChooseImageLayoutPopup { BindingContext = vm };
                popup.ItemSelected += (s, args) =>
                {
                    vm.ImageLayoutSelectedCommand.Execute((IImageLayout)args.Content);
                    PopupLayout.DismissLayout();
                };
                PopupLayout.ShowPopup(popup);
            };

            var prompt = new Label { FontSize = 20, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(20) };
            prompt.SetBinding(Label.TextProperty, "PromptCaptureMessage");
            prompt.SetBinding(IsVisibleProperty, "PromptCaptureVis");

            // Thumbnail taps send the tapped image, carried as the recognizer's parameter, to
            // ImageSelectedCommand; pans go to OnPanned.
            var grid = new PatientImagesGrid((sender, e) => vm.ImageSelectedCommand.Execute(((TappedEventArgs)e).Parameter), OnPanned);
            grid.SetBinding(PatientImagesGrid.ItemsSourceProperty, "ImagesItemsSource");
            grid.SetBinding(IsVisibleProperty, "AllImagesGridVisible");
            layout_view.SetBinding(IsVisibleProperty, "ImageLayoutVisible");

            var content = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { timepoint_dd, layout_dd } },
                    prompt,
                    new ScrollView { Content = new StackLayout { Children = { grid, layout_view } }, VerticalOptions = LayoutOptions.FillAndExpand }
                }
            };
            ActivityIndicator.Content = content;
            Content = ActivityIndicator;
        }

        static DropDownButton DropDown(string text, string visible)
        {
            var button = new DropDownButton
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                TextColor = Color.White,
                BorderRadius = 4,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Both arguments are binding paths on the view model, not literal text.
            button.SetBinding(DropDownButton.TextProperty, text);
            button.SetBinding(IsVisibleProperty, visible);
            return button;
        }

        void OnPanned(object sender, PanUpdatedEventArgs e)
        {
            // A swipe counts only at Completed with at least 50 units of travel: a TotalX of -80
            // moves to the next timepoint, +60 to the previous one, and -30 does nothing.
            if (e.StatusType == GestureStatus.Running)
                pan_x = e.TotalX;
            else if (e.StatusType == GestureStatus.Completed && Math.Abs(pan_x) >= 50)
            {
                if (pan_x < 0)
                    vm.NextTimepoint();
                else
                    vm.PreviousTimepoint();
                pan_x = 0;
            }
        }

        /// <summary>
        /// Places each image of the layout at its layout position, scaled to the page width.
        /// </summary>
        void DrawLayout(Tuple<ITimepoint, IImageLayout> images)
        {
            // Old images are removed first, so a layout without slots or a timepoint without
            // images leaves the view empty.
            layout_view.Children.Clear();
            var slots = images.Item2.LayoutImages;
            if (slots == null || images.Item1.Images == null || slots.Count == 0)
                return;
            // The layout's extent is the largest right edge and bottom edge over all slots.
            double right = 0, bottom = 0;
            foreach (var slot in slots)
            {
                right = Math.Max(right, slot.X + slot.Width);
                bottom = Math.Max(bottom, slot.Y + slot.Height);
            }
            // Fits the layout width into the page width less 20, the content's padding on both
            // sides, and uses App.PageWidth before the page is measured. A width of 380 and a
            // right edge of 720 give a scale of 0.5, so a slot at 360,0 sized 360x200 lands at
            // 180,0 sized 180x100. Math.Max guards against a zero extent.
            double scale = (Width > 0 ? Width - 20 : App.PageWidth - 20) / Math.Max(1, right);
            layout_view.HeightRequest = bottom * scale;
            foreach (var slot in slots)
            {
                // Each slot shows the first timepoint image of its image type; slots with no such
                // image or no thumbnail stay empty.
                var image = images.Item1.Images.Find(x => x.ImageInfo.ImageType == ((LayoutImage)slot).ImageType);
                if (image == null || image.ThumbImage == null)
                    continue;
                var bytes = image.ThumbImage;
                // The factory makes a fresh stream over the thumbnail bytes on each call, so the
                // source can be read again.
                var view = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromStream(() => new System.IO.MemoryStream(bytes)) };
                // Carries the image as the tap parameter, the same route a grid tap takes.
                var tap = new TapGestureRecognizer { CommandParameter = image };
                tap.Tapped += (sender, e) => vm.ImageSelectedCommand.Execute(((TappedEventArgs)e).Parameter);
                view.GestureRecognizers.Add(tap);
                layout_view.Children.Add(view, new Rectangle(slot.X * scale, slot.Y * scale, slot.Width * scale, slot.Height * scale));
            }
        }
    }
}
