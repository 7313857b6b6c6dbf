/*
 * Builds a page that lists captured images from PatientImageCaptureViewModel, opens a tapped one
 * in a full-screen preview, and lets it be edited (crop, rotate, flip, mirror, adjust) before
 * upload. SetupLayout stacks every view in one AbsoluteLayout, each covering the whole page.
 * Overlays are never added or removed; they are shown or hidden by animating opacity and scale and
 * by toggling InputTransparent. The view model holds all state (selection, swipe index, edit
 * history, upload flags), and after each change the page re-renders the editor by passing
 * vm.UploadEditImage and vm.CurrentHistory to the IImageEditing dependency service. A tool adds a
 * history entry when it opens, then ConfirmEdit or CancelEdit runs when its submenu closes, and
 * UpdateUploadImage runs only when OK is pressed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using NControl.Controls;

using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Popups;
using MineVik.Utility;
using MineVik.MobileShared;
using SVG = MineVik.MineVik.Resources.SVG;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	/// <summary>
	/// Every handler here reads or writes the shared vm instance, so the page only works with the
	/// view model passed to its constructor.
	/// </summary>
	public class ImageCaptureSavePage : BaseContentPage
	{
		BaseFrame floating_nav;
		PatientImageCaptureViewModel vm;
		AbsoluteLayout image_show_view;
		/// <summary>
		/// True while old_image_gesture is the full-size image and image_gesture is the thumbnail
		/// on switch_btn. It is set only after a swap animation or a reset has finished.
		/// </summary>
		bool showing_old_image_gesture;
		ViewButton switch_btn;
		/// <summary>
		/// Two preview containers that trade places: one fills the preview, the other is shrunk and
		/// moved over switch_btn.
		/// </summary>
		ImageGestureContainer image_gesture, old_image_gesture;

		/// <summary>
		/// The editor overlay. Its header and main options bar are kept as fields so the submenu
		/// handlers can hide and restore them.
		/// </summary>
		View image_edit_view;
		StackLayout image_edit_header, image_edit_main_options;
		/// <summary>
		/// The editable preview. It is filled from IImageEditing.ApplyAdjustments output after
		/// every history change.
		/// </summary>
		CropImageView image_to_edit;
		ImageRotateCropSubmenuView rotate_crop_submenu_view;
		ImageAdjustSubmenuView adjust_submenu_view;

		int screen_width, screen_height;

		/// <summary>
		/// The view model becomes the BindingContext, so every string path bound in SetupLayout and
		/// the Build methods resolves against its properties.
		/// </summary>
		public ImageCaptureSavePage(PatientImageCaptureViewModel view_model)
		{
			vm = view_model;
			BindingContext = vm;

			SetupLayout();
		}

		/// <summary>
		/// Builds the overlays in a fixed order. The submenus are created after image_to_edit
		/// exists, because their handlers use it.
		/// </summary>
		private void SetupLayout()
		{
			var header = BuildHeader();

			screen_width = (int)App.PhonePixelWidth;
			screen_height = (int)App.PhonePixelHeight;

			var images_captured_list = new ListView
			{
				ItemTemplate = new CaptureImageItemDataTemlateSelector(),
				Footer = "",
				HasUnevenRows = true,
				Margin = new Thickness(0, 60, 0, 70),
				SeparatorVisibility = SeparatorVisibility.None
			};

			// The rows come from the view model's UploadItemSource property.
			// CaptureImageItemDataTemlateSelector picks the cell template for each row.
			images_captured_list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "UploadItemSource");
			images_captured_list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				// Clearing SelectedItem below raises ItemSelected again with null. This guard
				// ignores that second event.
				if (e.SelectedItem == null)
					return;

				var selected_item = (Models.PatientImageCaptureItem)e.SelectedItem;
				// Resetting the selection lets the same row be tapped again to reopen it.
				images_captured_list.SelectedItem = null;
				vm.SelectUploadImage(selected_item);

				ShowImageShowView();
			};

			floating_nav = BuildInfo();

			image_show_view = BuildImageShowView();
			// HideImageShowView sets InputTransparent, so the invisible preview (built at Scale 0,
			// Opacity 0) does not catch touches meant for the list.
			HideImageShowView();

			image_edit_view = BuildImageEditView();
			// The editor submenus are still null at this point, which is why HideImageEditView
			// calls Hide through the null-conditional operator.
			HideImageEditView();

			adjust_submenu_view = new ImageAdjustSubmenuView();
			adjust_submenu_view.Hide();
			// Cancel: CancelEdit runs first, so the re-render from UploadEditImage and
			// CurrentHistory no longer shows the unconfirmed adjustment. The toolbars come back,
			// and the margin returns to the 0,60,0,75 value set in BuildImageEditView.
			adjust_submenu_view.Close += (object sender, EventArgs e) =>
			{
				vm.CancelEdit();

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);

				image_edit_header.IsVisible = true;
				image_edit_main_options.IsVisible = true;
				image_to_edit.SetImageMargin(0, 60, 0, 75);
			};
			// Same steps as Close, except ConfirmEdit keeps the adjustment before the preview is
			// rebuilt.
			adjust_submenu_view.Done += (object sender, EventArgs e) =>
			{
				vm.ConfirmEdit();

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);
				
				image_edit_header.IsVisible = true;
				image_edit_main_options.IsVisible = true;
				image_to_edit.SetImageMargin(0, 60, 0, 75);
			};
			// Live preview while a slider moves. It marks the edit dirty and re-renders, but
			// leaves the toolbars hidden because the submenu is still open.
			adjust_submenu_view.UpdatedFilter += (object sender, EventArgs e) =>
			{
				vm.EditDirty = true;

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);
			};

			rotate_crop_submenu_view = new ImageRotateCropSubmenuView();
			rotate_crop_submenu_view.Hide();
			// The fine rotation on the view is cleared to 0 before CancelEdit, and crop mode is
			// turned off, so the editor goes back to its plain state.
			rotate_crop_submenu_view.Close += (object sender, EventArgs e) =>
			{
				image_to_edit.SetImageRotation(0, 0);

				vm.CancelEdit();

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);

				image_edit_header.IsVisible = true;
				image_edit_main_options.IsVisible = true;
				image_to_edit.DisableCropMode();
				image_to_edit.SetImageMargin(0, 60, 0, 75);
			};
			// The crop rectangle is read from the view into vm.Crop before ConfirmEdit runs, and
			// only in Done; Close never copies it.
			rotate_crop_submenu_view.Done += (object sender, EventArgs e) =>
			{
				vm.Crop = image_to_edit.GetCropRectStr();
				vm.ConfirmEdit();

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);

				image_edit_header.IsVisible = true;
				image_edit_main_options.IsVisible = true;
				image_to_edit.DisableCropMode();
				image_to_edit.SetImageMargin(0, 60, 0, 75);
			};
			// Rotation steps add up: with Rotation 0, two events carrying 90 give 180, which is
			// applied to the view with 25 as the second argument. Content must be a boxed float,
			// or the cast throws.
			rotate_crop_submenu_view.Rotate += (object sender, ContentEventArgs e) =>
			{
				vm.EditDirty = true;
				vm.Rotation += (float)e.Content;

				image_to_edit.SetImageOrientation(vm.Rotation, 25);
			};
			// Unlike Rotate, the offset replaces the previous value. Exact float comparison skips
			// repeats, so an unchanged value neither marks the edit dirty nor re-applies the
			// rotation.
			rotate_crop_submenu_view.RotateOffset += (object sender, ContentEventArgs e) =>
			{
				if (!vm.RotationOffset.Equals((float)e.Content))
				{
					vm.EditDirty = true;
					vm.RotationOffset = (float)e.Content;

					image_to_edit.SetImageRotation(vm.RotationOffset, 25);
				}
			};
			// Content must be a string accepted by Color.FromHex. The view model is updated only
			// when the colour differs, but the background is set again every time.
			rotate_crop_submenu_view.SetFillBGColor += (object sender, ContentEventArgs e) =>
			{
				var bg_color = (string)e.Content;

				if (!bg_color.Equals(vm.BgColor))
					vm.BgColor = bg_color;
				
				image_to_edit.BackgroundColor = Color.FromHex(vm.BgColor);
			};

			// Children are drawn in the order added, so each later view sits above the earlier
			// ones. The rectangle 0,0,1,1 with AbsoluteLayoutFlags.All stretches each one over the
			// whole page.
			var layout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			layout.Children.Add(header, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			layout.Children.Add(images_captured_list, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(floating_nav, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(image_show_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(image_edit_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(adjust_submenu_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(rotate_crop_submenu_view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);


			// The whole layout is wrapped in the ActivityIndicator inherited from BaseContentPage,
			// and that wrapper becomes the page Content.
			ActivityIndicator.Content = layout;
			ActivityIndicator.IsClippedToBounds = true;

			Content = ActivityIndicator;
		}

		/// <summary>
		/// Turns off the swipe gesture of HamburgerMenu.mdp while this page is shown.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			HamburgerMenu.mdp.IsGestureEnabled = false;

			// ResetImageShowView reads measured Width, Height, X and Y. It runs 200 ms after
			// appearing and is sent back to the main thread, because it changes views.
			Utility.ThreadPool.QueueUserWorkItem(async () =>
			{
				await Task.Delay(200);
				Device.BeginInvokeOnMainThread(ResetImageShowView);
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			HamburgerMenu.mdp.IsGestureEnabled = false;
		}

		#region Layout
		/// <summary>
		/// Header bar: a back button, then two bound labels stacked vertically. Both sit on the
		/// primary colour and are 55 high.
		/// </summary>
		StackLayout BuildHeader()
		{
			var back_btn = new ViewButton
			{
				View = new SvgImage
				{
					SvgAssemblyType = typeof(SVG.ResourceLoader),
					SvgResource = typeof(SVG.ResourceLoader).Namespace + ".arrow_back.svg",
					ColorMapping = "#000000=#FFFFFF",
					HeightRequest = 35, WidthRequest = 35,
					HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
				},
				WidthRequest = 50,
				MinimumWidthRequest = 50,
				BackgroundColor = Color.FromHex(Colors.primary),
				ShapeType = ShapeType.Box,
				CornerRadius = 0,
				StrokeWidth = 0
			};
			// Back pops the top modal page; it does not call any view model cleanup.
			back_btn.Clicked += async (object sender, EventArgs e) =>
			{
				await Navigation.PopModalAsync();
			};

			var patient_name_lbl = new Label
			{
				VerticalOptions = LayoutOptions.EndAndExpand,
				FontSize = 20,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			// The upper label shows TimepointName and the lower one TimepointDate.
			patient_name_lbl.SetBinding(Label.TextProperty, "TimepointName");

			var date_of_birth = new Label
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				FontSize = 16,
				TextColor = Color.White
			};
			date_of_birth.SetBinding(Label.TextProperty, "TimepointDate");

			var patient_info = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(10, 0, 10, 0),
				HeightRequest = 55, MinimumHeightRequest = 55,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { patient_name_lbl, date_of_birth }
			};

			return new StackLayout
			{
				Spacing = 0,
				HeightRequest = 55, MinimumHeightRequest = 55,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Orientation = Xamarin.Forms.StackOrientation.Horizontal,
				Children = { back_btn, patient_info }
			};
		}

		/// <summary>
		/// Bottom bar with the UploadDetails text and an upload icon. Taps are caught by a
		/// recognizer on the whole row, not just the icon.
		/// </summary>
		BaseFrame BuildInfo()
		{
			var txt_info = new Label
			{
				FontSize = 20, TextColor = Color.White, FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center
			};
			txt_info.SetBinding(Label.TextProperty, "UploadDetails");

			var upload_btn = new SvgImage
			{
				SvgAssemblyType = typeof(SVG.ResourceLoader),
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".upload.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 30, WidthRequest = 30,
				Margin = new Thickness(0, 0, 20, 0),
				HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center
			};
			var content = new StackLayout
			{
				Spacing = 0,
				BackgroundColor = Color.FromHex(Colors.primary),
				Orientation = Xamarin.Forms.StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { txt_info, upload_btn }
			};
			content.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// With zero images chosen, a 2000 ms toast is shown and nothing is uploaded.
					var count = vm.UploadingImagesCount;

					if (count.Equals(0))
					{
						TextToast toast = new TextToast(Strings.label_select_images_upload);
						ToastLayout.ShowToast(toast, 2000, ToastWrapper.Position.Mid);
						return;
					}

					
					// Both branches upload only from the popup's Confirmed handler.
					// EnableBackgroundGesture is turned off while a popup is open and back on when
					// it is dismissed, which OnBackButtonPressed uses to swallow the back key.
					if (vm.UploadingOverwriteImages)
					{
						var confirm_popup = new ConfirmPopup
						{
							Title = Strings.confirm,
							Message = Strings.captured_overwrite_existing_images,
							ConfirmBtnText = Strings.yes,
							DenyBtnText = Strings.no
						};
						confirm_popup.Confirmed += (object s, ContentEventArgs args) =>
						{
							PopupLayout.EnableBackgroundGesture = true;
							PopupLayout.DismissLayout();

							vm.UploadCapturedImages();
						};
						confirm_popup.Cancelled += (object s, ContentEventArgs args) =>
						{
							PopupLayout.EnableBackgroundGesture = true;
							PopupLayout.DismissLayout();
						};

						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(confirm_popup);
					}
					else
					{
						var notification_popup = new NotificationPopup
						{
							Title = Strings.pu_title_notice,
							Message = Strings.notification_upload_pat_img_background
						};
						notification_popup.Confirmed += (object s, ContentEventArgs args) =>
						{
							PopupLayout.EnableBackgroundGesture = true;
							PopupLayout.DismissLayout();

							vm.UploadCapturedImages();
						};

						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(notification_popup);
					}
				})
			});
			// Floats at the bottom of the page (VerticalOptions End, 60 high) above the list,
			// whose bottom margin of 70 leaves room for it.
			return new BaseFrame
			{
				Padding = 0, Margin = new Thickness(15, 0, 15, 10),
				HasShadow = true, CornerRadius = 5, IsClippedToBounds = true,
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End,
				HeightRequest = 60, MinimumHeightRequest = 60,
				Content = content
			};
		}

		/// <summary>
		/// Full-screen preview: two stacked gesture containers, a loading overlay, close, switch
		/// and edit buttons. It starts at Scale 0 and Opacity 0.
		/// </summary>
		AbsoluteLayout BuildImageShowView()
		{
			var show_info = new Label
			{
				FontSize = 20, HeightRequest = 60, MinimumHeightRequest = 60,
				TextColor = Color.White, FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 10, 0, 5),
				HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center
			};
			show_info.SetBinding(Label.TextProperty, "UploadImageName");

			var hide_button = new ViewButton
			{
				ShapeType = ShapeType.Circle,
				BackgroundColor = Color.Transparent,
				StrokeWidth = 0,
				WidthRequest = 50, HeightRequest = 50,
				MinimumWidthRequest = 50, MinimumHeightRequest = 50,
				HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(15, 15, 0, 0),
				View = new CrossIcon { LineWidth = 3, LineHeight = 24, IconColor = Color.White }
			};
			hide_button.Clicked += (object sender, EventArgs e)=>
			{
				HideImageShowView();
			};

			var show_image = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = App.PageHeight - 120
			};
			// UploadPrevImage holds bytes; ByteToImageFieldConverter turns them into an
			// ImageSource.
			show_image.SetBinding(Image.SourceProperty, "UploadPrevImage", converter: new ByteToImageFieldConverter());

			image_gesture = new ImageGestureContainer
			{
				Content = show_image,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 60, 0, 60)
			};

			// Swipes are bounded by the index: with UploadCaptureCount 5, SwipeLeft at index 4 and
			// SwipeRight at index 0 do nothing.
			image_gesture.SwipeLeft += (object sender, EventArgs e) =>
			{
				if (vm.UploadCurrentImageIndex != vm.UploadCaptureCount - 1)
				{
					vm.UploadSwipeLeft();
				}
			};
			image_gesture.SwipeRight += (object sender, EventArgs e) =>
			{
				if (vm.UploadCurrentImageIndex != 0)
				{
					vm.UploadSwipeRight();
				}
			};

			var old_show_image = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = App.PageHeight - 120
			};
			old_show_image.SetBinding(Image.SourceProperty, "UploadOldPrevImage", converter: new ByteToImageFieldConverter());

			old_image_gesture = new ImageGestureContainer
			{
				Content = old_show_image,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 60, 0, 60)
			};
			// Only shown when UploadOldPrevImageVis is true, the same binding as switch_btn below.
			old_image_gesture.SetBinding(IsVisibleProperty, "UploadOldPrevImageVis");

			// Before moving to another image, the view is reset so the current-image container is
			// full size again.
			old_image_gesture.SwipeLeft += (object sender, EventArgs e) =>
			{
				if (vm.UploadCurrentImageIndex != vm.UploadCaptureCount - 1)
				{
					ResetImageShowView();
					vm.UploadSwipeLeft();
				}
			};
			old_image_gesture.SwipeRight += (object sender, EventArgs e) =>
			{
				if (vm.UploadCurrentImageIndex != 0)
				{
					ResetImageShowView();
					vm.UploadSwipeRight();
				}
			};

			var loading_indicator = new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.White,
				HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
			};
			var prev_ai = new ContentView
			{
				InputTransparent = false,
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = App.PageHeight - 120,
				Content = loading_indicator
			};
			// Added after both images, so while UploadPrevImageAiVis is true it covers them. With
			// InputTransparent false it also takes their touches.
			prev_ai.SetBinding(IsVisibleProperty, "UploadPrevImageAiVis");


			switch_btn = new ViewButton
			{
				WidthRequest = 60, HeightRequest = 60,
				StrokeWidth = 0,
				Opacity = 0.3,
				ShapeType = ShapeType.Circle,
				Color = Color.FromHex(Colors.primary),
				Margin = new Thickness(20, 0, 0, 80),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.End,
			};
			switch_btn.SetBinding(IsVisibleProperty, "UploadOldPrevImageVis");
			// Swaps the full-size and thumbnail containers. The flag is updated only when the
			// animation ends, so a tap during the 250 ms swap still sees the old state.
			switch_btn.Clicked += (object sender, EventArgs e) =>
			{
				if (showing_old_image_gesture)
					AnimateShowImageShowView();
				else
					AnimateShowOldImageShowView();
			};

			var edit_button = new ViewButton
			{
				WidthRequest = 60, HeightRequest = 60,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.Transparent,
				Margin = new Thickness(0, 10, 10, 0),
				HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.StartAndExpand,
				View = new Image
				{
					Source = "ic_mode_edit_white.png",
					WidthRequest = 30, HeightRequest = 30,
					MinimumHeightRequest = 30, MinimumWidthRequest = 30,
					Aspect = Aspect.AspectFill
				}
			};
			// The view model prepares the edit image and history first. The editor is then filled
			// from them before it fades in.
			edit_button.Clicked += (object sender, EventArgs e) =>
			{
				vm.SetupUploadImagEditPage();

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);

				ShowImageEditView();
			};

			var layout = new AbsoluteLayout
			{
				Scale = 0, Opacity = 0,
				BackgroundColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Later children lie above earlier ones. The Animate and Reset methods change this
			// order with RaiseChild.
			layout.Children.Add(image_gesture, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(old_image_gesture, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(prev_ai, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(hide_button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(show_info, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(switch_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(edit_button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			return layout;
		}

		/// <summary>
		/// The editor has three layers: image_to_edit at the bottom, then the header (back, undo,
		/// redo, OK), then the tool bar pinned to the bottom.
		/// </summary>
		View BuildImageEditView()
		{
			image_edit_header = new StackLayout
			{
				Spacing = 0,
				HeightRequest = 60, MinimumHeightRequest = 60,
				Padding = new Thickness(10, 0, 10, 0),
				Orientation = Xamarin.Forms.StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Start
			};

			image_edit_main_options = new StackLayout
			{
				Padding = new Thickness(0, 15, 0, 0),
				HeightRequest = 60, MinimumHeightRequest = 60,
				BackgroundColor = Color.Black,
				Orientation = Xamarin.Forms.StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand
			};

			//  HEADER
			var back_btn_icon = new SvgImage
			{
				SvgAssemblyType = typeof(SVG.ResourceLoader),
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".arrow_back.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 35, WidthRequest = 35,
				HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
			};

			var back_btn = new ViewButton
			{
				HeightRequest = 35, WidthRequest = 35,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.Transparent,
				HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center,
				View = back_btn_icon
			};
			image_edit_header.Children.Add(back_btn);
			// Back clears the history and hides the editor without calling UpdateUploadImage,
			// unlike the OK button.
			back_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.ClearHistory();
				HideImageEditView();
			};


			var undo_btn_icon = new SvgImage
			{
				SvgAssemblyType = typeof(SVG.ResourceLoader),
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".undo.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 30, WidthRequest = 30,
				HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
			};

			var undo_btn = new ViewButton
			{
				HeightRequest = 35, WidthRequest = 35,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.Transparent,
				Margin = new Thickness(0, 0, 10, 0),
				HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center,
				View = undo_btn_icon
			};
			undo_btn.SetBinding(OpacityProperty, "UndoOpacity");
			image_edit_header.Children.Add(undo_btn);
			// The bound opacity doubles as the enabled state: only exactly 1 runs the undo. After
			// the history moves, the preview is rebuilt.
			undo_btn.Clicked += (object sender, EventArgs e) =>
			{
				if (undo_btn.Opacity.Equals(1))
				{
					vm.UndoHistory();

					var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

					image_to_edit.SetupImage(updated);
				}
			};


			var redo_btn_icon = new SvgImage
			{
				SvgAssemblyType = typeof(SVG.ResourceLoader),
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".redo.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 30, WidthRequest = 30,
				HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
			};

			var redo_btn = new ViewButton
			{
				WidthRequest = 35, HeightRequest = 35,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.Transparent,
				Margin = new Thickness(10, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center,
				View = redo_btn_icon
			};
			redo_btn.SetBinding(OpacityProperty, "RedoOpacity");
			image_edit_header.Children.Add(redo_btn);
			// Same rule as undo, using RedoOpacity.
			redo_btn.Clicked += (object sender, EventArgs e) =>
			{
				if (redo_btn.Opacity.Equals(1))
				{
					vm.RedoHistory();

					var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

					image_to_edit.SetupImage(updated);
				}
			};

			//--- Save
			var save_btn = new ViewButton 
			{
				WidthRequest = 35, HeightRequest = 35,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center,
				View = new Label
				{
					Text = Strings.ok,
					FontSize = 24,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}
			};
			image_edit_header.Children.Add(save_btn);
			// UpdateUploadImage is the only call in the editor that commits the edited image to
			// the view model.
			save_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.UpdateUploadImage();

				HideImageEditView();
			};


			//  MAIN
			image_to_edit = new CropImageView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			image_to_edit.Crop += (object sender, EventArgs e) =>
			{
				vm.EditDirty = true;
			};
			// Forwards the crop view's size to the rotate/crop submenu. The cast truncates, so
			// 123.9 becomes 123.
			image_to_edit.ChangedDimensions += (object sender, EventArgs e) =>
			{
				var dims = image_to_edit.GetCurrentDimensions();

				rotate_crop_submenu_view.ChangedDimensions((int)dims.Width, (int)dims.Height);
			};
			// This 0,60,0,75 margin is the one the submenu Close and Done handlers restore.
			image_to_edit.SetImageMargin(0, 60, 0, 75);
			image_to_edit.DisableCropMode();

			var crop_btn = new SvgIconDescView
			{
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".crop_rotate.svg",
				Description = "Crop", TextColor = Color.White.MultiplyAlpha(0.75),
				ColorMapping = "#000000=#FFFFFF",
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			image_edit_main_options.Children.Add(crop_btn);
			// The Crop entry is added first, and ConfirmEdit or CancelEdit later closes it. The
			// toolbars hide, the margin changes to 10,20,10,110, and the current size is pushed at
			// once instead of waiting for ChangedDimensions.
			crop_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.AddHistory(HistoryType.Crop);

				image_edit_header.IsVisible = false;
				image_edit_main_options.IsVisible = false;
				image_to_edit.BackgroundColor = Color.FromHex(vm.BgColor);

				rotate_crop_submenu_view.Show(vm.BgColor);
				image_to_edit.EnableCropMode();
				image_to_edit.SetImageMargin(10, 20, 10, 110);

				var dims = image_to_edit.GetCurrentDimensions();
				rotate_crop_submenu_view.ChangedDimensions((int)dims.Width, (int)dims.Height);
			};

			var flip_btn = new SvgIconDescView
			{
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".hor_flip.svg",
				Description = "Flip", TextColor = Color.White.MultiplyAlpha(0.75),
				ColorMapping = "#000000=#FFFFFF"
			};
			image_edit_main_options.Children.Add(flip_btn);
			// Flip and Mirror open no submenu. They only add a history entry and re-render at
			// once.
			flip_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.AddHistory(HistoryType.Flip);

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);
			};

			var mirror_btn = new SvgIconDescView
			{
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".vert_flip.svg",
				Description = "Mirror", TextColor = Color.White.MultiplyAlpha(0.75),
				ColorMapping = "#000000=#FFFFFF"
			};
			image_edit_main_options.Children.Add(mirror_btn);
			mirror_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.AddHistory(HistoryType.Mirror);

				var updated = DependencyService.Get<IImageEditing>().ApplyAdjustments(vm.UploadEditImage, vm.CurrentHistory);

				image_to_edit.SetupImage(updated);
			};

			var adjust_btn = new SvgIconDescView
			{
				SvgResource = typeof(SVG.ResourceLoader).Namespace + ".adjust.svg",
				Description = "Adjust", TextColor = Color.White.MultiplyAlpha(0.75),
				ColorMapping = "#000000=#FFFFFF",
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			image_edit_main_options.Children.Add(adjust_btn);
			// Adds the Adjust entry and shows the submenu. The preview is re-rendered only when
			// the submenu raises UpdatedFilter, Done or Close.
			adjust_btn.Clicked += (object sender, EventArgs e) =>
			{
				vm.AddHistory(HistoryType.Adjust);

				image_edit_header.IsVisible = false;
				image_edit_main_options.IsVisible = false;

				adjust_submenu_view.Show();
				image_to_edit.SetImageMargin(10, 20, 10, 110);
			};

			var layout = new AbsoluteLayout
			{
				BackgroundColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand
			};
			layout.Children.Add(image_to_edit, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(image_edit_header, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(image_edit_main_options, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			return layout;
		}

		/// <summary>
		/// InputTransparent changes at once, while the 250 ms fade and scale are not awaited.
		/// </summary>
		void ShowImageEditView()
		{
			image_edit_view.FadeTo(1, 250);
			image_edit_view.ScaleTo(1, 250);
			image_edit_view.InputTransparent = false;
		}
		/// <summary>
		/// Hiding the editor also hides both submenus, so a submenu left open cannot show when the
		/// editor reopens.
		/// </summary>
		void HideImageEditView()
		{
			image_edit_view.FadeTo(0, 250);
			image_edit_view.ScaleTo(0.9, 250);
			image_edit_view.InputTransparent = true;

			rotate_crop_submenu_view?.Hide();
			adjust_submenu_view?.Hide();
		}

		/// <summary>
		/// Scale is set back to 0 because hiding only shrinks to 0.9, so each opening grows from
		/// nothing.
		/// </summary>
		void ShowImageShowView()
		{
			image_show_view.Scale = 0;
			image_show_view.FadeTo(1, 250);
			image_show_view.ScaleTo(1, 250);
			image_show_view.InputTransparent = false;
		}
		void HideImageShowView()
		{
			image_show_view.FadeTo(0, 250);
			image_show_view.ScaleTo(0.9, 250);
			image_show_view.InputTransparent = true;
		}

		/// <summary>
		/// Instantly (1 ms) shrinks old_image_gesture onto switch_btn. With Width 400, Height 500
		/// and X, Y 0: new_scale = 0.1, diff_x = 180 − 10 = 170, diff_y = 225 − 5 = 220. Scaling
		/// about the centre places the left edge at X + 180, so translating by switch_btn.X − 170
		/// gives switch_btn.X + 10. That centres the 40-wide thumbnail in the 60-wide button;
		/// vertically it lands 5 below switch_btn.Y.
		/// </summary>
		void ResetImageShowView()
		{
			var new_scale = 50 / old_image_gesture.Height;
			var diff_x = ((old_image_gesture.Width * 1) - new_scale * old_image_gesture.Width) / 2 + old_image_gesture.X - (60 - new_scale * old_image_gesture.Width) / 2;
			var diff_y = ((old_image_gesture.Height * 1) - new_scale * old_image_gesture.Height) / 2 + old_image_gesture.Y - 5;

			// The thumbnail ignores touches, so taps on it reach switch_btn beneath it.
			old_image_gesture.InputTransparent = true;
			image_gesture.InputTransparent = false;

			old_image_gesture.TranslateTo(switch_btn.X - diff_x, switch_btn.Y - diff_y, 1);
			old_image_gesture.ScaleTo(new_scale, 1);

			image_gesture.TranslateTo(0, 0, 1);
			image_gesture.ScaleTo(1, 1);

			// Stacking order after this: full image at the bottom, then switch_btn, then the
			// thumbnail on top.
			image_show_view.RaiseChild(image_gesture);
			image_show_view.RaiseChild(switch_btn);
			image_show_view.RaiseChild(old_image_gesture);

			showing_old_image_gesture = false;
		}

		/// <summary>
		/// Mirror of ResetImageShowView with the roles swapped and animated over 250 ms:
		/// image_gesture becomes the thumbnail and old_image_gesture grows back to full size. Both
		/// containers are Reset before the move.
		/// </summary>
		async void AnimateShowOldImageShowView()
		{
			var new_scale = 50 / image_gesture.Height;
			var diff_x = ((image_gesture.Width * 1) - new_scale * image_gesture.Width) / 2 + image_gesture.X - (60 - new_scale * image_gesture.Width) / 2;
			var diff_y = ((image_gesture.Height * 1) - new_scale * image_gesture.Height) / 2 + image_gesture.Y - 5;

			old_image_gesture.InputTransparent = false;
			image_gesture.InputTransparent = true;

			image_gesture.Reset();
			old_image_gesture.Reset();

			await Task.WhenAll(
				image_gesture.TranslateTo(switch_btn.X - diff_x, switch_btn.Y - diff_y, 250),
				image_gesture.ScaleTo(new_scale, 250),
				old_image_gesture.TranslateTo(0,0, 250),
				old_image_gesture.ScaleTo(1, 250)
			);

			image_show_view.RaiseChild(old_image_gesture);
			image_show_view.RaiseChild(switch_btn);
			image_show_view.RaiseChild(image_gesture);

			showing_old_image_gesture = true;
		}

		/// <summary>
		/// Animated form of ResetImageShowView. Unlike the reset, it first calls Reset on both
		/// containers and awaits all four animations before restacking.
		/// </summary>
		async void AnimateShowImageShowView()
		{
			var new_scale = 50 / old_image_gesture.Height;
			var diff_x = ((old_image_gesture.Width * 1) - new_scale * old_image_gesture.Width) / 2 + old_image_gesture.X - (60 - new_scale * old_image_gesture.Width) / 2;
			var diff_y = ((old_image_gesture.Height * 1) - new_scale * old_image_gesture.Height) / 2 + old_image_gesture.Y - 5;

			old_image_gesture.InputTransparent = true;
			image_gesture.InputTransparent = false;

			image_gesture.Reset();
			old_image_gesture.Reset();

			await Task.WhenAll(
				old_image_gesture.TranslateTo(switch_btn.X - diff_x, switch_btn.Y - diff_y, 250),
				old_image_gesture.ScaleTo(new_scale, 250),
				image_gesture.TranslateTo(0, 0, 250),
				image_gesture.ScaleTo(1, 250)
			);

			image_show_view.RaiseChild(image_gesture);
			image_show_view.RaiseChild(switch_btn);
			image_show_view.RaiseChild(old_image_gesture);

			showing_old_image_gesture = false;
		}

		/// <summary>
		/// An open preview is closed first. A popup opened with background gestures off takes in
		/// the back key. Otherwise the default handling runs.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (image_show_view.InputTransparent.Equals(false))
			{
				HideImageShowView();
				return true;
			}

			if (PopupLayout.IsPopupActive && !PopupLayout.EnableBackgroundGesture)
			{
				return true;
			}

			return base.OnBackButtonPressed();
		}
		#endregion
	}
}
