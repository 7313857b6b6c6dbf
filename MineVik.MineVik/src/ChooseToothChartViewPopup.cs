/*
 * Builds a popup that lists tooth chart views by their Name, with a bold title above a list of
 * 50-unit rows, and passes each list selection to the inherited OnItemSelected. The overrides
 * ListHeight, RowHeight and SetListViewHeight give ListBasePopup the list's natural height and a
 * way to set it. The height is the item count times the row height, so the list can size itself to
 * its contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.TreatmentCard;
using MineVik.MineVik.Resources;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChooseToothChartViewPopup : ListBasePopup
    {
        /// <summary>
        /// Assigned in SetupLayout, which the constructor runs; all three height overrides read it.
        /// </summary>
        private ListView list_view;

        public ChooseToothChartViewPopup(List<ToothChartView> views)
        {
            WidthRequest = Numbers.popup_width_size;
            BackgroundColor = Color.White;
            SetupLayout(views);
        }

        private void SetupLayout(List<ToothChartView> views)
        {
            RelativeLayout content = new RelativeLayout
            {
                WidthRequest = 300
            };

            var title = new Label
            {
                Text = Strings.choose_view_layout,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };
            // The title is offset 20 units right and 20 units down from the parent's origin.
            content.Children.Add(title, Constraint.RelativeToParent((RelativeLayout parent) => 
                                                                    {
                                                                        return parent.X + 20;
                                                                    }), Constraint.RelativeToParent((RelativeLayout parent) =>
                                                                    {
                                                                        return parent.Y + 20;
                                                                    }));

            list_view = new ListView
            {
                RowHeight = 50,
                ItemsSource = views,
                ItemTemplate = new DataTemplate(typeof(TextCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };

            // Binding on the template makes each generated TextCell show the bound
            // ToothChartView's Name.
            list_view.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding("Name"));
            list_view.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                OnItemSelected(e.SelectedItem);
            };

            // The list's Y is parent.X plus the title's height plus 30. With a parent at 0 and a
            // title 24 high, the title spans 20 to 44 and the list starts at 54, which leaves a
            // 10-unit gap.
            content.Children.Add(list_view, Constraint.RelativeToParent((RelativeLayout parent) =>
                                                  {
                                                      return parent.X;
                                                  }), Constraint.RelativeToView(title, (RelativeLayout parent, View sibling) =>
                                                  {
                                                      return parent.X + sibling.Height + 20 + 10;
                                                  }));

            Content = content;
        }

        protected override int ListHeight()
        {
            // Casts ItemsSource back to the List passed to the constructor. For example, 4 views
            // give 4 × 50 = 200.
            return (((List<ToothChartView>)list_view.ItemsSource).Count) * RowHeight();
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height) {
            list_view.HeightRequest = height;
        }
    }
}
