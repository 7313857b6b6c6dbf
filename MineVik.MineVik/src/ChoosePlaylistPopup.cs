/*
 * Shows a popup titled with the choose-playlist text and a radio-button list bound to the binding
 * context's "PlaylistOptionList" and "PlaylistSelection". The chosen item is passed to the base
 * class through OnItemSelected. The ListHeight, RowHeight and SetListViewHeight overrides give the
 * base class the list's row count, row size and a way to set its height.
 */
using System.Collections.Generic;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class ChoosePlaylistPopup : ListBasePopup
	{
		RadioButtonListView list_view;

		public ChoosePlaylistPopup()
		{
			WidthRequest = Numbers.popup_width_size;
			BackgroundColor = Color.White;

			SetupLayout();
		}

		private void SetupLayout()
		{
			RelativeLayout content = new RelativeLayout { WidthRequest = 300 };

			Label label = new Label { Text = MineVik.Resources.Strings.choose_playlist, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.Black };
			content.Children.Add(label,
				xConstraint: Constraint.RelativeToParent(parent => parent.X + 20),
				yConstraint: Constraint.RelativeToParent(parent => parent.Y + 20));

			list_view = new RadioButtonListView
			{
				RowHeight = 30,
				SeparatorVisibility = SeparatorVisibility.None,
				WidthRequest = 300,
				RadioSelectedImage = "radio_selected_aquarium.png"
			};
			list_view.SetBinding(RadioButtonListView.OptionListProperty, "PlaylistOptionList");
			list_view.SetBinding(RadioButtonListView.OptionSelectedProperty, "PlaylistSelection");
			list_view.ItemSelected += (sender, e) =>
			{
				OnItemSelected(e.SelectedItem);
			};

			content.Children.Add(list_view,
				xConstraint: Constraint.RelativeToParent(parent => parent.X),
				yConstraint: Constraint.RelativeToView(label, (parent, sibling) => parent.X + sibling.Height + 20 + 10));

			Content = content;
		}

		protected override int ListHeight()
		{
			// Assumes ItemsSource is a List<RadioButtonItem>; with 5 options and 30-high rows this
			// returns 150.
			return ((List<RadioButtonItem>)list_view.ItemsSource).Count * RowHeight();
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
