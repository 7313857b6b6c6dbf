 /*
  * Shows an X-ray with two SVG overlays, a tracing and its measurements, stacked in one clipped
  * frame that sits inside a gesture container for pan and zoom. A drop-down button lets the user
  * pick an analysis, and a slider sets how see-through the X-ray is. Image sizes and sources come
  * from CephTracingViewModel through bindings. The view model's UpdateImages event resizes the
  * frame using the orientation that OnSizeAllocated records. The navigation bar is hidden in
  * landscape and while pan/zoom mode is on.
  */
 using System;
using MineVik.DataModel;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.DataModel.Core.Images;
using NControl.Controls;
using MineVik.MobileShared.Views;
using MineVik.MineVik.Resources;
using System.Threading.Tasks;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	public class CephTracingPage : BaseContentPage
	{
		/// <summary>
		/// Last allocated page size, starting at 0. OnSizeAllocated redoes its work only when the
		/// size actually changes.
		/// </summary>
		double _width;
		double _height;

		/// <summary>
		/// Set only by OnSizeAllocated, so it reads false (landscape) until the first size
		/// allocation.
		/// </summary>
		bool portrait;
		/// <summary>
		/// Mirrors the gesture container's mode from its ModeChanged event; OnSizeAllocated reads
		/// it to place the button and to keep the nav bar hidden.
		/// </summary>
		bool pan_zoom_mode;

		Image xray;
		SvgImage ceph_image;
		SvgImage measurements_image;

		CephTracingViewModel vm;

		AbsoluteLayout image_content;

		ImageGestureContainer gest_cont;
		DropDownButton drop_button;

		public CephTracingPage(IPatientTimepointImage image)
		{
			Title = Strings.title_ceph_tracing;

			vm = new CephTracingViewModel(image);

			vm.UpdateImages += (sender, e) =>
			{
				// Sets both the requested and the minimum size so the frame keeps the view model's
				// dimensions. It runs on the main thread because UI elements are changed.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (portrait)
					{
						image_content.HeightRequest = vm.PortraitFrameHeight;
						image_content.MinimumHeightRequest = vm.PortraitFrameHeight;

						image_content.MinimumWidthRequest = vm.PortraitFrameWidth;
						image_content.WidthRequest = vm.PortraitFrameWidth;
					}
					else
					{
						image_content.HeightRequest = vm.LandscapeFrameHeight;
						image_content.MinimumHeightRequest = vm.LandscapeFrameHeight;

						image_content.MinimumWidthRequest = vm.LandscapeFrameWidth;
						image_content.WidthRequest = vm.LandscapeFrameWidth;
					}
				});
			};

			BindingContext = vm;

			Image measurements_list = new Image { Source = "measurements.png", HeightRequest = 25, WidthRequest = 25 };
			SetNavBarItem(measurements_list);

			NavBarItemClicked += (sender, e) =>
			{
				// Taps are ignored while the view model reports busy content.
				if (!vm.IsContentBusy)
					NavigateToPage(Navigation, typeof(CephMeasurementsPage), vm);
			};

			SetupLayout();
		}

		void SetupLayout() {

			drop_button = new DropDownButton
			{
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				BorderRadius = 5,
				Margin = new Thickness(10, 10, 10, 0),
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromHex(Colors.primary),
			};

			drop_button.SetBinding(DropDownButton.TextProperty, new Binding("AnalysisTitle"));

			drop_button.Clicked += (sender, e) =>
			{
				// A new popup is built on each click and shares the page's view model. Picking an
				// item passes the chosen analysis to the view model and closes the popup.
				ChooseAnalysisPopup choose_analysis_popup = new ChooseAnalysisPopup();
				choose_analysis_popup.BindingContext = vm;

				choose_analysis_popup.ItemSelected += (s, args) =>
				{
					vm.AnalysisSelected((IAvailableAnalysis)args.Content);

					PopupLayout.DismissLayout();
				};

				PopupLayout.SizeChanged += choose_analysis_popup.PageSizeChanged;

				PopupLayout.ShowPopup(choose_analysis_popup);
			};

			// Starting opacity 0.8 matches the slider's initial value, so the two agree before the
			// user moves it.
			xray = new Image
			{
				Opacity = 0.8,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};

			xray.SetBinding(Image.SourceProperty, new Binding("ImageSource", BindingMode.Default, new ByteToImageFieldConverter()));
			xray.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
			xray.SetBinding(VisualElement.MinimumHeightRequestProperty, "ImageHeight");

			xray.SetBinding(VisualElement.WidthRequestProperty, "ImageWidth");
			xray.SetBinding(VisualElement.MinimumWidthRequestProperty, "ImageWidth");

			ceph_image = new SvgImage
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};

			ceph_image.SetBinding(SvgImage.SvgContentProperty, "SvgImageSource");
			ceph_image.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
			ceph_image.SetBinding(VisualElement.MinimumHeightRequestProperty, "ImageHeight");
			ceph_image.SetBinding(VisualElement.WidthRequestProperty, "ImageWidth");
			ceph_image.SetBinding(VisualElement.MinimumWidthRequestProperty, "ImageWidth");

			image_content = new AbsoluteLayout
			{
				BackgroundColor = Color.White,
				IsClippedToBounds = true,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			// The proportional rectangle (0,0,1,1) with all flags makes each child fill the frame.
			// Add order sets the stacking: X-ray at the bottom, tracing above it, measurements on
			// top.
			image_content.Children.Add(xray,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			image_content.Children.Add(ceph_image,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			measurements_image = new SvgImage
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				InputTransparent = true
			};

			measurements_image.SetBinding(SvgImage.SvgContentProperty, "SvgMeasurementsSource");
			measurements_image.SetBinding(VisualElement.HeightRequestProperty, "MeasImageHeight");
			measurements_image.SetBinding(VisualElement.MinimumHeightRequestProperty, "MeasImageHeight");
			measurements_image.SetBinding(VisualElement.WidthRequestProperty, "MeasImageWidth");
			measurements_image.SetBinding(VisualElement.MinimumWidthRequestProperty, "MeasImageWidth");

			image_content.Children.Add(measurements_image,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			Slider transparency_slider = new Slider
			{
				Minimum = 0,
				Maximum = 1,
				Value = 0.8,
				Margin = new Thickness(10, 0, 10, 10),
				VerticalOptions = LayoutOptions.End
			};

			transparency_slider.ValueChanged += (sender, e) =>
			{
				// Only the X-ray fades; the SVG overlays keep full opacity.
				xray.Opacity = e.NewValue;
			};

			gest_cont = new ImageGestureContainer
			{
				Content = image_content,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			gest_cont.ModeChanged += (sender, e) => {

				// The event content carries the new mode as a bool.
				pan_zoom_mode = (bool)e.Content;

				Device.BeginInvokeOnMainThread( async () => {
				
					if (pan_zoom_mode) {

						if (Device.OS == TargetPlatform.iOS && portrait)
						{
							// On iOS in portrait, the button's top margin grows from 10 to 20
							// while the nav bar is hidden.
							drop_button.Margin = new Thickness(10, 20, 10, 0);
						}

						HideNavBar = true;
					}
					else {

						if (Device.OS == TargetPlatform.iOS && portrait)
						{
							drop_button.Margin = new Thickness(10, 10, 10, 0);
						}


						// Leaving pan/zoom shows the nav bar only in portrait, matching
						// OnSizeAllocated, which keeps it hidden in landscape.
						if (this.Width < this.Height) {
							HideNavBar = false;
							if (Device.OS == TargetPlatform.Android)
							{
								await Task.Delay(250); // small delay, to have a smooth transition from hiding navigation bar
								UpdateNavbar();
							}
						}
					}
				});
			};

			// The gesture area, button and slider each fill the whole box. The button and slider
			// rely on VerticalOptions Start and End to sit at the top and bottom.
			AbsoluteLayout box = new AbsoluteLayout();


			box.Children.Add(gest_cont,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);


			box.Children.Add(drop_button,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			box.Children.Add(transparency_slider,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);
						   
			ActivityIndicator.Content = box;
			ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

			Content = ActivityIndicator;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// For example, rotating from 400x800 to 800x400 passes this check and switches to
			// landscape. An equal width and height counts as portrait.
			if (width != _width || height != _height) {
				_width = width;
				_height = height;

				if (width > height)
				{
					portrait = false;

					if (Device.OS == TargetPlatform.iOS && pan_zoom_mode)
					{
						drop_button.Margin = new Thickness(10, 10, 10, 0);
					}			
					HideNavBar = true;
				}
				else {
					
					portrait = true;

					if (Device.OS == TargetPlatform.iOS && pan_zoom_mode)
					{
						drop_button.Margin = new Thickness(10, 20, 10, 0);
					}			

					if (!pan_zoom_mode)
						HideNavBar = false;
				}

				// Relayouts the frame and redraws both SVGs at the new size.
				image_content.ForceLayout();
				ceph_image.Refresh();
				measurements_image.Refresh();
			}
		}
	}
}
