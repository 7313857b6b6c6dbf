/*
 * Shows a popup with a bold title and a list of language styles. The popup is 500 units wide on
 * tablets and Numbers.popup_width_size elsewhere. Its rows come from a LanguageStyleItemsSource
 * property on the binding context, each showing its Description, and a tapped row is handed to
 * OnItemSelected from ListBasePopup. The ListHeight, RowHeight and SetListViewHeight overrides
 * report the list's natural height and accept a height to apply.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChooseLanguageStylePopup : ListBasePopup
    {
        ListView list_view;

        public ChooseLanguageStylePopup()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                WidthRequest = 500;
            }
            else
            {
                WidthRequest = Numbers.popup_width_size;
            }

            SetupLayout();
        }

        void SetupLayout()
        {
            var title = new Label
            {
                Text = MineVik.Resources.Strings.choose_language_style,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            list_view = new ListView
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings =
                    {
                        { TextCell.TextProperty, new Binding("Description") },
                    }
                },
                SeparatorVisibility = SeparatorVisibility.None,
            };
            // The binding is by property name, so no rows appear until the popup's BindingContext
            // supplies a LanguageStyleItemsSource property.
            list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "LanguageStyleItemsSource");
            list_view.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };


            var layout = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(20, 20, 20, 20),
                Children = { title, list_view }
            };

            Content = layout;
        }

        protected override int ListHeight()
        {
            // The natural height is the item count times the row height, e.g. 4 styles × 30 = 120.
            // The cast needs ItemsSource to be a List<LanguageStyle>, and a null source throws on
            // Count.
            return ((List<DataModel.Questionnaire.LanguageStyle>)list_view.ItemsSource).Count * RowHeight();
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            list_view.HeightRequest = height;
        }


        void ListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            OnItemSelected(e.SelectedItem);
        }
    }
}
