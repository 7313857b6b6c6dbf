/*
 * Shows a popup that lists treatment card columns, each row showing the item's Description. The
 * list binds to ColumnItemsSource on whatever BindingContext the caller sets. Selecting a row
 * passes the item to the base class's OnItemSelected. The two height overrides report the list's
 * size to the base class, which applies a height back through SetListViewHeight.
 */
using Xamarin.Forms;

using MineVik.DataModel.Core.TreatmentCard;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
    public class ChooseColumnPopup : ListBasePopup
	{
		ListView list_view;
		
		public ChooseColumnPopup()
		{
            WidthRequest = Numbers.popup_width_size;

            SetupLayout();
		}

		void SetupLayout()
        {
            WidthRequest = Numbers.popup_width_size;

            Label title_label = new Label()
            {
                Text = MineVik.Resources.Strings.choose_column,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

			list_view = new ListView()
			{
				RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings = { { TextCell.TextProperty, new Binding("Description") } }
                },
                SeparatorVisibility = SeparatorVisibility.None,
                WidthRequest = 300
            };
            // The items come from the caller's BindingContext, so the list stays empty until one
            // is assigned, as EditColumnWidthPage does right after it creates the popup.
            list_view.SetBinding(ListView.ItemsSourceProperty, "ColumnItemsSource");
			list_view.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				OnItemSelected(e.SelectedItem);
			};

            StackLayout general_stack = new StackLayout()
            {
                Padding = new Thickness(20, 15,
                                        Device.OnPlatform<int>(20, 15, 0),
                                        15),
                Children =
                {
                    title_label,
                    list_view
                }
            };

            Content = general_stack;
		}

        protected override int ListHeight()
        {
            // Requires ItemsSource to be a List of ITreatmentCardField, because any other
            // collection type makes the cast throw. Five columns at the 30-point row height give
            // 150.
            var items = (System.Collections.Generic.List<ITreatmentCardField>)list_view.ItemsSource;

            return items.Count * RowHeight();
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
