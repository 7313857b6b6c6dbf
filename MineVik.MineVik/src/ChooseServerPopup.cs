/*
 * Shows a popup listing the servers from the app settings plus a final entry for adding a server,
 * and hands the tapped entry to the base popup's OnItemSelected. The list is a local copy built
 * once in the constructor, and ListHeight is derived from its count.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
namespace MineVik.MineVik
{
	public class ChooseServerPopup : ListBasePopup
	{
		bool show_checkbox;
		System.Collections.ObjectModel.ObservableCollection<global::MineVik.DataModel.Settings.Server> servers;
		ListView list_view;

		public ChooseServerPopup(bool checkbox = false)
		{
			show_checkbox = checkbox;

			servers = new System.Collections.ObjectModel.ObservableCollection<global::MineVik.DataModel.Settings.Server>();
			foreach (var server in Program.GetAppSettings().Servers.ToList())
				servers.Add(server);
			// The extra entry is told apart from real servers by the "Add" activation key, with
			// the localized add-server text as its name.
			var addserver = new Server();
			addserver.Name = Strings.pu_add_server;
			addserver.ActivationKey = "Add";
			servers.Add(addserver);
			SetupLayout();
		}

		void SetupLayout()
		{
			this.WidthRequest = Numbers.popup_width_size;
			//Label
			var label = new Xamarin.Forms.Label()
			{
				Text = Strings.title_choose_server_popup,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black,
			};

			list_view = new Xamarin.Forms.ListView()
			{
				RowHeight = 55,
			};
			list_view.ItemTemplate = new DataTemplate(typeof(PopupServerCell));
			list_view.ItemsSource = servers;
			list_view.SeparatorVisibility = SeparatorVisibility.None;

			list_view.ItemSelected += (sender, e) =>
			{
				var item = e.SelectedItem;
				if (item != null)
				{
					OnItemSelected(item);
					// Clearing the selection lets the same row be picked again; the resulting null
					// selection event is skipped by the check above.
					list_view.SelectedItem = null;
				}
			};

			var sl = new StackLayout()
			{
				Padding = new Thickness(20,20,Device.OnPlatform(20,10,0),20)
			};
			sl.Children.Add(label);
			sl.Children.Add(list_view);
			this.Content = sl;
		}

		protected override int ListHeight()
		{
			// Includes the add entry, so two stored servers give 3 * 55 = 165.
			return (servers.Count) * RowHeight();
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
