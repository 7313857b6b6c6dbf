/*
 * Shows a popup listing timepoints, 500 units wide on tablets and Numbers.popup_width_size
 * elsewhere. Items come from TimepointItemsSource on the binding context. Each row binds to the
 * whole item, and TimePointDateDescriptionConverter turns it into the row text. A tapped row is
 * passed to OnItemSelected, and the ListBasePopup sizing overrides report the item count times the
 * 30-unit row height.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChooseTimepointPopup : ListBasePopup
    {
        ListView list_view;

        public ChooseTimepointPopup()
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
                Text = MineVik.Resources.Strings.choose_timepoint,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            // The binding path "." passes the timepoint object itself to the converter, not one of
            // its properties.
            list_view = new ListView
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings =
                    {
                        {
                            TextCell.TextProperty,
                            new Binding(
                                ".",
                                converter: new TimePointDateDescriptionConverter())
                        }
                    }
                },
                SeparatorVisibility = SeparatorVisibility.None,
            };
            list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "TimepointItemsSource");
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
            // Needs ItemsSource to be a List<ITimepoint>, e.g. 5 timepoints give 5 × 30 = 150. A
            // null source throws on Count.
            return ((List<DataModel.Core.Images.ITimepoint>)list_view.ItemsSource).Count * RowHeight();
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
