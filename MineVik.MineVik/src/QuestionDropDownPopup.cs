/*
 * Shows a drop-down popup listing OptionItem rows with DropDownCell. The items come from a
 * bindable ItemsSource that is forwarded to the inner list view whenever it changes. Selections go
 * to the base OnItemSelected. The popup height is computed from the row count, capped by the
 * available height. The list view is then given that height minus fixed margins.
 */
using System.Collections.ObjectModel;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class QuestionDropDownPopup: ListBasePopup
    {
        /// <summary>
        /// The default binding mode is two-way. OnItemsSourceChanged copies every new value onto
        /// the inner list view.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = 
            BindableProperty.Create("ItemsSource", typeof(ObservableCollection<OptionItem>), typeof(QuestionDropDownPopup), null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnItemsSourceChanged);

        public ObservableCollection<OptionItem> ItemsSource { 
            get { return (ObservableCollection<OptionItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        ListView list_view;

        public QuestionDropDownPopup(): base()
        {
            SetupLayout();
        }


        void SetupLayout()
        {
            WidthRequest = Numbers.popup_width_size;

            list_view = new ListView
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(DropDownCell)),
                SeparatorVisibility = SeparatorVisibility.None
            };

            list_view.ItemSelected += (sender, e) => { OnItemSelected(e.SelectedItem); };

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(15, 15, Device.OnPlatform(15, 5, 0), 10),
                Children =
                {
                    list_view
                }
            };

            Content = layout;
        }

        static void OnItemsSourceChanged(BindableObject obj, object oldValue, object newValue)
        {
            // The "as" cast and the null check skip any object that is not this popup.
            QuestionDropDownPopup layout = obj as QuestionDropDownPopup;

            if (layout != null)
            {
                layout.list_view.ItemsSource = (ObservableCollection<OptionItem>)newValue;
            }
        }

        protected override void CalculatePopupHeight(double max_height)
        {
            // For example, 4 rows at 30 give 120 + 20 = 140. With a max_height of 200 this takes
            // the else branch, so HeightRequest is 160.
            double list_height = ListHeight() + 20;

            if (list_height > max_height)
            {
                // For example, 10 rows give 320, which is more than 200. HeightRequest becomes 200
                // + 20 + 15 = 235. RowHeight()/2 uses integer division, so 30 gives 15, which
                // leaves half a row showing as a scroll hint.
                HeightRequest = max_height + 20 + RowHeight() / 2;
            }
            else
            {
                HeightRequest = list_height + 20;
            }

            // The list view height comes from the total popup height, as SetListViewHeight takes
            // off the margins.
            SetListViewHeight(HeightRequest);
        }

        protected override int ListHeight()
        {
            // ItemsSource must already be set; if it is null, .Count throws.
            return ((ObservableCollection<OptionItem>)list_view.ItemsSource).Count * RowHeight();
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            // This takes off 45 for padding and margin, so 160 becomes 115 and 235 becomes 190.
            list_view.HeightRequest = height - 20 - 25;
        }
    }
}
