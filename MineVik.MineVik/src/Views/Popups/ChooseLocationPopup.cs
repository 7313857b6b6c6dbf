/*
 * Shows a popup with a bold title and a list of locations below it, each row a TextCell showing
 * the location's Name at 50 units high. As in the entity type popup, selection goes to the base
 * class's OnItemSelected. The overrides report the list height and row height and accept a height
 * to apply to the list.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using MineVik.DataModel.Locations;

namespace MineVik.MineVik.Views.Popups
{
    public class ChooseLocationPopup : ListBasePopup
    {
        ListView list_view;

        public ChooseLocationPopup(List<Location> locations)
        {
            WidthRequest = Numbers.popup_width_size;
            BackgroundColor = Color.White;

            SetupLayout(locations);
        }

        void SetupLayout(List<Location> locations)
        {
            RelativeLayout relative_layout = new RelativeLayout()
            {
                WidthRequest = 300
            };

            Label title_label = new Label()
            {
                Text = MineVik.Resources.Strings.choose_location,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            relative_layout.Children.Add(title_label,
                              Constraint.RelativeToParent((parent) => { return parent.X + 20; }),
                              Constraint.RelativeToParent((parent) => { return parent.Y + 20; }));

            list_view = new ListView()
            {
                RowHeight = 50,
                ItemsSource = locations,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings =
                {
                    { TextCell.TextProperty, new Binding("Name")}
                }
                },
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };

            // SelectedItem is the chosen Location, or null when the selection is cleared.
            list_view.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };

            // The vertical position depends on the title's measured height, so the list stays
            // below the title whatever height the title takes.
            relative_layout.Children.Add(list_view,
                               Constraint.RelativeToParent((parent) => { return parent.X; }),
                               Constraint.RelativeToView(title_label, (parent, sibling) => { return parent.X + sibling.Height + 20 + 10; }));

            Content = relative_layout;
        }

        protected override int ListHeight()
        {
            // Four locations at 50 units each give 200. The cast to List<Location> relies on
            // ItemsSource being unchanged since SetupLayout.
            return ((List<Location>)list_view.ItemsSource).Count * RowHeight();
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
