/*
 * Shows a list of items as a popup whose ListView height is set to row count times row height, so
 * the popup is as tall as its rows. Setting ItemsSource hands the collection to the inner ListView
 * and recomputes that height. Setting RowHeight pushes the value to the ListView and recomputes
 * the height when items are already present. The ItemTemplate reaches the ListView through a
 * binding made in the constructor, and a picked row is re-raised as ItemSelected with the row's
 * item as Content.
 */
using System;
using System.Collections;

using Xamarin.Forms;

using MineVik.MobileShared.Popups;


namespace MineVik.MineVik
{
    /// <summary>
    /// Popup that lists ItemsSource with ItemTemplate, its ListView sized to exactly fit its rows;
    /// a picked row is passed on through ItemSelected.
    /// </summary>
    public class BaseListPopup : BasePopup
    {
        /// <summary>
        /// The default row height is 44 on iOS, 45 on Android and 0 on Windows Phone. The changed
        /// callback runs only when a different value is set, so a popup left at the default never
        /// copies it into the ListView.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create("RowHeight", typeof(double), typeof(BaseListPopup), 
                                    Device.OnPlatform(44.0, 45.0, 0.0), 
                                    BindingMode.OneWay, null, OnRowHeightChanged);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(BaseListPopup), null, 
                                    BindingMode.OneWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(BaseListPopup), null, BindingMode.OneWay);

        /// <summary>
        /// Inner ListView, created in the constructor and used as the popup's content; the static
        /// property callbacks size it.
        /// </summary>
        protected ListView list;


        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }


        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }


        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }


        public event EventHandler<MobileShared.ContentEventArgs> ItemSelected;


        public BaseListPopup()
        {
            list = new ListView { SeparatorVisibility = SeparatorVisibility.None };
            // Because this binds to the popup itself, a later ItemTemplate change flows to the
            // ListView without any callback.
            list.SetBinding(ListView.ItemTemplateProperty, new Binding(nameof(ItemTemplate), source: this));
            list.ItemSelected += (sender, e) => OnItemSelected(e.SelectedItem);
            Content = list;
        }


        /// <summary>
        /// The ListView is only updated once it has items; otherwise the new value stays on this
        /// popup, and OnItemsSourceChanged later falls back to it.
        /// </summary>
        static void OnRowHeightChanged(BindableObject obj, object oldValue, object newValue)
        {
            BaseListPopup baseListPopup = obj as BaseListPopup;
            if (baseListPopup != null && baseListPopup.list != null && baseListPopup.list.ItemsSource != null)
            {
                int itemCount = 0;
                double rowHeight = (double)newValue;
                // IEnumerable has no Count, so the items are counted by walking them.
                foreach (var item in baseListPopup.list.ItemsSource)
                {
                    itemCount++;
                }

                // ListView.RowHeight is an int, so a fractional value is truncated here while the
                // height request below uses the full value; 3 items at 44.5 give rows of 44 and a
                // height of 133.5.
                baseListPopup.list.RowHeight = (int)rowHeight;
                baseListPopup.list.HeightRequest = itemCount * rowHeight;
                baseListPopup.list.MinimumHeightRequest = baseListPopup.list.HeightRequest;
            }
        }


        static void OnItemsSourceChanged(BindableObject obj, object oldValue, object newValue)
        {
            BaseListPopup baseListPopup = obj as BaseListPopup;

            if (baseListPopup != null)
            {
                // A null collection clears the ListView's items and skips resizing, leaving the
                // previous height request in place.
                baseListPopup.list.ItemsSource = (IEnumerable)newValue;

                int itemCount = 0;
                if (baseListPopup.list.ItemsSource != null)
                {
                    foreach (var item in baseListPopup.list.ItemsSource)
                    {
                        itemCount++;
                    }

                    //  Right now we  need to set rowheight manually after items source
                    if (baseListPopup.list.RowHeight == -1)
                    {
                        baseListPopup.list.HeightRequest = itemCount * baseListPopup.RowHeight;
                        baseListPopup.list.MinimumHeightRequest = baseListPopup.list.HeightRequest;
                    }
                    else
                    {
                        baseListPopup.list.HeightRequest = itemCount * baseListPopup.list.RowHeight;
                        baseListPopup.list.MinimumHeightRequest = baseListPopup.list.HeightRequest;
                    }
                }
            }
        }


        /// <summary>
        /// Forwards the item to subscribers; with none attached, the selection is dropped.
        /// </summary>
        protected void OnItemSelected(object item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new MobileShared.ContentEventArgs { Content = item });
            }
        }


		/// <summary>
		/// Scrolling is queued on the main thread, and a null item does nothing.
		/// </summary>
		public void ScrollTo(object item, ScrollToPosition position, bool animated)
		{
			Device.BeginInvokeOnMainThread(() => {
				if (item != null)
				{
					list.ScrollTo(item, position, animated);
				}
			});
		}
    }
}
