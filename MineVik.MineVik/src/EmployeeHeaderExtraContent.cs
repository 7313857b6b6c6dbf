/*
 * Shows a bold "locations" heading above a small list bound to a Locations property on the
 * inherited BindingContext, used in the employee profile header.
 */
using Xamarin.Forms;
using MineVik.DataModel.Core.Locations;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Entities;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	public class EmployeeHeaderExtraContent : ContentView
	{
		#region Constructors
		public EmployeeHeaderExtraContent()
		{
			SetupLayout();
		}
		#endregion

		void SetupLayout()
		{
			Label locations_lbl = new Label
			{
				Text = Strings.lbl_locations,
				FontSize = 18,
				HorizontalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold
			};

			ListView list = new ListView
			{
				RowHeight = 25,
				HeightRequest = 80,
				WidthRequest = 150,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 15, 0, 0)
			};
			// The path resolves against the inherited BindingContext. On the employee page this is
			// EmployeeProfileViewModel, whose Locations setter raises PropertyChanged when the
			// locations callback arrives.
			list.SetBinding(ListView.ItemsSourceProperty, new Binding("Locations"));
			list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				// Clearing the selection keeps rows from staying highlighted. The resulting second
				// ItemSelected call with null just clears it again.
				list.SelectedItem = null;
			};

			StackLayout layout = new StackLayout
			{
				Spacing = 5,
				Children = { locations_lbl, list,  }
			};

			Content = layout;
		}
	}
}
