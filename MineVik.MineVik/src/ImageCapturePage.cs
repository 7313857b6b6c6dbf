/*
 * Runs a patient photo capture flow in three steps: pick a timepoint, pick a sequence or a single
 * image, then shoot with a live camera preview, edit each shot and pass the set to a save page.
 * SetupLayout builds every screen once and stacks them full size in one AbsoluteLayout. The
 * camera, preview and edit screens are shown and hidden by animating opacity and scale and
 * toggling InputTransparent, not by navigation. All capture state lives in a
 * PatientImageCaptureViewModel that is also the BindingContext; the page reacts to its events on
 * the main thread and calls it for swiping, edit history, saving and upload. Many buttons treat an
 * opacity of exactly 1 as enabled, and the capturing flag blocks most actions while a photo is
 * taken and processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MineVik.Utility;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core.Images;

using NControl.Controls;

using CarouselView.FormsPlugin.Abstractions;
using MineVik.DataModel.Core;
using MineVik.MobileShared.Converters;
using Tab = MineVik.MobileShared.Views.Tab;

namespace MineVik.MineVik
{
    public class ImageCapturePage : BaseContentPage
    {
        //Header
        private Label header_title; private View header;

        //Footer
        private View footer; private ViewButton footer_back;
        /// <summary>
        /// Shows the bound timepoint name in the footer. It stays at opacity 0 on the timepoint
        /// step and is set to 1 only when the footer moves to the capture step.
        /// </summary>
        private Label footer_timepoint; private ViewButton footer_next;

        //Containers
        private ViewButton flash_btn;
        /// <summary>
        /// page_content is the root that holds every overlay screen. view_content holds the
        /// timepoint and capturing step layouts at the same full-size bounds, so whichever was
        /// raised last is the one the user sees.
        /// </summary>
        private AbsoluteLayout page_content, view_content;
		private StackLayout timepoint_layout, capturing_layout;

        /// <summary>
        /// Assigned in the constructor only after SetupLayout has run. The build methods therefore
        /// touch vm only inside event handlers, which cannot fire until later.
        /// </summary>
        private PatientImageCaptureViewModel vm;

        private View image_capture_view;
        private AbsoluteLayout image_show_view;
        private View image_edit_view;
        private StackLayout image_edit_header, image_edit_main_options;
        /// <summary>
        /// image_data is a copy scaled down to screen pixels; every edit preview is rebuilt from it
        /// by replaying vm.CurrentHistory. image_data_original is the full-size capture, trimmed at
        /// the bottom, and it is what vm.SaveImage receives.
        /// </summary>
        private byte[] image_data, image_data_original;
        private CropImageView image_to_edit;
        private ImageAdjustSubmenuView adjust_submenu_view;
        private ImageRotateCropSubmenuView rotate_crop_submenu_view;

        /// <summary>
        /// pinching stays true from the start of a pinch until PinchTimer fires after the pinch
        /// ends, and OnSwiped ignores swipes while it is set. StartScale is the camera zoom factor
        /// captured when the pinch began.
        /// </summary>
        private bool pinching;
        private double StartScale, LastScale;

        /// <summary>
        /// Physical pixel size of the phone, cut to int. Used as the target size when a capture is
        /// scaled down for editing.
        /// </summary>
        private int screen_width, screen_height;

        private CameraPreview camera_preview;

        private View take_grid;
        /// <summary>
        /// Thickness, in layout units, of each of the four white bars that flash around the preview
        /// when a photo is taken.
        /// </summary>
        private int take_grid_width = 7;

        private TabContainer tabs;
        private Image prev_img; private ViewButton prev_img_btn;
        private Label image_name_title, image_show_title;
        private ListView tp_list;

        /// <summary>
        /// Y-axis rotation of the thumbnail button, kept at -180 times the current image index, so
        /// each step along the sequence turns it by half a turn.
        /// </summary>
        private int swipe_rotation;
        private string last_timepoint_id_added;

        /// <summary>
        /// showing_old_image_gesture records which of the two preview containers is in front.
        /// capturing is true from the shutter tap until the captured image has been processed and
        /// handed to the editor.
        /// </summary>
        private bool showing_old_image_gesture, capturing;
        private ViewButton switch_btn;
        private ImageGestureContainer image_gesture, old_image_gesture;

        /// <summary>
        /// Fires 500 ms after a pinch ends and clears pinching, so swipes are not read as part of
        /// the pinch.
        /// </summary>
        private MobileShared.Utils.Timer PinchTimer;

        /// <summary>
        /// Receives the patient id, the timepoints and the preselected timepoint id, and passes all
        /// three straight to the view model.
        /// </summary>
        public ImageCapturePage (string patient_id, List<ITimepoint> timepoints, string timepoint_id)
		{
			Title = "NOT VISIBLE";
            HideNavBar = true;

            capturing = false;

            // Builds all views before the view model exists, so the bindings set during the build
            // resolve once BindingContext is assigned below, and no view model event can reach a
            // view that has not been built yet.
            SetupLayout();

            vm = new PatientImageCaptureViewModel(patient_id, timepoints, timepoint_id);
            BindingContext = vm;
            // Casts e.Content to CaptureEntrance; any other content type throws. AddTimepoint
            // opens the create-timepoint page as a modal. TimepointSelected scrolls the list so
            // that the selected timepoint is at the top.
            vm.ImageCaptureEntrance += (object sender, ContentEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CaptureEntrance entrance = (CaptureEntrance)e.Content;
                    if (entrance.Equals(CaptureEntrance.AddTimepoint))
                    {
                        var createTPPage = await BuildPage<CreateTimepointPage>(vm);
                        await Navigation.PushModalAsyncSingle(createTPPage);
                    }
                    else if (entrance.Equals(CaptureEntrance.TimepointSelected))
                        tp_list.ScrollTo(vm.SelectedTimepoint, ScrollToPosition.Start, false);
                });
            };
            vm.TimepointAdded += OnTimepointAdded;
            // Shows a licence notice with background taps disabled, so the popup can only close
            // through its confirm button. That handler turns background taps back on before
            // dismissing.
            vm.NoAvailableLicenses += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var popup = new NotificationPopup
                    {
                        Title = MineVik.Resources.Strings.label_licenses,
                        Message = MineVik.Resources.Strings.label_no_licenses
                    };
                    popup.Confirmed += (object s, ContentEventArgs args) =>
                    {
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.DismissLayout();
                    };
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(popup);
                });
            };
            // Leaves in a set order. First it pops the loading modal, which is on the app-level
            // navigation stack. Then OnExit unsubscribes and restores orientation and the menu
            // gesture. Last it pops this page, because this path does not pass through
            // OnBackButtonPressed.
            vm.ImagesUploaded += (object sender, ContentEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Current.Navigation.PopModalAsync(); //Close Loading Page
                    OnExit();
                    await Navigation.PopAsync(); //Close This Page
                });
            };
            // When the selected timepoint's images have loaded, the view model raises this event,
            // and the camera screen opens on the main thread.
            vm.LoadedTPImages += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() => { this.ShowImageCaptureView(); });
            };
            // Makes the preview screen visible at once: scale and opacity are set directly, and
            // the 1 ms translate removes any offset left by ShowImageShowView. The thumbnail
            // animation then runs in capture mode, which pulses the camera header title.
            vm.ShowImagePreview += (object sender, EventArgs e) =>
            {
                image_show_view.Scale = 1;
                image_show_view.Opacity = 1;
                image_show_view.TranslateTo(0, 0, 1);
                image_show_view.InputTransparent = false;
                PerformPrevThumbnailAnimation(true);
            };
            // When the app resumes, the preview restarts only if the camera screen is the active
            // one, which the code reads from its InputTransparent being false. Portrait is forced
            // again, since it may have been lost while the app was in the background.
            MessagingCenter.Subscribe<string, string>(this, "OnResume", (sender, args) => 
            {
                if(camera_preview != null)
                {
                    if(!this.image_capture_view.InputTransparent)
                    {
                        camera_preview.StartPreview();
                        DependencyService.Get<Interfaces.IOrientationHandler>().SetPortrait();
                    }
                }
            });
            // When the app sleeps the preview always stops, whichever screen is showing.
            MessagingCenter.Subscribe<string, string>(this, "OnSleep", (sender, args) => 
            {
                if(camera_preview != null)
                    camera_preview.StopPreview();
            });

            // The callback checks that PinchTimer is not null before clearing pinching. The timer
            // is started when a pinch ends and stopped when a new one begins.
            PinchTimer = new Timer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (PinchTimer != null)
                    pinching = false;
            });
        }

        /// <summary>
        /// args.Content is unboxed as a bool, and only true leads to any action. The work is sent
        /// to the main thread because it scrolls the ListView.
        /// </summary>
        void OnTimepointAdded(object sender, ContentEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               if ((bool)args.Content)
                                               {
                                                   // Guid.Parse throws if the selected timepoint's Id
                                                   // is not a GUID. ToString then writes it in the
                                                   // default hyphenated lower-case form, so ids that
                                                   // differ only in case or braces end up as the same
                                                   // string.
                                                   last_timepoint_id_added = Guid.Parse(vm.SelectedTimepoint.Id).ToString();
                                                   tp_list.ScrollTo(vm.SelectedTimepoint, ScrollToPosition.Start, false);
                                               }
                                           });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Builds the page's view tree in one pass. It must run before any Show or Hide call,
        /// because those work on the fields assigned here.
        /// </summary>
        private void SetupLayout()
        {
            // Pixel sizes come from App and are cut to whole pixels, for example 1079.6 becomes
            // 1079.
            screen_width = (int)App.PhonePixelWidth;
            screen_height = (int)App.PhonePixelHeight;

            header = CreateHeader();
            footer = CreateFooter();

            this.timepoint_layout = BuildTimepointView();
            this.capturing_layout = BuildCapturingView();

            view_content = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // capturing_layout is added first and timepoint_layout second, so the timepoint step
            // sits on top when the page opens. The footer buttons swap the two later with
            // RaiseChild.
            view_content.Children.Add(capturing_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            view_content.Children.Add(timepoint_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var wrap = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { header, view_content, footer}
            };

            // Each overlay is hidden as soon as it is built, so it starts at opacity and scale 0
            // and passes touches through to the step layouts beneath. HideImageCaptureView also
            // stops the camera preview, which BuildImageCaptureView has just created.
            this.image_capture_view = BuildImageCaptureView();
            HideImageCaptureView();
            this.image_show_view = BuildImageShowView();
            HideImageShowView();
            // HideImageEditView runs here before the two submenus exist, which is why it checks
            // them for null.
            this.image_edit_view = BuildImageEditView();
            HideImageEditView();

            // The adjust submenu has three outcomes. Close cancels the open history entry, Done
            // confirms it, and UpdatedFilter only previews it. Each one rebuilds the edit preview
            // from the downsampled image plus the current history.
            adjust_submenu_view = new ImageAdjustSubmenuView();
            adjust_submenu_view.Hide();
            adjust_submenu_view.Close += (object sender, EventArgs e) =>
            {
                // After a cancel, the preview is rebuilt so the image drops the filter values the
                // user was trying out. The header and main options come back, and the margin
                // returns to the standard 60 top and 75 bottom used outside submenus.
                vm.CancelEdit();
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
                this.image_edit_header.IsVisible = true;
                this.image_edit_main_options.IsVisible = true;
                image_to_edit.SetImageMargin(0, 60, 0, 75);
            };
            adjust_submenu_view.Done += (object sender, EventArgs e) =>
            {
                vm.ConfirmEdit();
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
                this.image_edit_header.IsVisible = true;
                this.image_edit_main_options.IsVisible = true;
                image_to_edit.SetImageMargin(0, 60, 0, 75);
            };
            // Marks the edit as dirty and re-renders for every slider change. The entry is neither
            // confirmed nor cancelled here.
            adjust_submenu_view.UpdatedFilter += (object sender, EventArgs e) =>
            {
                vm.EditDirty = true;
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
            };


            // The rotate and crop submenu works the same way, but it also drives the crop view's
            // rotation, crop mode and fill colour.
            rotate_crop_submenu_view = new ImageRotateCropSubmenuView();
            rotate_crop_submenu_view.Hide();
            rotate_crop_submenu_view.Close += (object sender, EventArgs e) =>
            {
                // Clears the fine rotation shown on the crop view before cancelling, so the image
                // does not stay tilted after a cancel.
                image_to_edit.SetImageRotation(0, 0);
                vm.CancelEdit();
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
                this.image_edit_header.IsVisible = true;
                this.image_edit_main_options.IsVisible = true;
                image_to_edit.DisableCropMode();
                image_to_edit.SetImageMargin(0, 60, 0, 75);
            };
            rotate_crop_submenu_view.Done += (object sender, EventArgs e) =>
            {
                // Reads the crop rectangle from the view into vm.Crop before ConfirmEdit, so the
                // crop is set when the entry is confirmed and the history is replayed.
                vm.Crop = image_to_edit.GetCropRectStr();
                vm.ConfirmEdit();
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
                this.image_edit_header.IsVisible = true;
                this.image_edit_main_options.IsVisible = true;
                image_to_edit.DisableCropMode();
                image_to_edit.SetImageMargin(0, 60, 0, 75);
            };
            // Each Rotate event adds its angle to vm.Rotation, so two 90-degree steps give 180.
            // e.Content must be a boxed float, or the cast throws.
            rotate_crop_submenu_view.Rotate += (object sender, ContentEventArgs e) =>
            {
                vm.EditDirty = true;
                vm.Rotation += (float)e.Content;
                image_to_edit.SetImageOrientation(vm.Rotation);
            };
            // The fine rotation offset is stored and applied only when it differs from the current
            // value. Repeated events carrying the same angle therefore do not mark the edit as
            // dirty.
            rotate_crop_submenu_view.RotateOffset += (object sender, ContentEventArgs e) =>
            {
                if(!vm.RotationOffset.Equals((float)e.Content))
                {
                    vm.EditDirty = true;
                    vm.RotationOffset = (float)e.Content;
                    image_to_edit.SetImageRotation(vm.RotationOffset);
                }
            };
            // Stores the chosen hex fill colour only if it changed, but always repaints the crop
            // view background from vm.BgColor.
            rotate_crop_submenu_view.SetFillBGColor += (object sender, ContentEventArgs e) => 
            {
                string color = (string)e.Content;
                if(!color.Equals(vm.BgColor))
                    vm.BgColor = color;
                image_to_edit.BackgroundColor = Color.FromHex(vm.BgColor);
            };

            // Children added later sit above earlier ones. From bottom to top the order is the
            // step wrap, the camera screen, the preview screen, the editor, then the two submenus,
            // which must cover the editor.
            page_content = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            page_content.Children.Add(wrap, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_content.Children.Add(this.image_capture_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_content.Children.Add(this.image_show_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_content.Children.Add(this.image_edit_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_content.Children.Add(adjust_submenu_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            page_content.Children.Add(rotate_crop_submenu_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Puts the whole tree inside the page's activity indicator container, which becomes
            // the page Content, so loading states can cover every screen.
            this.ActivityIndicator.Content = page_content;
            this.ActivityIndicator.IsClippedToBounds = true;

            Content = ActivityIndicator;
		}
        /// <summary>
        /// Keeps the tab strip and the carousel in step. A carousel swipe selects the matching tab,
        /// and a tab tap moves the carousel. Both set the view model's capture mode by casting the
        /// position to CaptureType.
        /// </summary>
        StackLayout BuildCapturingView()
        {
            var sequence_tab = new Tab { Title = MineVik.Resources.Strings.image_capture_sequence_tab, Color = Color.Transparent };
            var image_tab = new Tab { Title = MineVik.Resources.Strings.image_capture_image_tab, Color = Color.Transparent };
            tabs = new TabContainer
            {
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                Pages = new List<Tab> { sequence_tab, image_tab },
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var carousel_view = new CarouselView
            {
                Position = 0,
                AnimateTransition = true,
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new CaptureTemplateSelector()
            };
            // Carousel pages come from the bound CarouselItems, and CaptureTemplateSelector picks
            // a template for each item.
            carousel_view.SetBinding(CarouselViewControl.ItemsSourceProperty, "CarouselItems");
            carousel_view.PositionSelected += (object sender, PositionSelectedEventArgs e) =>
            {
                int pos = e.NewValue;
                tabs.PageSelected = pos;
                vm.SetCaptureMode((CaptureType)pos);
                // On Android only, the view model is also told which kind was chosen: position 0
                // calls OnCaptureImageSelected and any other position calls
                // OnCaptureSequenceSelected.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (pos.Equals(0))
                        vm.OnCaptureImageSelected();
                    else
                        vm.OnCaptureSequenceSelected();
                }
            };
            // Mirrors the carousel handler for a tab tap. e.Content must be a boxed int.
            tabs.TabSelected += (object sender, ContentEventArgs e) =>
            {
                int pos = (int)e.Content;
                carousel_view.Position = pos;
                vm.SetCaptureMode((CaptureType)pos);
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (pos.Equals(0))
                        vm.OnCaptureImageSelected();
                    else
                        vm.OnCaptureSequenceSelected();
                }
            };
            var wrap = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { tabs, carousel_view }
            };
            return wrap;
        }

        /// <summary>
        /// Builds the timepoint step: a coloured column-header row, a list of timepoints, an
        /// empty-state label and a round add button.
        /// </summary>
        StackLayout BuildTimepointView()
        {
            var date_label = new Label
            {
                Text = MineVik.Resources.Strings.label_date,
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            var tpname_label = new Label
            {
                Text = MineVik.Resources.Strings.label_name,
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The grid has three columns: 25 units left empty, a fixed 90 for the date heading,
            // and an auto-sized name heading. The row is 40 high.
            var row = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(40, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }, Children =
                {
                    {date_label, 1, 0 },
                    {tpname_label, 2, 0 },
                }
            };
            var create_button = new ViewButton
            {
                WidthRequest = 60,
                HeightRequest = 60,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 30, 20),
                View = new SvgImage
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".add.svg",
                    ColorMapping = "#000000=#FFFFFF"
                }
            };
            // Opens the create-timepoint page as a modal. The ImageCaptureEntrance AddTimepoint
            // path opens the same page.
            create_button.Clicked += async (object sender, EventArgs e) =>
            {
                var createTPPage = await BuildPage<CreateTimepointPage>(vm);
                await Navigation.PushModalAsyncSingle(createTPPage);
            };
            var createtimepoint_label = new Label
            {
                Text = MineVik.Resources.Strings.label_create_timepoint,
                Opacity = 0.54,
                TextColor = Color.Black,
                FontSize = 21,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The empty-state label is bound to the negated TpListVis, so it and the list are
            // never visible at the same time.
            createtimepoint_label.SetBinding(Label.IsVisibleProperty, new Binding("TpListVis", converter: new NegateBooleanConverter()));
            tp_list = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(TimepointRadioButtonCell)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = "",
                HasUnevenRows = true
            };
            tp_list.SetBinding(ListView.ItemsSourceProperty, "TimepointItemSource");
            tp_list.SetBinding(ListView.IsVisibleProperty, "TpListVis");
            // Clearing SelectedItem lets the same row be tapped again, but it raises ItemSelected
            // a second time with null, which the guard at the top ignores. The view model keeps
            // the real selection.
            tp_list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                if (e.SelectedItem == null)
                    return;
                SelectableTimepointItem item = (SelectableTimepointItem)e.SelectedItem;
                tp_list.SelectedItem = null;
                vm.SelectTimepoint(item);
            };
            // The label, list and add button all fill the same bounds. The button is added last,
            // so it is drawn above the list.
            var contents = new AbsoluteLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            contents.Children.Add(createtimepoint_label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            contents.Children.Add(tp_list, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            contents.Children.Add(create_button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            var wrap = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    row,
                    contents
                }
            };
            return wrap;
        }

        /// <summary>
        /// Builds the camera screen: the live preview, with the header, swipe and pinch area,
        /// thumbnail button and shutter footer on top of it. The returned layout starts at scale
        /// and opacity 0.
        /// </summary>
        View BuildImageCaptureView()
        {
            #region content_header

            /* back */
            var header_back_btn = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 10),
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 35,
                    WidthRequest = 35
                }
            };
            // Does nothing while a capture is in progress. If any images are already captured, it
            // asks before leaving. Both paths reset the thumbnail flip, hide the camera screen
            // (which stops the preview), clear the view model's capture state and release the
            // capture session.
            header_back_btn.Clicked += (object sender, EventArgs e) =>
            {
                if(!this.capturing)
                {
                    if(vm.NumCapturedImages > 0)
                    {
                        ConfirmPopup popUp = new ConfirmPopup
                        {
                            Title = MineVik.Resources.Strings.confirm,
                            Message = MineVik.Resources.Strings.leave_image_capture_mode,
                            ConfirmBtnText = MineVik.Resources.Strings.yes,
                            DenyBtnText = MineVik.Resources.Strings.no
                        };
                        popUp.Confirmed += (object s, ContentEventArgs args) =>
                        {
                            this.swipe_rotation = 0;
                            this.prev_img_btn.RotationY = this.swipe_rotation;
                            this.prev_img.RotationY = this.swipe_rotation;
                            this.PopupLayout.DismissLayout();
                            this.HideImageCaptureView();
                            vm.ResetImageCaptureVars();
                            vm.ReleaseDICaptureSession();
                        };
                        popUp.Cancelled += (object s, ContentEventArgs args) => { this.PopupLayout.DismissLayout(); };
                        PopupLayout.ShowPopup(popUp);
                    }
                    else 
                    {
                        this.swipe_rotation = 0;
                        this.prev_img_btn.RotationY = this.swipe_rotation;
                        this.prev_img.RotationY = this.swipe_rotation;
                        this.HideImageCaptureView();
                        vm.ResetImageCaptureVars();
                        vm.ReleaseDICaptureSession();
                    }
                }
            };
            image_name_title = new Label 
            { 
                FontSize = 18, 
                TextColor = Color.White, 
                FontAttributes = FontAttributes.Bold, 
                HorizontalOptions = LayoutOptions.Start, 
                VerticalOptions = LayoutOptions.End, 
                Margin = new Thickness(15, 0, 0, 15), 
                LineBreakMode = LineBreakMode.TailTruncation 
            };
            // Shows the name of the current image slot, cut off at the end if it is too long.
            image_name_title.SetBinding(Label.TextProperty, "ImageName");
            var save_btn = new ViewButton
            {
                WidthRequest = 30,
                HeightRequest = 30,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                Margin = new Thickness(5, 0, 10, 10),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                DisableClickAnimation = true,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".done.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            // SaveOpacity comes from the view model, and a value of exactly 1 is what enables
            // saving.
            save_btn.SetBinding(ViewButton.OpacityProperty, "SaveOpacity");
            save_btn.Clicked += async (object sender, EventArgs e) =>
            {
                double opacity = save_btn.Opacity;
                if(opacity.Equals(1) && !this.capturing)
                {
                    // When every slot is filled, the upload list is built and the save page opens
                    // at once. Otherwise the user must confirm saving an incomplete set first.
                    if(vm.NumCapturedImages.Equals(vm.CaptureCount))
                    {
                        vm.CreateUploadImageList();
                        await Navigation.PushModalAsyncSingle(new ImageCaptureSavePage(vm));
                    }
                    else
                    {
                        var not_finished_popUp = new ConfirmPopup
                        {
                            Title = MineVik.Resources.Strings.confirm,
                            Message = MineVik.Resources.Strings.not_captured_all_images,
                            ConfirmBtnText = MineVik.Resources.Strings.yes,
                            DenyBtnText = MineVik.Resources.Strings.no
                        };
                        // The save page is pushed before the popup is dismissed, so the popup
                        // stays up until navigation has finished.
                        not_finished_popUp.Confirmed += async (object s, ContentEventArgs args) =>
                        {
                            vm.CreateUploadImageList();
                            await Navigation.PushModalAsyncSingle(new ImageCaptureSavePage(vm));
                            this.PopupLayout.DismissLayout();
                        };
                        not_finished_popUp.Cancelled += (object s, ContentEventArgs args) => { this.PopupLayout.DismissLayout(); };
                        this.PopupLayout.ShowPopup(not_finished_popUp);
                    }
                }
            };
            // Created hidden. When tapped it opens a 100 by 100 aligned popup, which recalculates
            // its size each time its size changes.
            var options_btn = new ViewButton
            {
                WidthRequest = 30,
                HeightRequest = 30,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                Margin = new Thickness(0, 0, 10, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".more.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 30,
                    WidthRequest = 30
                }
            };
            options_btn.Clicked += async (object sender, EventArgs e) =>
            {
                AlignedSimplePopup popup = new AlignedSimplePopup();
                popup.Size = new Xamarin.Forms.Size(100, 100);
                popup.WidthRequest = 100;
                popup.SizeChanged += (s, args) => { popup.AdjustDimensions(); };
                PopupLayout.ShowPopup(popup);
            };

            #endregion

            #region CaptureView

            // A 55-high bar of half-transparent black across the top of the preview, holding back,
            // title, save and options.
            var content_header = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { header_back_btn, image_name_title, save_btn, options_btn }
            };

            take_grid = BuildTakeGrid();

            // An empty view that fills the preview area and only catches gestures. It sits above
            // the shutter flash grid and below the thumbnail and header.
            var take_layout = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Both swipe recognizers call OnSwiped, which reads the direction from the sender. The
            // pinch recognizer drives camera zoom.
            var right = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            right.Swiped += OnSwiped;

            var left = new SwipeGestureRecognizer()
            {
                Direction = SwipeDirection.Left
            };
            left.Swiped += OnSwiped;

            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinched;

            take_layout.GestureRecognizers.Add(left);
            take_layout.GestureRecognizers.Add(right);
            take_layout.GestureRecognizers.Add(pinch);

            prev_img = new Image
            {
                WidthRequest = 60,
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                MinimumWidthRequest = 60,
                Aspect = Aspect.AspectFill
            };
            // The thumbnail shows the previous capture's bytes, and the converter falls back to
            // "no_prev_tp.png" when there are none.
            prev_img.SetBinding(Image.SourceProperty, new Binding("PrevImageThumbnail", converter: new ByteToImageFieldConverter("no_prev_tp.png")));

            // Clips the 60 by 60 thumbnail to rounded corners with a radius of 5.
            var prev_frame = new Frame 
            { 
                HasShadow = false, 
                Padding = 0, 
                Margin = 0, 
                WidthRequest = 60, 
                HeightRequest = 60, 
                MinimumHeightRequest = 60, 
                MinimumWidthRequest = 60, 
                CornerRadius = 5, 
                IsClippedToBounds = true, 
                Content = prev_img 
            };

            prev_img_btn = new ViewButton
            {
                WidthRequest = 60,
                HeightRequest = 60,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                Margin = new Thickness(0, 0, 10, 10),
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                DisableClickAnimation = true,
                View = prev_frame
            };
            // Opens the preview screen only when no capture is running. The view model loads the
            // image first, then the screen grows out from this button's position.
            prev_img_btn.Clicked += (object sender, EventArgs e) =>
            {
                if (!this.capturing)
                {
                    vm.LoadPreviewImage();
                    this.ShowImageShowView();
                }
            };

            // Order from bottom to top: flash grid, gesture area, thumbnail button, header. The
            // header and thumbnail must sit above the gesture area to receive taps.
            var content_layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            content_layout.Children.Add(take_grid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(take_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(prev_img_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            content_layout.Children.Add(content_header, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var flash = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".flash_on.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            this.flash_btn = new ViewButton
            {
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                View = flash
            };
            // Acts only at opacity 1, which ShowImageCaptureView sets when the camera reports a
            // flash unit, and only when no capture is running. It decides the current state by
            // comparing the icon resource path with the flash_on path. It then switches the icon,
            // the preview flash and the global setting that ShowImageCaptureView restores next
            // time.
            this.flash_btn.Clicked += (object sender, EventArgs e) =>
            {
                if(flash_btn.Opacity.Equals(1) && !this.capturing)
                {
                    string flash_off = typeof(Resources.SVG.ResourceLoader).Namespace + ".flash_off.svg";
                    string flash_on = typeof(Resources.SVG.ResourceLoader).Namespace + ".flash_on.svg";
                    if (flash.SvgResource == flash_on)
                    {
                        flash.SvgResource = flash_off;
                        camera_preview.Flash = false;
                        Program.PatientImageCaptureFlashEnabled = false;
                    }
                    else
                    {
                        flash.SvgResource = flash_on;
                        camera_preview.Flash = true;
                        Program.PatientImageCaptureFlashEnabled = true;
                    }
                }
            };
            var take_button = new ViewButton
            {
                WidthRequest = 90,
                HeightRequest = 90,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".twotone_lens.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 85,
                    WidthRequest = 85,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            // Setting capturing first blocks repeated taps and the other guarded buttons until
            // processing ends. The white frame flashes before the shot on Android and after it on
            // iOS. The editor opens straight away with an empty image while the photo is processed
            // in the background.
            take_button.Clicked += async (object sender, EventArgs e) =>
            {
                if (!this.capturing)
                {
                    this.capturing = true;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await take_grid.FadeTo(1, 5);
                        await Task.Delay(100);
                        // This fade is not awaited, so it runs while the capture goes on.
                        take_grid.FadeTo(0, 50);
                    }
                    this.image_data_original = await this.camera_preview.TakeAPicture();
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await take_grid.FadeTo(1, 5);
                        await Task.Delay(100);
                        take_grid.FadeTo(0, 50);
                    }
                    // Starts a new edit history for this shot and clears the editor, so the
                    // previous image is not shown while the new one is processed.
                    vm.SetupImageHistory();
                    image_to_edit.SetupImage(null);
                    this.ShowImageEditView();

                    _ = Task.Run(() =>
                    {
                        // Keeps the full width and the top (h - 100) / h of the height, measured
                        // on the preview. For a preview 800 units high that is 700 / 800 = 0.875,
                        // so the bottom eighth is cut off. The result replaces
                        // image_data_original.
                        this.image_data_original = DependencyService.Get<IImageEditing>().NormalizedCrop(this.image_data_original, 0, 0, 1, ((float)camera_preview.Height - 100) / (float)camera_preview.Height);
                        // Scales the trimmed capture down to the phone's pixel size for editing.
                        // The full-size version is kept for saving.
                        image_data = DependencyService.Get<IImageEditing>().DownSample(this.image_data_original, this.screen_width, this.screen_height);

                        // Back on the main thread the editor gets the small image and the original
                        // pixel size, so crop coordinates can be mapped to full resolution.
                        // capturing is cleared only now, which re-enables the OK and shutter
                        // buttons.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            image_to_edit.SetupImage(image_data);
                            ImageDimensions dim = DependencyService.Get<IImageEditing>().GetImageDimensions(this.image_data_original);
                            image_to_edit.SetupOriginalImageDimensions((int)dim.Width, (int)dim.Height);
                            rotate_crop_submenu_view.ChangedDimensions((int)dim.Width, (int)dim.Height);
                            this.capturing = false;
                        });
                    });
                }
            };
            var collection_img = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".collections.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var collection_img_btn = new ViewButton
            {
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                View = collection_img
            };
            collection_img_btn.SetBinding(ViewButton.OpacityProperty, "CollectionsOpacity");
            // Opens the sequence collection page when the bound CollectionsOpacity is exactly 1
            // and no capture is running.
            collection_img_btn.Clicked += async (object sender, EventArgs e) =>
            {
                if (collection_img_btn.Opacity.Equals(1))
                {
                    if(!this.capturing)
                        await Navigation.PushModalAsyncSingle(new SequenceCollectionPage(vm));
                }
            };

            // A 120-high black bar holding flash, shutter and collections, with 25 units between
            // them.
            var footer_layout = new StackLayout
            {
                Spacing = 25,
                HeightRequest = 120,
                MinimumHeightRequest = 120,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { this.flash_btn, take_button, collection_img_btn }
            };

            var bottom_wrap = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { content_layout, footer_layout }
            };

            // The preview is created with flash on and stopped at once. ShowImageCaptureView later
            // sets flash from the saved setting and starts the preview.
            this.camera_preview = new CameraPreview {Flash=true};
            this.camera_preview.StopPreview();
            // The camera fills the layout and the controls are laid over it. The layout starts
            // fully shrunk and transparent.
            var preview_layout = new AbsoluteLayout
            {
                Scale = 0,
                Opacity = 0,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            preview_layout.Children.Add(camera_preview, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            preview_layout.Children.Add(bottom_wrap, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            #endregion

            return preview_layout;
        }

        /// <summary>
        /// Four white bars, each take_grid_width units thick, in a layout that starts at opacity 0.
        /// The layout is input-transparent, so it never takes taps when the take button fades it
        /// in.
        /// </summary>
        View BuildTakeGrid()
        {
            var top_bar = new BoxView { Color = Color.White, HeightRequest = take_grid_width, MinimumHeightRequest = take_grid_width, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            var bottom_bar = new BoxView { Color = Color.White, HeightRequest = take_grid_width, MinimumHeightRequest = take_grid_width, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            var left_bar = new BoxView { Color = Color.White, WidthRequest = take_grid_width, MinimumWidthRequest = take_grid_width, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.FillAndExpand };
            var right_bar = new BoxView { Color = Color.White, WidthRequest = take_grid_width, MinimumWidthRequest = take_grid_width, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.FillAndExpand };
            var wrap = new AbsoluteLayout { Opacity = 0, InputTransparent = true, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            wrap.Children.Add(top_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            wrap.Children.Add(bottom_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            wrap.Children.Add(left_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            wrap.Children.Add(right_bar, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            return wrap;
        }

        /// <summary>
        /// Each time the page appears, the menu swipe is disabled, the preview screen's two image
        /// containers are set back to their default places, and portrait is forced.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            HamburgerMenu.mdp.IsGestureEnabled = false;
            this.ResetImageShowView();
            DependencyService.Get<Interfaces.IOrientationHandler>().SetPortrait();
        }

        /// <summary>
        /// Reverses what OnAppearing and the constructor set up: it turns the menu gesture back on,
        /// drops both lifecycle subscriptions and lets orientation rotate freely again.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            HamburgerMenu.mdp.IsGestureEnabled = true;
            MessagingCenter.Unsubscribe<string, string>(this, "OnResume");
            MessagingCenter.Unsubscribe<string, string>(this, "OnSleep");
            DependencyService.Get<Interfaces.IOrientationHandler>().SetNeutral();
        }

        /// <summary>
        /// Handles back in priority order. First, the camera screen alone leaves capture mode.
        /// Next, the preview screen closes. Then the editor closes an open submenu first, or else
        /// the editor itself. Only when none of these apply does the page exit. Any opacity other
        /// than exactly 0 counts as visible, including a value halfway through a fade.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if(!this.image_capture_view.Opacity.Equals(0) && this.image_show_view.Opacity.Equals(0) && this.image_edit_view.Opacity.Equals(0))
            {
                // When a popup is already up, or nothing has been captured, capture mode is left
                // at once without asking.
                if (!PopupLayout.IsPopupActive && vm.NumCapturedImages > 0)
                {
                    ConfirmPopup popUp = new ConfirmPopup
                    {
                        Title = MineVik.Resources.Strings.confirm,
                        Message = MineVik.Resources.Strings.leave_image_capture_mode,
                        ConfirmBtnText = MineVik.Resources.Strings.yes,
                        DenyBtnText = MineVik.Resources.Strings.no
                    };
                    popUp.Confirmed += (object s, ContentEventArgs args) =>
                    {
                        this.swipe_rotation = 0;
                        this.prev_img_btn.RotationY = this.swipe_rotation;
                        this.prev_img.RotationY = this.swipe_rotation;
                        this.HideImageCaptureView();
                        vm.ResetImageCaptureVars();
                        vm.ReleaseDICaptureSession();
                        this.PopupLayout.DismissLayout();
                    };
                    popUp.Cancelled += (object s, ContentEventArgs args) => { this.PopupLayout.DismissLayout(); };
                    PopupLayout.ShowPopup(popUp);       
                }
                else
                {
                    this.swipe_rotation = 0;
                    this.prev_img_btn.RotationY = this.swipe_rotation;
                    this.prev_img.RotationY = this.swipe_rotation;
                    this.HideImageCaptureView();
                    vm.ResetImageCaptureVars();
                    vm.ReleaseDICaptureSession();
                }
                return true;
            }
            // Closes the preview screen. The camera screen underneath is left running.
            if (!this.image_show_view.Opacity.Equals(0))
            {
                this.HideImageShowView();
                return true;
            }
            if(!this.image_edit_view.Opacity.Equals(0))
            {
                // The first back press closes whichever submenu is open, through its own Close
                // path, which cancels the open edit. A further press closes the editor.
                if(rotate_crop_submenu_view.Showing)
                    rotate_crop_submenu_view.OnClose();
                else if(adjust_submenu_view.Showing)
                    adjust_submenu_view.OnClose();
                else
                    this.HideImageEditView();
                return true;
            }
            this.OnExit();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Snaps the current image back to full size in front and shrinks the older image onto the
        /// switch button, all in 1 ms. The scale makes the old image 50 units tall. x is the left
        /// edge of the scaled view (scaling is about its centre), minus half the gap needed to
        /// centre it in the 60-wide button. For example, W=400, H=600, X=0, Y=60 gives scale 1/12,
        /// x = 183.3 - 13.3 = 170 and y = 270 + 60 - 5 = 325.
        /// </summary>
        private void ResetImageShowView()
        {
            double scale = 50 / this.old_image_gesture.Height;
            double x = (this.old_image_gesture.Width - (scale * this.old_image_gesture.Width)) / 2 + this.old_image_gesture.X - (60 - (scale * this.old_image_gesture.Width)) / 2;
            double y = (this.old_image_gesture.Height - (scale * this.old_image_gesture.Height)) / 2 + this.old_image_gesture.Y - 5;
            // The small old image ignores input, so a tap on it reaches the switch button beneath.
            // The raise order puts the thumbnail above the button, and the button above the
            // current image.
            this.old_image_gesture.InputTransparent = true;
            this.image_gesture.InputTransparent = false;
            this.old_image_gesture.TranslateTo(this.switch_btn.X - x, this.switch_btn.Y - y, 1);
            this.old_image_gesture.ScaleTo(scale, 1);
            this.image_gesture.TranslateTo(0, 0, 1);
            this.image_gesture.ScaleTo(1, 1); 
            this.image_show_view.RaiseChild(this.image_gesture);
            this.image_show_view.RaiseChild(this.switch_btn);
            this.image_show_view.RaiseChild(this.old_image_gesture);
            this.showing_old_image_gesture = false;
        }
        /// <summary>
        /// Swaps roles over 250 ms: the current image shrinks onto the switch button, using the
        /// same maths as ResetImageShowView, and the old image grows to full size. Both containers
        /// are reset before moving.
        /// </summary>
        private async void AnimateShowOldImageShowView()
        {
            /* shrink and move image gesture */
            double scale = 50 / this.image_gesture.Height;
            double x = (this.image_gesture.Width - (scale * this.image_gesture.Width)) / 2 + this.image_gesture.X - (60 - (scale * this.image_gesture.Width)) / 2;
            double y = (this.image_gesture.Height - (scale * this.image_gesture.Height)) / 2 + this.image_gesture.Y - 5;
            this.old_image_gesture.InputTransparent = false;
            this.image_gesture.InputTransparent = true;
            this.image_gesture.Reset();
            this.old_image_gesture.Reset();
            // Waits for all four animations, so the stacking order changes only after the move has
            // finished.
            await Task.WhenAll(this.image_gesture.TranslateTo(this.switch_btn.X - x, this.switch_btn.Y - y, 250), this.image_gesture.ScaleTo(scale, 250), this.old_image_gesture.TranslateTo(0, 0, 250), this.old_image_gesture.ScaleTo(1, 250));
            this.image_show_view.RaiseChild(this.old_image_gesture);
            this.image_show_view.RaiseChild(this.switch_btn);
            this.image_show_view.RaiseChild(this.image_gesture);
            this.showing_old_image_gesture = true;
        }
        /// <summary>
        /// The reverse of AnimateShowOldImageShowView: over 250 ms it brings the current image back
        /// to full size and puts the old one back on the switch button.
        /// </summary>
        private async void AnimateShowImageShowView()
        {
            /* restore image gesture size and position */
            double scale = 50 / this.old_image_gesture.Height;
            double x = (this.old_image_gesture.Width - (scale * this.old_image_gesture.Width)) / 2 + this.old_image_gesture.X - (60 - (scale * this.old_image_gesture.Width)) / 2;
            double y = (this.old_image_gesture.Height - (scale * this.old_image_gesture.Height)) / 2 + this.old_image_gesture.Y - 5;
            this.old_image_gesture.InputTransparent = true;
            this.image_gesture.InputTransparent = false;
            this.image_gesture.Reset();
            this.old_image_gesture.Reset();
            await Task.WhenAll(this.old_image_gesture.TranslateTo(this.switch_btn.X - x, this.switch_btn.Y - y, 250), this.old_image_gesture.ScaleTo(scale, 250), this.image_gesture.TranslateTo(0, 0, 250), this.image_gesture.ScaleTo(1, 250));
            this.image_show_view.RaiseChild(this.image_gesture);
            this.image_show_view.RaiseChild(this.switch_btn);
            this.image_show_view.RaiseChild(this.old_image_gesture);
            this.showing_old_image_gesture = false;
        }
        /// <summary>
        /// Builds the full-screen preview: the current image and an older comparison image in
        /// zoomable gesture containers, an empty-state swipe layer, a loading spinner, and top and
        /// bottom controls. It starts at scale and opacity 0.
        /// </summary>
        AbsoluteLayout BuildImageShowView()
        {
            this.image_show_title = new Label
            {
                FontSize = 20,
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 10, 0, 5),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            this.image_show_title.SetBinding(Label.TextProperty, "ImageName");
            // The image height is the page height minus 120, which matches the 60-unit top and
            // bottom margins of its container.
            var prev_image = new Xamarin.Forms.Image 
            { 
                HorizontalOptions = LayoutOptions.Center, 
                VerticalOptions = LayoutOptions.Center, 
                HeightRequest = App.PageHeight - 120 
            };
            prev_image.SetBinding(Image.SourceProperty, new Binding("PrevImage", converter: new ByteToImageFieldConverter(null)));
            this.image_gesture = new ImageGestureContainer { Content = prev_image };
            image_gesture.Margin = new Thickness(0, 60, 0, 60);
            image_gesture.VerticalOptions = LayoutOptions.FillAndExpand;
            // Shown only while NoImageCapVis is false. The swipeyo layer below takes over swiping
            // when no image has been captured.
            image_gesture.SetBinding(ImageGestureContainer.IsVisibleProperty, new Binding("NoImageCapVis", converter: new NegateBooleanConverter()));
            // Moves to the next slot unless already on the last one (CaptureCount - 1), then
            // pulses the preview title. The true flag is passed from this screen, while the camera
            // screen and the editor pass false.
            image_gesture.SwipeLeft += (object sender, EventArgs e) =>
            {
                if (vm.CurrentImageIndex != vm.CaptureCount - 1)
                {
                    vm.SwipeLeft(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            image_gesture.SwipeRight += (object sender, EventArgs e) =>
            {
                if( vm.CurrentImageIndex != 0)
                {
                    vm.SwipeRight(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            var old_prev_image = new Xamarin.Forms.Image 
            { 
                HorizontalOptions = LayoutOptions.Center, 
                VerticalOptions = LayoutOptions.Center, 
                HeightRequest = App.PageHeight - 120 
            };
            old_prev_image.SetBinding(Image.SourceProperty, new Binding("OldPrevImage", converter: new ByteToImageFieldConverter(null)));
            this.old_image_gesture = new ImageGestureContainer { Content = old_prev_image }; 
            this.old_image_gesture.Margin = new Thickness(0, 60, 0, 60);
            this.old_image_gesture.VerticalOptions = LayoutOptions.FillAndExpand;
            this.old_image_gesture.SetBinding(ImageGestureContainer.IsVisibleProperty, "OldPrevImageVis");
            // Calls ResetImageShowView first, so after the swipe the current image is back in
            // front and the comparison is shrunk again.
            this.old_image_gesture.SwipeLeft += (object sender, EventArgs e) =>
            {
                if (vm.CurrentImageIndex != vm.CaptureCount - 1)
                {
                    this.ResetImageShowView();
                    vm.SwipeLeft(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            this.old_image_gesture.SwipeRight += (object sender, EventArgs e) =>
            {
                if( vm.CurrentImageIndex != 0)
                {
                    this.ResetImageShowView();
                    vm.SwipeRight(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            // A faint layer that catches swipes when no image has been captured, so the user can
            // still move between slots.
            var swipeyo = new ContentView
            {
                Opacity = 0.3,
                Margin = new Thickness(0, 60, 0, 60),
                InputTransparent = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            swipeyo.SetBinding(ContentView.IsVisibleProperty, "NoImageCapVis");
            var left = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Left
            };
            // Unlike the container handlers, this resets the layout before the bounds check, so it
            // also resets at either end of the sequence.
            left.Swiped += (object sender, SwipedEventArgs e) => 
            {
                this.ResetImageShowView();
                if (vm.CurrentImageIndex != vm.CaptureCount-1)
                {
                    vm.SwipeLeft(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            var right = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            right.Swiped += (object sender, SwipedEventArgs e) => 
            {
                this.ResetImageShowView();
                if (vm.CurrentImageIndex != 0)
                {
                    vm.SwipeRight(true);
                    this.PerformPrevThumbnailAnimation(false);
                }
            };
            swipeyo.GestureRecognizers.Add(left);
            swipeyo.GestureRecognizers.Add(right);
            var not_capture_label = new Label
            {
                Text = MineVik.Resources.Strings.label_no_images_captured,
                TextColor = Color.White,
                Opacity = 0.75,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            not_capture_label.SetBinding(Label.IsVisibleProperty, "NoImageCapVis");
            // A 60-unit round button. Its size is the 60 used in the positioning maths, and it is
            // shown only when an older image exists, just like the old image container.
            this.switch_btn = new ViewButton
            {
                WidthRequest = 60,
                HeightRequest = 60,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Opacity = 0.3,
                Color = Color.FromHex(MineVik.Resources.Colors.primary),
                Margin = new Thickness(20, 0, 0, 80),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            this.switch_btn.SetBinding(ViewButton.IsVisibleProperty, "OldPrevImageVis");
            // Switches between the current image and the older one, based on which is in front.
            this.switch_btn.Clicked += (object sender, EventArgs e) =>
            {
                if (this.showing_old_image_gesture)
                    this.AnimateShowImageShowView();
                else
                    this.AnimateShowOldImageShowView();
            };

            var close_img = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".camera.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var close_btn = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 10),
                View = close_img
            };
            // The camera icon goes back to the camera screen. The image container's gesture state
            // is reset, so the next preview opens unzoomed.
            close_btn.Clicked += (object sender, EventArgs e) =>
            {
                this.HideImageShowView();
                image_gesture.Reset();
            };

            var collection_img = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".collections.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var collection_btn = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 10),
                View = collection_img
            };
            collection_btn.SetBinding(ViewButton.OpacityProperty, "CollectionsOpacity");
            // Opens the collection page when enabled. Unlike the camera screen's button, it does
            // not check capturing.
            collection_btn.Clicked += async (object sender, EventArgs e) =>
            {
                if(collection_btn.Opacity.Equals(1))
                    await Navigation.PushModalAsyncSingle(new SequenceCollectionPage(vm));
            };
            var prev_options_btn = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children = { close_btn, collection_btn }
            };
            var loading = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Visible while PrevImageAiVis is true. Because it is not input-transparent, it blocks
            // swipes on the image beneath while loading.
            var loading_wrap = new ContentView
            {
                InputTransparent = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = App.PageHeight - 120,
                Content = loading
            };
            loading_wrap.SetBinding(ContentView.IsVisibleProperty, "PrevImageAiVis");

            // Children added later sit on top. ResetImageShowView and the switch animations change
            // the order of the two image containers and the switch button after this.
            var info_layout = new AbsoluteLayout 
            { 
                Scale = 0, 
                Opacity = 0, 
                BackgroundColor = Color.Black, 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand 
            };
            info_layout.Children.Add(not_capture_label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(swipeyo, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(this.image_gesture, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(this.old_image_gesture, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(loading_wrap, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(prev_options_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(this.image_show_title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            info_layout.Children.Add(this.switch_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            return info_layout;
        }

        /// <summary>
        /// Builds the editor: undo, redo, back and OK along the top, a crop view in the middle, and
        /// crop, flip, mirror and adjust along the bottom. Every edit adds a view model history
        /// entry and re-renders the small image by replaying that history.
        /// </summary>
        View BuildImageEditView()
        {
            #region ImageEditHeader

            /* back */
            var edit_image_back = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };


            var undo_img = new SvgImage 
            { 
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader), 
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".undo.svg", 
                ColorMapping = "#000000=#FFFFFF", 
                HeightRequest = 30, 
                WidthRequest = 30 ,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var undo_btn = new ViewButton 
            { 
                WidthRequest = 35, 
                HeightRequest = 35, 
                StrokeWidth = 0, 
                ShapeType = ShapeType.OvalHorizontal, 
                Color = Color.Transparent, 
                Margin = new Thickness(0, 0, 10, 0), 
                HorizontalOptions = LayoutOptions.End, 
                VerticalOptions = LayoutOptions.Center, 
                View = undo_img
            };
            undo_btn.SetBinding(ViewButton.OpacityProperty, "UndoOpacity");
            // Works only when the bound UndoOpacity is exactly 1. It steps the history back and
            // re-renders the preview from the small image.
            undo_btn.Clicked += (object sender, EventArgs e) =>
            {
                if(undo_btn.Opacity.Equals(1))
                {
                    vm.UndoHistory();
                    var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                    image_to_edit.SetupImage(data);
                }
            };
            var redo_img = new SvgImage 
            { 
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader), 
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".redo.svg", 
                ColorMapping = "#000000=#FFFFFF", 
                HeightRequest = 30, 
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var redo_btn = new ViewButton 
            { 
                WidthRequest = 35, 
                HeightRequest = 35, 
                StrokeWidth = 0, 
                ShapeType = ShapeType.OvalHorizontal, 
                Color = Color.Transparent, 
                Margin = new Thickness(10, 0, 0, 0), 
                HorizontalOptions = LayoutOptions.Start, 
                VerticalOptions = LayoutOptions.Center, 
                View = redo_img
            };
            redo_btn.SetBinding(ViewButton.OpacityProperty, "RedoOpacity");
            // Works only when the bound RedoOpacity is exactly 1. It steps the history forward and
            // re-renders, the mirror of undo.
            redo_btn.Clicked += (object sender, EventArgs e) =>
            {
                if(redo_btn.Opacity.Equals(1))
                {
                    vm.RedoHistory();
                    var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                    image_to_edit.SetupImage(data);
                }
            };
            // Throws the shot's history away and closes the editor without saving. The camera
            // screen is still underneath.
            edit_image_back.Clicked += (object sender, EventArgs e) => 
            { 
                vm.ClearHistory();
                this.HideImageEditView(); 
            };
            var edit_image_ok_lbl = new Label 
            { 
                Text = MineVik.Resources.Strings.ok, 
                FontSize = 24, 
                TextColor = Color.White, 
                FontAttributes = FontAttributes.Bold, 
                HorizontalOptions = LayoutOptions.Center, 
                VerticalOptions = LayoutOptions.Center 
            };
            var edit_image_ok_btn = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.OvalHorizontal,
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                View = edit_image_ok_lbl  
            };
            // Ignored while background processing is still running, since until then
            // image_data_original has not been trimmed. It saves the full-size image, closes the
            // editor and, if this was not the last slot, moves to the next one. Once every slot is
            // filled, it asks whether to go on to saving.
            edit_image_ok_btn.Clicked += async (object sender, EventArgs e) =>
            {
                if (this.capturing)
                    return;
                vm.SaveImage(this.image_data_original);
                this.HideImageEditView();
                if(vm.CurrentImageIndex != vm.CaptureCount-1)
                {
                    vm.SwipeLeft(false);
                    await Task.Delay(200); // wait for the camera to return to 0 opacity
                    // Uses the default capture mode of the animation, so it flips the thumbnail
                    // and pulses the camera header title.
                    this.PerformPrevThumbnailAnimation();                                     
                }
                if(vm.NumCapturedImages.Equals(vm.CaptureCount))
                {
                    var create_new_sequence = new ConfirmPopup
                    {
                        Title = MineVik.Resources.Strings.confirm,
                        Message = MineVik.Resources.Strings.captured_all_images,
                        ConfirmBtnText = MineVik.Resources.Strings.yes,
                        DenyBtnText = MineVik.Resources.Strings.no,
                    };
                    // Builds the upload list and opens the save page, then dismisses the popup.
                    create_new_sequence.Confirmed += async (object s, ContentEventArgs args) =>
                    {
                        vm.CreateUploadImageList();
                        await Navigation.PushModalAsyncSingle(new ImageCaptureSavePage(vm));
                        this.PopupLayout.DismissLayout();
                    };
                    create_new_sequence.Cancelled += (object s, ContentEventArgs args) =>
                    {
                        this.PopupLayout.EnableBackgroundGesture = true;
                        this.PopupLayout.DismissLayout(); 
                    };
                    // Background taps are disabled, so the popup needs an answer. The cancel
                    // handler turns them back on.
                    this.PopupLayout.EnableBackgroundGesture = false;
                    this.PopupLayout.ShowPopup(create_new_sequence);
                }
            };

            this.image_edit_header = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children = { edit_image_back, undo_btn, redo_btn, edit_image_ok_btn }
            };

            #endregion

            #region ImageEditOperations

            // A 60-high black row of edit tools along the bottom. It is hidden whenever a submenu
            // is open.
            image_edit_main_options = new StackLayout
            {
                Padding = new Thickness(0, 15, 0, 0),
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var crop_rotate = new SvgIconDescView {Description = "Crop", ColorMapping = "#000000=#FFFFFF", TextColor=Color.White.MultiplyAlpha(0.75), SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".crop_rotate.svg", HorizontalOptions=LayoutOptions.EndAndExpand};
            image_edit_main_options.Children.Add(crop_rotate);
            // Opens a RotateCrop history entry, hides the main controls, paints the current fill
            // colour, and turns on crop mode. The 110-unit bottom margin leaves room for the
            // submenu. The submenu also receives the current image dimensions.
            crop_rotate.Clicked += (object sender, EventArgs e) =>
            {
                vm.AddHistory(HistoryType.RotateCrop);
                image_edit_header.IsVisible = false;
                image_edit_main_options.IsVisible = false;
                image_to_edit.BackgroundColor = Color.FromHex(vm.BgColor);
                rotate_crop_submenu_view.Show(vm.BgColor);
                image_to_edit.EnableCropMode();
                image_to_edit.SetImageMargin(10, 20, 10, 110);
                ImageDimensions dim = image_to_edit.GetCurrentDimensions();
                rotate_crop_submenu_view.ChangedDimensions((int)dim.Width, (int)dim.Height);
            };

            var flip_h = new SvgIconDescView { Description = "Flip", ColorMapping = "#000000=#FFFFFF", TextColor=Color.White.MultiplyAlpha(0.75), SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".hor_flip.svg" };
            image_edit_main_options.Children.Add(flip_h);
            // Flip and mirror need no submenu: each adds its history entry and re-renders at once.
            flip_h.Clicked += (object sender, EventArgs e) =>
            {
                vm.AddHistory(HistoryType.FlipHorizontal);
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
            };
            var flip_v = new SvgIconDescView { Description = "Mirror", ColorMapping = "#000000=#FFFFFF", TextColor=Color.White.MultiplyAlpha(0.75), SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".vert_flip.svg" };
            image_edit_main_options.Children.Add(flip_v);
            flip_v.Clicked += (object sender, EventArgs e) =>
            {
                vm.AddHistory(HistoryType.FlipVertical);
                var data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, vm.CurrentHistory);
                image_to_edit.SetupImage(data);
            };
            var adjust = new SvgIconDescView { Description = "Adjust", ColorMapping = "#000000=#FFFFFF", TextColor=Color.White.MultiplyAlpha(0.75), SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".adjust.svg", HorizontalOptions=LayoutOptions.StartAndExpand };
            image_edit_main_options.Children.Add(adjust);
            // Opens a Filter history entry and the adjust submenu. That entry is later confirmed
            // or cancelled by the submenu's Done or Close.
            adjust.Clicked += (object sender, EventArgs e) =>
            {
                vm.AddHistory(HistoryType.Filter);
                this.image_edit_header.IsVisible = false;
                this.image_edit_main_options.IsVisible = false;
                adjust_submenu_view.Show();
                image_to_edit.SetImageMargin(10, 20, 10, 110);
            };
            #endregion


            this.image_to_edit = new CropImageView {VerticalOptions=LayoutOptions.FillAndExpand, HorizontalOptions=LayoutOptions.FillAndExpand};
            // Dragging the crop area marks the edit as dirty. Dimension changes are passed on so
            // the submenu shows the current size.
            this.image_to_edit.Crop += (object sender, EventArgs e) =>
            {
                vm.EditDirty = true;
            };
            this.image_to_edit.ChangedDimensions += (object sender, EventArgs e) =>
            {
                ImageDimensions dim = image_to_edit.GetCurrentDimensions();
                rotate_crop_submenu_view.ChangedDimensions((int)dim.Width, (int)dim.Height);
            };
            // Starts with the default 60 top and 75 bottom margin and crop mode off, the same
            // state each submenu's Close and Done restore.
            this.image_to_edit.SetImageMargin(0, 60, 0, 75);
            this.image_to_edit.DisableCropMode();
            var edit_layout = new AbsoluteLayout {BackgroundColor = Color.Black, HorizontalOptions=LayoutOptions.FillAndExpand, VerticalOptions=LayoutOptions.FillAndExpand};
            edit_layout.Children.Add(this.image_to_edit, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            edit_layout.Children.Add(this.image_edit_header, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            edit_layout.Children.Add(this.image_edit_main_options, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            return edit_layout;
        }

        /// <summary>
        /// Builds the step header: a round close button and a title. Device.OnPlatform takes its
        /// values in the order iOS, Android, Windows Phone, so the button is 40 on iOS and 50 on
        /// Android.
        /// </summary>
        View CreateHeader()
        {
            var close_btn = new ViewButton
            {
                ShapeType = ShapeType.OvalHorizontal,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                StrokeWidth = 0,
                WidthRequest = Device.OnPlatform(40, 50, 0),
                MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
                HeightRequest = Device.OnPlatform(40, 50, 0),
                MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 5),
                View = new CrossIcon { LineWidth = 3, LineHeight = 24, IconColor = Color.White }
            };
            // Closes the whole page from either step, calling OnExit first to undo the page-level
            // setup.
            close_btn.Clicked += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    OnExit();
                    await Navigation.PopAsync();
                });
            };
            // Besides showing the step, the footer handlers compare this text against the literals
            // "Capturing" and "Timepoint" to tell which step is active.
            header_title = new Label
            {
                Text = MineVik.Resources.Strings.lbl_timepoint,
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 15)
            };
            var wrap = new StackLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children = { close_btn, header_title }
            };
            return wrap;
        }

        /// <summary>
        /// Builds the footer: back (hidden on the timepoint step), the timepoint name, and a next
        /// button whose opacity, bound to NextOpacity, decides whether it acts or shows a hint.
        /// </summary>
        View CreateFooter()
        {
            footer_timepoint = new Label
            {
                TextColor = Color.White,
                FontSize = 18,
                Opacity = 0,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            footer_timepoint.SetBinding(Label.TextProperty, "TimepointName");
            footer_back = new ViewButton
            {
                ShapeType = ShapeType.OvalHorizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                Opacity = 0,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            // Acts only on the capture step, where its opacity is 1. It hides itself and the
            // timepoint name, sets the title back to "Timepoint", turns the next icon back into an
            // arrow, and raises the timepoint list.
            footer_back.Clicked += (object sender, EventArgs e) =>
            {
                if (footer_back.Opacity.Equals(1))
                {
                    footer_timepoint.Opacity = 0;
                    header_title.Text = "Timepoint";
                    footer_back.Opacity = 0;
                    footer_next.View = new SvgImage
                    {
                        Rotation = 180,
                        SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                        SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                        ColorMapping = "#000000=#FFFFFF",
                        HeightRequest = 35,
                        WidthRequest = 35,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    view_content.RaiseChild(timepoint_layout);
                    vm.BackSelected();
                }
            };
            footer_next = new ViewButton
            {
                ShapeType = ShapeType.OvalHorizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 10, 5),
                View = new SvgImage
                {
                    Rotation = 180,
                    SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                    SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg",
                    ColorMapping = "#000000=#FFFFFF",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            footer_next.SetBinding(ViewButton.OpacityProperty, "NextOpacity");
            // With NextOpacity at 1 on the timepoint step, it switches to the capture step and
            // applies the capture mode of the selected tab. On the capture step it asks the view
            // model for a capture session instead. When it is disabled, a 2-second toast tells the
            // user what to choose.
            footer_next.Clicked += (object sender, EventArgs e) =>
            {
                double opacity = footer_next.Opacity;
                if (opacity.Equals(1))
                {
                    if (header_title.Text != "Capturing")
                    {
                        footer_timepoint.Opacity = 1;
                        header_title.Text = "Capturing";
                        footer_back.Opacity = 1;
                        footer_next.View = new Image
                        {
                            Source = "camera_white.png",
                            HeightRequest = 35,
                            WidthRequest = 35,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        };
                        view_content.RaiseChild(capturing_layout);
                        vm.SetCaptureMode((CaptureType)tabs.PageSelected);
                        tp_list.ScrollTo(vm.SelectedTimepoint, ScrollToPosition.Start, false);
                        return;
                    }
                    vm.GetDICaptureSession();
                    return;
                }
                var toast = new TextToast(null);
                if (header_title.Text.Equals("Timepoint"))
                    toast.Text = "Choose a Timepoint";
                else
                    toast.Text = "Choose a Sequence or Image";
                ToastLayout.ShowToast(toast, 2000, ToastWrapper.Position.Mid);
            };
            var wrap = new StackLayout
            {
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { footer_back, footer_timepoint, footer_next }
            };
            return wrap;
        }

        /// <summary>
        /// Waits for the camera to report a flash unit. With none, the flash button is made
        /// transparent, which also disables it. With one, the saved flash setting is applied to
        /// both the camera and the icon. The screen then fades in, accepts input and starts the
        /// preview.
        /// </summary>
        private async void ShowImageCaptureView()
        {
            bool has_flash_unit = await camera_preview.HasFlash();
            flash_btn.Opacity = has_flash_unit ? 1 : 0;
            if (has_flash_unit)
            {
                bool local_flash_enabled = Program.PatientImageCaptureFlashEnabled;

                SvgImage svg_image = (SvgImage)flash_btn.View;
                camera_preview.Flash = local_flash_enabled;
                svg_image.SvgResource = local_flash_enabled ? typeof(Resources.SVG.ResourceLoader).Namespace + ".flash_on.svg" : typeof(Resources.SVG.ResourceLoader).Namespace + ".flash_off.svg";
            }

            this.image_capture_view.FadeTo(1);
            this.image_capture_view.ScaleTo(1);
            this.image_capture_view.InputTransparent = false;
            this.camera_preview.StartPreview();
        }
        /// <summary>
        /// Fades and shrinks the camera screen to 0, lets touches through and stops the preview so
        /// the camera is not left running behind other screens.
        /// </summary>
        private void HideImageCaptureView()
        {
            this.image_capture_view.FadeTo(0);
            this.image_capture_view.ScaleTo(0);
            this.image_capture_view.InputTransparent = true;
            this.camera_preview.StopPreview();
        }
        /// <summary>
        /// Starts the preview screen shrunk and offset toward the thumbnail button, then grows it
        /// to full size in place. For a 400 by 800 page and a button at (320, 660) that is 60 by
        /// 60, x = 200 - 160 + 60 + 30 = 130 and y = 400 - 330 + 60 = 130.
        /// </summary>
        private void ShowImageShowView()
        {            
            Rectangle r = ScreenCoords.GetScreenCoordinates(this.prev_img_btn);
            double x = this.Width / 2 - (r.X / 2) + r.Width + r.Width / 2;
            double y = this.Height / 2 - (r.Y / 2) + r.Height;
            this.image_show_view.TranslationX = x;
            this.image_show_view.TranslationY = y;
            this.image_show_view.Scale = 0;
            this.image_show_view.FadeTo(1);
            this.image_show_view.ScaleTo(1);
            this.image_show_view.TranslateTo(0, 0);
            this.image_show_view.InputTransparent = false;
        }
        /// <summary>
        /// Shrinks to 0.9 rather than 0 while fading out. ShowImageShowView resets the scale to 0
        /// before it grows the screen again.
        /// </summary>
        private void HideImageShowView()
        {
            this.image_show_view.FadeTo(0);
            this.image_show_view.ScaleTo(0.9);
            this.image_show_view.InputTransparent = true;
        }
        private void ShowImageEditView()
        {
            this.image_edit_view.FadeTo(1);
            this.image_edit_view.ScaleTo(1);
            this.image_edit_view.InputTransparent = false;
        }
        private void HideImageEditView()
        {
            this.image_edit_view.FadeTo(0);
            this.image_edit_view.ScaleTo(0.9);
            this.image_edit_view.InputTransparent = true;
            // The submenus can still be null here, because SetupLayout hides the editor before
            // creating them.
            if (this.rotate_crop_submenu_view != null)
            {
                this.rotate_crop_submenu_view.Hide();
            }
            if (this.adjust_submenu_view != null)
            {
                this.adjust_submenu_view.Hide();
            }
        }
        /// <summary>
        /// Turns the button by -180 degrees per index and the image inside by the same amount the
        /// other way. The two rotations add up to 0, so the thumbnail never appears mirrored: index
        /// 2 gives -360 on the button and +360 on the image. The flag picks which title pulses to
        /// 1.5 and back: the camera header or the preview title.
        /// </summary>
        private async void PerformPrevThumbnailAnimation(bool capture_animation=true)
        {
            this.swipe_rotation = -180 * vm.CurrentImageIndex;
            this.prev_img_btn.RotateYTo(this.swipe_rotation);
            this.prev_img.RotationY = -this.swipe_rotation;
            if (capture_animation)
            {
                await this.image_name_title.ScaleTo(1.5);
                this.image_name_title.ScaleTo(1.0);
            }
            else
            {
                await this.image_show_title.ScaleTo(1.5);
                this.image_show_title.ScaleTo(1.0);
            }
        }

        /// <summary>
        /// Turns a pinch into camera zoom and blocks swipes while the pinch lasts.
        /// </summary>
        void OnPinched(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                // Stops any pending timer so a new pinch keeps swipes blocked. The zoom at the
                // start of the pinch is stored as the step size for the updates that follow.
                case GestureStatus.Started:
                    PinchTimer.Stop();
                    pinching = true;
                    this.LastScale = e.Scale;
                    this.StartScale = this.camera_preview.ZoomFactor;
                    break;
                case GestureStatus.Running:
                    this.LastScale = e.Scale;
                    // Each update adds (e.Scale - 1) times the starting zoom. From zoom 2.0, an
                    // update of 1.05 adds 0.1 to give 2.1, and a following update of 0.98 takes
                    // off 0.04 to give 2.06.
                    this.camera_preview.ZoomFactor = this.camera_preview.ZoomFactor + (e.Scale - 1)*this.StartScale;
                    break;
                case GestureStatus.Canceled:
                case GestureStatus.Completed:
				    //Set a 500ms delay to resume swiping when done pinching
					PinchTimer.Start();
                    break;
            }
        }

        /// <summary>
        /// Moves between capture slots on the camera screen. It is ignored when there is at most
        /// one slot, or while a pinch is active or just ended, and it stops at the first and last
        /// slots.
        /// </summary>
        void OnSwiped(object sender, EventArgs e)
        {
            if (vm.CaptureCount <= 1 || pinching)
                return;

            bool do_animation = false;
            SwipeGestureRecognizer swiped = (SwipeGestureRecognizer)sender;
            switch(swiped.Direction)
            {
                case SwipeDirection.Left:
                    if (vm.CurrentImageIndex != vm.CaptureCount-1)
                    {
                        vm.SwipeLeft(false);
                        do_animation = true;
                    }
                    break;
                case SwipeDirection.Right:
                    if (vm.CurrentImageIndex != 0)
                    {
                        vm.SwipeRight(false);
                        do_animation = true;
                    }
                    break;
            }
            if(do_animation)
                this.PerformPrevThumbnailAnimation(true);
        }

        /// <summary>
        /// Removes the popup's page-size handler, then removes itself from BackgroundExit.
        /// </summary>
        void PopupBGExit(object sender, EventArgs args) 
        {
            SizeChanged -= PopupLayout.Popup.PageSizeChanged;
            PopupLayout.BackgroundExit -= PopupBGExit;
        }

    }
}
