/*
 * Builds a settings card with two collapsible sections, image size and image quality. Each section
 * has a tappable header row (title, current value, arrow) above a radio-button list. All state
 * comes from the bound ImageCaptureViewModel: value texts, arrow images, option lists, the
 * selected option and list visibility. Tapping a header runs DownArrowClickedCommand with the
 * section's setting type and then scrolls that list to its selected item. Picking a list entry
 * runs ItemSelectedCommand with an ImageCaptureSettingOption that carries the chosen value.
 * BindingContext must be an ImageCaptureViewModel before any tap or pick, because every handler
 * casts it with as and calls into it.
 */
using Xamarin.Forms;

using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels.Settings;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
    public class ImageCaptureSettingsCard : ContentView
    {
        /// <summary>
        /// Held as fields because the tap handlers are created before the lists, and they reach the
        /// lists through this when they run.
        /// </summary>
        private RadioButtonListView size_list;
        private RadioButtonListView quality_list;

        public ImageCaptureSettingsCard()
        {
            this.SetupLayout();
        }

        private void SetupLayout()
        {
            var sizeDownArrowClicked = new TapGestureRecognizer();
            sizeDownArrowClicked.Tapped += (s, e) =>
            {
                // as yields null for any other BindingContext type, and the next line would then
                // throw.
                var vm = this.BindingContext as ImageCaptureViewModel;
                vm.DownArrowClickedCommand.Execute(ImageCaptureSettingType.Size);
                // The command runs first, then the list scrolls to whatever item is currently
                // selected.
                size_list.ScrollToSelectedItem();
            };

            var qualityDownArrowClicked = new TapGestureRecognizer();
            qualityDownArrowClicked.Tapped += (s, e) =>
            {
                var vm = this.BindingContext as ImageCaptureViewModel;
                vm.DownArrowClickedCommand.Execute(ImageCaptureSettingType.Quality);
                quality_list.ScrollToSelectedItem();
            };

            // ********** Size ********** //

            var sizeSetting = new Label
            {
                Text = global::MineVik.MineVik.Resources.Strings.label_image_capture_size_setting,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var sizeValue = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End
            };
            // The value label and the list's OptionSelected both bind to SizeSelectionString, so
            // one property drives both the header text and the checked radio item.
            sizeValue.SetBinding(Label.TextProperty, "SizeSelectionString");

            var sizeArrow = new Image
            {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The arrow picture is supplied by the view model through SizeArrowImage and is not
            // fixed here.
            sizeArrow.SetBinding(Image.SourceProperty, "SizeArrowImage");

            this.size_list = new RadioButtonListView()
            {
                Footer = "",
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex(Colors.imagecapturesettings_card_bg_color),
                RowHeight = 30
            };

            this.size_list.SetBinding(RadioButtonListView.OptionListProperty, "SizeOptionList");
            this.size_list.SetBinding(RadioButtonListView.OptionSelectedProperty, "SizeSelectionString");
            // Whether the list shows is decided entirely by the view model's SizeListVisible.
            this.size_list.SetBinding(RadioButtonListView.IsVisibleProperty, "SizeListVisible");
            this.size_list.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with a null item, and this
                // guard ends that second call.
                if (e.SelectedItem == null) return;

                // The value is read before the selection is cleared. Clearing lets the same row
                // raise ItemSelected again on a later tap, while the checked mark comes from the
                // OptionSelected binding.
                object source = ((RadioButtonItem)e.SelectedItem).Source;
                ((ListView)sender).SelectedItem = null;

                // Only type_size is filled. Source must be an ImageCaptureSize, or this cast
                // throws inside the handler.
                ImageCaptureSettingOption option = new ImageCaptureSettingOption { 
                    type = ImageCaptureSettingType.Size, 
                    type_size = (ImageCaptureSize)source 
                };

                var vm = this.BindingContext as ImageCaptureViewModel;
                vm.ItemSelectedCommand.Execute(option);
            };

            var sizeList = new StackLayout()
            {
                Padding = new Thickness(0, 5, 0, 5),
                Children = {
                    this.size_list
                }
            };

            var sizeContent = new StackLayout()
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    sizeSetting, sizeValue, sizeArrow
                },
            };

            // The recognizer sits on the whole header row, so a tap on the title, value or arrow
            // has the same effect.
            sizeContent.GestureRecognizers.Add(sizeDownArrowClicked);

            // ********** Quality ********** //

            var qualitySetting = new Label
            {
                Text = global::MineVik.MineVik.Resources.Strings.label_image_capture_quality_setting,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var qualityValue = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End
            };
            qualityValue.SetBinding(Label.TextProperty, "QualitySelectionString");

            var qualityArrow = new Image
            {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            qualityArrow.SetBinding(Image.SourceProperty, "QualityArrowImage");

            this.quality_list = new RadioButtonListView()
            {
                Footer = "",
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex(Colors.imagecapturesettings_card_bg_color),
                RowHeight = 30
            };

            this.quality_list.SetBinding(RadioButtonListView.OptionListProperty, "QualityOptionList");
            this.quality_list.SetBinding(RadioButtonListView.OptionSelectedProperty, "QualitySelectionString");
            // Mirrors the size list, bound to the Quality-named view model properties.
            this.quality_list.SetBinding(RadioButtonListView.IsVisibleProperty, "QualityListVisible");
            this.quality_list.ItemSelected += (sender, e) =>
            {
                // Same guard against the null re-entry caused by clearing the selection.
                if (e.SelectedItem == null) return;

                // vm holds the raw option value here. The view model is fetched separately as
                // viewmodel.
                object vm = ((RadioButtonItem)e.SelectedItem).Source;
                ((ListView)sender).SelectedItem = null;

                // Only type_quality is filled. Source must be an ImageCaptureQuality, or the cast
                // throws.
                ImageCaptureSettingOption option = new ImageCaptureSettingOption { 
                    type = ImageCaptureSettingType.Quality, 
                    type_quality = (ImageCaptureQuality)vm 
                };

                var viewmodel = this.BindingContext as ImageCaptureViewModel;
                viewmodel.ItemSelectedCommand.Execute(option);
            };

            var qualityList = new StackLayout()
            {
                Padding = new Thickness(0, 5, 0, 5),
                Children = {
                    this.quality_list
                }
            };

            var qualityContent = new StackLayout()
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    qualitySetting, qualityValue, qualityArrow
                },
            };

            qualityContent.GestureRecognizers.Add(qualityDownArrowClicked);

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
            // bottom padding is 10, 20 or 0. A Utilities.Line separates the two sections.
            var mainContent = new StackLayout()
            {
                Padding = new Thickness(15, 10, 15, Device.OnPlatform(10, 20, 0)),
                Children = {
                    sizeContent, sizeList,
                    Utilities.Line(),
                    qualityContent,qualityList
                },
            };

            var card = new Card
            {
                CornerRadius = 0,
                Content = mainContent
            };

            // The outer padding is 10 on the sides and top and 0 at the bottom, so stacked cards
            // are spaced only by their top padding.
            var container = new StackLayout()
            {
                Padding = new Thickness(10, 10, 10, 0),
                Children = {
                    card
                }
            };

            this.Content = container;
        }
    }
}
