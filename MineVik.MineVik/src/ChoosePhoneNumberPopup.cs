/*
 * Shows a popup that lists phone numbers grouped under header cells and hands the tapped entry to
 * the base popup's OnItemSelected. The list is filled only through a binding to a PhoneNumbers
 * property of the binding context, so that context must be set before the list has rows.
 * ListHeight and RowHeight report the content height that the base class can pass back through
 * SetListViewHeight.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MineVik.DataModel.CareCalls;
using static MineVik.MobileShared.Constants;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewTemplates;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;
using Xamarin.Forms;
namespace MineVik.MineVik
{
	public class ChoosePhoneNumberPopup : ListBasePopup
	{
		ExtendedListView list_view;

		public ChoosePhoneNumberPopup()
		{
			// Tablets get a fixed 500-unit width, and other devices use the shared popup width.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				this.WidthRequest = 500;
			}
			else
			{
				this.WidthRequest = Numbers.popup_width_size;
			}
			SetupLayout();
		}

		void SetupLayout()
		{
			//Label
			var label = new Xamarin.Forms.Label()
			{
				Text = Strings.title_choose_phonenumber_popup,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};

			list_view = new ExtendedListView()
			{
				RowHeight = 30,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("Key"),
				GroupHeaderTemplate = new DataTemplate(typeof(CareCallsHeaderCell)),
				HasUnevenRows = true
			};
			list_view.ItemTemplate = new DataTemplate(typeof(PhoneNumberCell));
			list_view.SeparatorVisibility = SeparatorVisibility.None;
			list_view.HorizontalOptions = LayoutOptions.Start;

			list_view.SetBinding(ExtendedListView.ItemsSourceProperty, "PhoneNumbers");
			// The selected item is forwarded as is, null included, and the selection is not
			// cleared here.
			list_view.ItemSelected += (sender, e) =>
			{
				OnItemSelected(e.SelectedItem);
			};

			var sl = new StackLayout()
			{
				Padding = new Thickness(20, 20, 20, 20),
				Spacing = 10
			};
			sl.Children.Add(label);
			sl.Children.Add(list_view);

			this.Content = sl;
		}

		protected override int ListHeight()
		{
			// Requires the binding to have supplied this exact grouped collection type, or the
			// cast fails.
			var groups = (ObservableCollection<Grouping<string, CareCallPhoneNumber>>)list_view.ItemsSource;
			int itemHeight = 0;
			foreach (var group in groups)
			{
				itemHeight = itemHeight + group.Count;
			}
			// Each group header counts as 25 units, plus one row height per item; for example,
			// groups of 3 and 1 items give 2*25 + 4*30 = 170.
			return (groups.Count)*25 + itemHeight * RowHeight();
		}

		protected override int RowHeight()
		{
			return list_view.RowHeight;
		}

		public override void SetListViewHeight(double height)
		{
			list_view.HeightRequest = height;
			list_view.MinimumHeightRequest = height;
		}

	}
}
