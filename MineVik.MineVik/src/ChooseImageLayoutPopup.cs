/*
 * Builds a 300-wide popup with a title and a list of image layouts. Each row shows an item's Name,
 * and the list is bound to ImageLayoutItemsSource on the binding context. A selection is passed to
 * the base class through OnItemSelected. The overrides give the base class the row height and the
 * total list height, and they let it set the list's height back.
 */
using System.Collections.Generic;
using MineVik.DataModel.Images;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik
{
    public class ChooseImageLayoutPopup : ListBasePopup
    {
        ListView list_view;

        public ChooseImageLayoutPopup() : base()
        {
            SetupLayout();
        }

        private void SetupLayout()
        {
            RelativeLayout layout = new RelativeLayout();
            layout.WidthRequest = 300;

            //Add Title
            Label title = new Label
            {
                Text = MineVik.Resources.Strings.pu_title_choose_image_layout,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            layout.Children.Add(title,
                                Constraint.RelativeToParent((parent) => parent.X + 20),
                                Constraint.RelativeToParent((parent) => parent.Y + 20)
                               );

            //Add ListView
            list_view = new ListView
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };
            list_view.ItemTemplate.Bindings.Add(TextCell.TextProperty, new Binding("Name"));
            list_view.SetBinding(ListView.ItemsSourceProperty, "ImageLayoutItemsSource");

            // Fires on every selection change, and the selected item is passed on as it is,
            // including null when a selection is cleared.
            list_view.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };

            layout.Children.Add(list_view,
                              Constraint.RelativeToParent((parent) => parent.X),
                             Constraint.RelativeToView(title, (parent, sibling) =>
                                {
                                    // The list's top is parent.X plus the title's height plus 30.
                                    // With parent.X of 0 and a 24-unit title, the list starts at
                                    // 54.
                                    return parent.X + sibling.Height + 20 + 10;
                                })
                            );
                                     

            Content = layout;
        }

        protected override int ListHeight()
        {
            // Count times row height, so 4 layouts at 30 each give 120. The items source must be a
            // List<ImageLayout>, or the cast throws.
            return ((List<ImageLayout>)list_view.ItemsSource).Count * RowHeight();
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
