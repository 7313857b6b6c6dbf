/*
 * Builds two list-cell layouts that show an aquarium row with a thumbnail and a bold title, both
 * bound from the cell's binding context. The movable variant adds a 48x48 share area on the right
 * that holds two overlapping image buttons. Which button shows follows the cell's IsShared value,
 * and each click flips that value. A TwoWay binding carries the new state back to the bound item.
 * A separate Status binding decides whether the share area appears at all.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using ImageButton = MineVik.MobileShared.Views.ImageButton;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    public class AquariumShareableMovableCell : MovableViewCell
    {
        /// <summary>
        /// Defaults to false and is TwoWay, so a value set from the cell flows back to whatever the
        /// cell's IsShared is bound to.
        /// </summary>
        public static readonly BindableProperty IsSharedProperty =
            BindableProperty.Create ("IsShared", typeof(bool), typeof(AquariumShareableMovableCell), false, BindingMode.TwoWay);

        public bool IsShared {
            get { return (bool)GetValue (IsSharedProperty); }
            set { SetValue (IsSharedProperty, value); }
        }

        public AquariumShareableMovableCell ()
        {
            // Binds to the item's IsShared property with the property's default TwoWay mode, so
            // the toggles below update the bound item as well as the cell.
            this.SetBinding (IsSharedProperty, "IsShared");

            var aquarium_image = new Image {
                WidthRequest = 69,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The converter receives "aquarium_no_thumbnail.png" as its constructor argument
            // alongside the ImageSource binding.
            aquarium_image.SetBinding (Image.SourceProperty, new Binding ("ImageSource", converter: new ByteToImageFieldConverter ("aquarium_no_thumbnail.png")));

            var lbl_title = new Label {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lbl_title.SetBinding (Label.TextProperty, "Title");

            var _ibtn_share = new ImageButton
            {
                Image = "share.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ButtonColor = Color.Transparent
            };

            // Share button visibility goes through InverseBooleanConverter, while the unshare
            // button below binds IsShared directly, so the two buttons are driven by the same flag
            // in opposite ways.
            _ibtn_share.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsShared", converter: new  InverseBooleanConverter()));

            // Both buttons run the same toggle; visibility then changes only through the bindings,
            // not through anything set in this handler.
            _ibtn_share.Clicked += (sender, e) => {
                IsShared = !IsShared;
            };

            var _ibtn_unshare = new ImageButton
            {
                Image = "clear.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ButtonColor = Color.Transparent
            };

            _ibtn_unshare.SetBinding(StackLayout.IsVisibleProperty, "IsShared");

            _ibtn_unshare.Clicked += (sender, e) =>
            {
                IsShared = !IsShared;
            };

            var share_stack = new AbsoluteLayout
            {
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // The whole share area, with both buttons, is shown or hidden from the item's Status
            // passed through AquariumPresentationStatusConverter, independently of IsShared.
            share_stack.SetBinding(StackLayout.IsVisibleProperty, new Binding("Status", converter: new AquariumPresentationStatusConverter()));

            // With AbsoluteLayoutFlags.All, the rectangle (0, 0, 1, 1) is proportional, so each
            // button fills the full 48x48 area; the button added second is drawn over the first.
            share_stack.Children.Add(_ibtn_share, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            share_stack.Children.Add(_ibtn_unshare, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var title_stack = new StackLayout {
                Padding = new Thickness (15, 5, 10, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    aquarium_image, lbl_title, share_stack
                }
            };

            View = title_stack;
        }
    }

    /// <summary>
    /// Same thumbnail-and-title row as the movable cell, but with no share area and no IsShared
    /// binding.
    /// </summary>
    public class AquariumShareableCell : TappableViewCell
    {
        public AquariumShareableCell ()
        {
            var aquarium_image = new Image {
                WidthRequest = 69,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            aquarium_image.SetBinding (Image.SourceProperty, new Binding ("ImageSource", converter: new ByteToImageFieldConverter ("aquarium_no_thumbnail.png")));

            var lbl_title = new Label {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lbl_title.SetBinding (Label.TextProperty, "Title");

            var title_stack = new StackLayout {
                Padding = new Thickness (15, 5, 10, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    aquarium_image, lbl_title
                }
            };

            View = title_stack;
        }
    }
}
