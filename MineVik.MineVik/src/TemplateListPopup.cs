/*
 * A white popup shows a bold title above a list whose rows are TextCells bound to each item's
 * Title. The list takes this popup as its binding context and binds to the popup's own
 * ItemsSource. Callers fill ItemsSource and ItemCount, or rebind the list with the Set*Binding
 * methods. ListHeight, RowHeight and SetListViewHeight override ListBasePopup members, letting the
 * base size the list from ItemCount times the row height.
 */
using System.Collections;
using Xamarin.Forms;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	public class TemplateListPopup: ListBasePopup
	{
		/// <summary>
		/// ItemCount defaults to 0, so ListHeight returns 0 until a caller sets it.
		/// </summary>
		public static readonly BindableProperty ItemCountProperty = BindableProperty.Create("ItemCount", typeof(int), typeof(TemplateListPopup), 0);
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(TemplateListPopup));

		public int ItemCount
		{
			get { return (int)GetValue(ItemCountProperty); }
			set 
			{ 
				SetValue(ItemCountProperty, value); 
			}
		}

		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set 
			{ 
				SetValue(ItemsSourceProperty, value); 
			}
		}

		Label title;
		ListView list_view;
		public TemplateListPopup()
		{
			WidthRequest = Numbers.popup_width_size;
			BackgroundColor = Color.White;
			SetupLayout();
		}

		void SetupLayout()
		{
			var rl = new RelativeLayout { WidthRequest = 300 };
			title = new Label
			{
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};
			// The title is placed 20 units in from the parent's X and Y.
			rl.Children.Add(title, Constraint.RelativeToParent((parent) => { return parent.X + 20; }), Constraint.RelativeToParent((parent) => { return parent.Y + 20; }));

			list_view = new ListView { RowHeight = 30, SeparatorVisibility = SeparatorVisibility.None, WidthRequest = 300, ItemTemplate = new DataTemplate(typeof(TextCell)) };
			list_view.ItemTemplate.Bindings.Add(TextCell.TextProperty, new Binding("Title"));
			list_view.BindingContext = this;
			list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ItemsSource");
			// The selected item is passed on unchanged, including null when the selection is
			// cleared.
			list_view.ItemSelected += (sender, e) =>
			{
				OnItemSelected(e.SelectedItem);
			};

			// Device.OnPlatform takes (iOS, Android, WinPhone) values, so the list column is 270
			// wide on iOS, 265 on Android and 300 on Windows Phone.
			var s = new StackLayout { WidthRequest = 300 - Device.OnPlatform(30, 35, 0), Padding = new Thickness(15, 0, 25, 0) };
			s.Children.Add(list_view);
			// The list's top is the parent's X plus the title's measured height plus 30, which
			// puts it below the title.
			rl.Children.Add(s, Constraint.RelativeToParent((parent) => { return parent.X; }), Constraint.RelativeToView(title, (parent, sibling) => { return parent.X + sibling.Height + 20 + 10; }));
			Content = rl;
		}

		protected override int ListHeight()
		{
			// Five items at the default 30-unit rows give 150. Uses the live RowHeight, so a
			// binding set through SetListRowHeightBinding changes the result.
			return ItemCount * RowHeight();
		}

		protected override int RowHeight()
		{
			return list_view.RowHeight;
		}

		public override void SetListViewHeight(double height)
		{
			list_view.HeightRequest = height;
		}

		public void SetTitleBinding(string bind)
		{
			title.SetBinding(Label.TextProperty, bind);
		}

		public void SetListTemplateBinding(string bind)
		{
			// list_view's binding context is the popup itself, so paths given to this and the next
			// two methods resolve against popup properties. The title instead inherits the popup's
			// own binding context.
			list_view.SetBinding(ItemsView<Cell>.ItemTemplateProperty, bind);
		}

		public void SetListItemsBinding(string bind)
		{
			list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, bind);
		}

		public void SetListRowHeightBinding(string bind)
		{
			list_view.SetBinding(ListView.RowHeightProperty, bind);
		}
	}
}
