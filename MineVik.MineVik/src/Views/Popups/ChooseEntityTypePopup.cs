/*
 * Shows a popup with a bold title and, below it, a list of selectable entity types, each drawn by
 * RadioCell at 40 units per row. The constructor fixes the popup width and builds the layout. The
 * list's selection goes to the base class, and the three overrides give ListBasePopup the list
 * height, the row height and a way to set the list's height.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Views.Popups
{
    /// <summary>
    /// Lists entity types with RadioCell rows. A picked row is passed to the base class's
    /// OnItemSelected.
    /// </summary>
    public class ChooseEntityTypePopup : ListBasePopup
    {
        ListView list_view;

        public ChooseEntityTypePopup(ObservableCollection<SelectableItem> entities)
        {
            WidthRequest = Numbers.popup_width_size;
            BackgroundColor = Color.White;

            SetupLayout(entities);
        }

        void SetupLayout(ObservableCollection<SelectableItem> entities)
        {
            var relative_layout = new RelativeLayout()
            {
                WidthRequest = 300
            };

            var title_label = new Label()
            {
                Text = MineVik.Resources.Strings.pu_title_choose_entity,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            relative_layout.Children.Add(title_label,
                                         Constraint.RelativeToParent((parent) => { return parent.X + 20; }),
                                         Constraint.RelativeToParent((parent) => { return parent.Y + 20; }));

            list_view = new ListView()
            {
                RowHeight = 40,
                ItemsSource = entities,
                ItemTemplate = new DataTemplate(typeof(RadioCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };

            // ItemSelected also fires when the selection is cleared, so OnItemSelected can receive
            // null.
            list_view.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };

            // The list's top is computed from the title's measured height plus 30, which places it
            // under the title.
            relative_layout.Children.Add(list_view,
                                         Constraint.RelativeToParent((parent) => { return parent.X; }),
                                         Constraint.RelativeToView(title_label, (parent, sibling) => { return parent.X + sibling.Height + 20 + 10; }));

            Content = relative_layout;
        }

        protected override int ListHeight()
        {
            // Height is item count times row height: for example, 5 entity types at 40 each give
            // 200. The cast expects ItemsSource to still be the collection passed to the
            // constructor.
            return ((ObservableCollection<SelectableItem>)list_view.ItemsSource).Count * RowHeight();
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
