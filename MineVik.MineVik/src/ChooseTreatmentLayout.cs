/*
 * Shows a popup with a bold title above a list of text rows, each row showing an item's
 * Description. The list gets its items by binding to an ItemsSource property on whatever binding
 * context the popup receives. A tapped item is passed to the base class's OnItemSelected. The
 * height overrides report row count times the fixed row height, which lets the base popup size the
 * list.
 */
using System.Collections;
using MineVik.MineVik.Resources;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChooseTreatmentLayout: ListBasePopup
    {
        ListView list_view;

        public ChooseTreatmentLayout(): base()
        {
            WidthRequest = Numbers.popup_width_size;

            SetupLayout();
        }

        
        void SetupLayout()
        {
            Label title = new Label
            {
                Text = Strings.pu_title_choose_template,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };


            list_view = new ListView
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings = {
                        { TextCell.TextProperty, new Binding("Description") }
                    }
                },
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };

            // The path resolves against the popup's binding context. ListHeight casts the result
            // to IList, so the bound source must implement IList.
            list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ItemsSource");
            list_view.ItemSelected += (sender, e) => { OnItemSelected(e.SelectedItem); };

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(20, 15, Device.OnPlatform(20, 15, 0), 15),
                Children =
                {
                    title,
                    list_view
                }
            };

            Content = layout;
        }

        protected override int ListHeight()
        {
            // For example, 5 items at 30 each give 150.
            return ((IList)list_view.ItemsSource).Count * RowHeight();
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            list_view.HeightRequest = height;
        }
    }
}
