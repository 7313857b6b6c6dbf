/*
 * Shows a single-column list of OptionItem rows in a popup built on ListBasePopup.
 * OnItemsSourceChanged pushes ItemsSource into the inner ListView, and each selection is passed to
 * the base class's OnItemSelected. The overridden size hooks let the base class size the popup.
 * Height comes from the item count times the fixed 30-unit row height plus padding, is capped at a
 * maximum, and the list is then shrunk to fit inside.
 */
using System.Collections.ObjectModel;

using MineVik.MobileShared;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class PlainListPopup : ListBasePopup
    {
        /// <summary>
        /// TwoWay by default, so a binding can write a replaced collection back to its source.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<OptionItem>), typeof(QuestionDropDownPopup), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnItemsSourceChanged);

        ListView list_view;

        public ObservableCollection<OptionItem> ItemsSource
        {
            get => (ObservableCollection<OptionItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public PlainListPopup()
        {
            WidthRequest = Numbers.popup_width_size;

            // A fixed row height, which RowHeight and ListHeight use for their size arithmetic.
            list_view = new ListView { RowHeight = 30, ItemTemplate = new DataTemplate(typeof(DropDownCell)), SeparatorVisibility = SeparatorVisibility.None };
            list_view.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                OnItemSelected(e.SelectedItem);
            };

            // The right padding is chosen per platform through Device.OnPlatform, in iOS, Android,
            // Windows Phone order: 10, 5 or 0.
            var layout = new StackLayout { Padding = new Thickness(10, 10, Device.OnPlatform<int>(10, 5, 0), 10), Children = { list_view } };

            Content = layout;
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
            // Posts the scroll to the main thread, so a caller on another thread can still scroll
            // the list.
            Device.BeginInvokeOnMainThread(() =>
            {
                list_view.ScrollTo(item, position, animated);
            });
        }

        static void OnItemsSourceChanged(BindableObject obj, object oldValue, object newValue)
        {
            var panel = obj as PlainListPopup;
            if (panel == null)
                return;

            panel.list_view.ItemsSource = (ObservableCollection<OptionItem>)newValue;
        }

        protected override void CalculatePopupHeight(double max_height)
        {
            // Example: 4 items give 4 * 30 + 20 = 140, so with a cap of 200 the popup requests
            // 160. With a cap of 100 it requests 100 + 20 + 15 = 135, adding half a row.
            var popup_height = ListHeight() + 20;

            if (popup_height > max_height)
            {
                this.HeightRequest = max_height + 20 + (RowHeight() / 2);
            }
            else
            {
                this.HeightRequest = popup_height + 20;
            }

            // The list then requests the popup height minus 45; for 160 that is 115.
            SetListViewHeight(HeightRequest);
        }

        protected override int ListHeight()
        {
            // Total height of all rows: the item count of the list's current source times the row
            // height.
            return ((ObservableCollection<OptionItem>)list_view.ItemsSource).Count * RowHeight();
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            list_view.HeightRequest = height - 20 - 25;
        }
    }
}
