/*
 * Shows a modal page with a grid of the captured images in the view model's current sequence,
 * under a header holding a back button and the sequence name. The grid and an empty-state message
 * are both bound to the same CollectionsGridVis flag, the message through a negating converter, so
 * the message shows when the grid is hidden. Tapping a grid item passes that item's index to the
 * view model and then closes the page.
 */
using System;

using Xamarin.Forms;
using MineVik.DataModel.Aquarium;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;
using MineVik.Data;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Converters;
using MineVik.Utility;
using NControl.Controls;

namespace MineVik.MineVik
{
    public class SequenceCollectionPage : BaseContentPage
    {
        PatientImageCaptureViewModel vm;
        public SequenceCollectionPage(PatientImageCaptureViewModel view_model)
        {
            this.vm = view_model;
            // Turns off the hamburger menu's swipe gesture while this page is built.
            HamburgerMenu.mdp.IsGestureEnabled = false;
            // The page title is copied once here, while the header label below is bound to
            // SequenceName and so follows later changes.
            Title = this.vm.SequenceName;
            BindingContext = this.vm;
            SetupLayout();
        }

        void SetupLayout()
        {
            #region Header
            ViewButton return_btn = new ViewButton { WidthRequest = 35, HeightRequest = 35, StrokeWidth = 0, ShapeType = ShapeType.Circle, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Margin = new Thickness(10, 0, 0, 10) };
            // ColorMapping redraws the SVG's black as white, so the arrow shows on the coloured
            // header.
            return_btn.View = new SvgImage { SvgAssemblyType = typeof(Resources.SVG.ResourceLoader), SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".arrow_back.svg", HeightRequest = 35, WidthRequest = 35 , ColorMapping = "#000000=#FFFFFF"};
            return_btn.Clicked += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            };

            Label m_title = new Label
            {
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 15),
                LineBreakMode = LineBreakMode.TailTruncation   
            };
            // Tail truncation keeps a long sequence name on one line beside the back button.
            m_title.SetBinding(Label.TextProperty, "SequenceName");

            StackLayout title_layout = new StackLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children = { return_btn, m_title }
            };
            #endregion

            // The grid calls OnTapped for item taps; the tapped item arrives as the tap's
            // parameter.
            ItemGrid grid = new ItemGrid(OnTapped);
            // The template selector picks a cell layout for each item in CollectionItemSource.
            grid.ItemTemplate = new ImageGridItemDataTemplateSelector();
            grid.Padding = 10;
            grid.SetBinding(ItemGrid.ItemsSourceProperty, "CollectionItemSource");
            grid.SetBinding(ItemGrid.IsVisibleProperty, "CollectionsGridVis");

            Label no_timepoint_location = new Label
            {
                Text = MineVik.Resources.Strings.lbl_no_captured_img_sequence,
                Opacity = 0.54,
                Margin = new Thickness(30, 0, 30, 0),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The same flag as the grid, inverted, so only one of the two is visible at a time.
            no_timepoint_location.SetBinding(Label.IsVisibleProperty, new Binding("CollectionsGridVis", converter: new NegateBooleanConverter()));

            StackLayout content_stack = new StackLayout { 
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { title_layout, grid, no_timepoint_location }
            };

            ActivityIndicator.Content = content_stack;
            ActivityIndicator.IsClippedToBounds = true;
            Content = ActivityIndicator;
        }

        /// <summary>
        /// Expects the tap parameter to be a PatientImageCaptureItem; if it is not, item is null,
        /// the exception is caught and the page stays open.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            try
            {
                var item = ((TappedEventArgs)e).Parameter as PatientImageCaptureItem;
                // The selection is recorded before the page is popped, so the page underneath can
                // read it once this page closes.
                vm.SelectItemInCollection(item.Index);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            }
            catch (Exception)
            {
                //ignore
            }
        }
    }
}
