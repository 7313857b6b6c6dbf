/*
 * Shows a white popup with a bold title and a list of signing parties, and reports the tapped one
 * through the base popup's OnItemSelected. The list reads SigningPartyList from the binding
 * context and shows each item's IndexName. ListHeight and RowHeight give the base class the
 * numbers it uses to size the list, and the base class sets that size back through
 * SetListViewHeight.
 */
#region

using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.DataModel.Core.Entities;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Resources.SVG;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Utility;

#endregion

namespace MineVik.MineVik
{
	public class ChooseUserPopup : ListBasePopup
	{
		/// <summary>
		/// Created in SetupLayout, so it is only set once the constructor has run.
		/// </summary>
		ListView list_view;

		public ChooseUserPopup() {
			WidthRequest = Numbers.popup_width_size;
			BackgroundColor = Color.White;
			SetupLayout();
		}

		void SetupLayout() {
			RelativeLayout main_layout = new RelativeLayout {
				WidthRequest = 300
			};

			Label title = new Label {
				Text = Strings.title_signing_party_popup, 
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};
			main_layout.Children.Add(title, Constraint.RelativeToParent((parent) => {
				return parent.X + 20;
			}), Constraint.RelativeToParent((parent) => {
				return parent.Y + 20;
			}));


			// RowHeight here is the single value that both the rows and the size methods below
			// use.
			list_view = new ListView { RowHeight = 50, Margin = new Thickness(10,0,10,15) };
				list_view.ItemTemplate = new DataTemplate(typeof(TextCell));
				list_view.ItemTemplate.Bindings.Add(TextCell.TextProperty, new Binding("IndexName"));

				list_view.SeparatorVisibility = SeparatorVisibility.None;
				// The items come from the popup's BindingContext, so nothing shows until a context
				// with SigningPartyList is assigned.
				list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SigningPartyList");

			main_layout.Children.Add(list_view, Constraint.RelativeToParent((parent) => {
				return parent.X;
			}), Constraint.RelativeToView(title, (parent, sibling) => {
				return parent.X + sibling.Height + 20 + 10;
			}));

			list_view.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
				OnItemSelected(e.SelectedItem);
			};

			Content = main_layout;
		}
       

        protected override int ListHeight()
        {
            // The height is the item count times the row height, e.g. 4 parties at 50 each gives
            // 200; the source must be a List<IRelationship>.
            return ((List<IRelationship>) list_view.ItemsSource).Count * RowHeight();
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
