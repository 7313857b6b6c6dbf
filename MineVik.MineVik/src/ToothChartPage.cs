/*
 * Shows the tooth chart image for the id passed in, inside a gesture container, with a drop-down
 * button above it for switching chart views. A ToothChartViewModel built from that id is the
 * binding context. It supplies the button's visibility and text as well as the image source.
 * Tapping the button opens ChooseToothChartViewPopup over the view model's view list on the main
 * thread. Picking an entry runs ToothChartViewImageSelectedCommand with that view and dismisses
 * the popup.
 */
using System;
using System.Linq;
using MineVik.DataModel.TreatmentCard;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ToothChartPage : BaseContentPage
    {
		private ToothChartViewModel vm;

		private ImageGestureContainer gest_cont;

        private string ptceID;

        #region image pan and zoom variables
        private double StartX;
        private double StartY;
        private double TransX;
        private double TransY;
        #endregion

        public ToothChartPage(string id)
        {
            Title = Strings.title_tooth_chart;
            ptceID = id;

            vm = new ToothChartViewModel(ptceID);


            // SetupContent runs before BindingContext is assigned; the path bindings it declares
            // resolve once the view model is set on the next line.
            SetupContent();

            BindingContext = vm;
        }

		private void SetupContent()
		{
   
            DropDownButton v = new DropDownButton()
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            v.SetBinding(VisualElement.IsVisibleProperty, "ShowToothChartViewDropDown");
            v.SetBinding(DropDownButton.TextProperty, "ViewName");
            v.Clicked += ViewNameClicked;

            // A fixed 233×256 request sizes the image, while proportional bounds let it fill the
            // AbsoluteLayout.
            Image image = new Image{
                MinimumHeightRequest = 256,
                HeightRequest = 256,
                MinimumWidthRequest = 233,
                WidthRequest = 233
            };

			image.SetBinding(Image.SourceProperty, "ViewImage");

			AbsoluteLayout layout = new AbsoluteLayout
			{
                BackgroundColor = Color.White,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

			layout.Children.Add(image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            gest_cont = new ImageGestureContainer
			{
                VerticalOptions = LayoutOptions.FillAndExpand,
				Content = layout
			};

            StackLayout content = new StackLayout
            {
                Spacing = 10,
                Padding = 10
            };

            content.Children.Add(v);
            content.Children.Add(gest_cont);

            // The content is wrapped in the inherited ActivityIndicator container, which then
            // becomes the whole page content.
            ActivityIndicator.Content = content;

            Content = ActivityIndicator;
		}

        public void ViewNameClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
				// Taps are ignored while either the content or the page is busy, so no popup opens
				// during loading.
				if (!vm.IsContentBusy && !vm.IsPageBusy)
				{
					ChooseToothChartViewPopup popup = new ChooseToothChartViewPopup(vm.ToothChartViewList);
					popup.ItemSelected += (s, args) =>
					{
						// args.Content is cast to ToothChartView, matching the items the popup's
						// list was built from.
						vm.ToothChartViewImageSelectedCommand.Execute((ToothChartView)args.Content);
						PopupLayout.DismissLayout();
					};
					// Subscribes the popup to size changes of the popup layout before it is shown.
					PopupLayout.SizeChanged += popup.PageSizeChanged;
					PopupLayout.ShowPopup(popup);
				}
            });
        }
    }
}
