/*
 * Shows GPS options as a checkbox list backed by a GpsSettingsViewModel that the page creates for
 * itself. Tapping a row toggles that option through AddRemoveOptionCommand. Save stores the list
 * through SaveOptionListCommand and then raises Saved, while Close only raises Cancelled. The page
 * never navigates by itself, so whoever opens it must handle both events.
 */
using System;
using Xamarin.Forms;

using SettingsPage = MineVik.MineVik.ViewModels.GpsSettingsViewModel;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class GpsSettingsPage : BaseContentPage
	{
		ViewModels.GpsSettingsViewModel vm;

		public event EventHandler<EventArgs> Saved;
		public event EventHandler<EventArgs> Cancelled;

		public GpsSettingsPage()
		{
			Title = "Not Visible";

			vm = new ViewModels.GpsSettingsViewModel();
			BindingContext = vm;

			SetupLayout();
		}

		void SetupLayout()
		{
			Label instructions_lbl = new Label
			{
				Text = MineVik.Resources.Strings.lbl_gps_settings_instructions,
				FontSize = 16,
				TextColor = Color.Gray,
				Margin = new Thickness(10, Device.OnPlatform(iOS: 20, Android: 10, WinPhone: 0), 10, 0),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};

			ListView option_list = new ListView
			{
				Footer = "",
				ItemTemplate = new DataTemplate(typeof(CheckBoxCell)),
				VerticalOptions=LayoutOptions.FillAndExpand
			};
			option_list.SetBinding(ListView.ItemsSourceProperty, "OptionItemsSource", BindingMode.TwoWay);

			option_list.ItemSelected += (sender, e) =>
			{
				if (e.SelectedItem == null) return;

				ViewModels.GpsOption item = (ViewModels.GpsOption)e.SelectedItem;
				// Selection is cleared so the same option can be toggled again; the null selection
				// this produces returns early above.
				option_list.SelectedItem = null;
				vm.AddRemoveOptionCommand(item);
			};


			ExtendedButton save_btn = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.btn_save,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				Padding = 0,
				CornerRadius = 5,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};
			save_btn.Clicked += (sender, e) =>
			{
				// Saved is raised only after SaveOptionListCommand returns.
				vm.SaveOptionListCommand();
				OnSaved();
			};

			ExtendedButton close_btn = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.btn_close,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				Padding = 0,
				CornerRadius = 5,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};
			close_btn.Clicked += (sender, e) =>
			{
				// Nothing is saved here; toggled options are left in the view model as they are.
				OnCancelled();
			};

			// Two star columns split the width evenly. On a 360-wide screen, subtracting 30 for
			// the margins and 15 for the spacing leaves 315, so each button is 157.5 wide.
			Grid bottom_grid = new Grid
			{
				Margin = new Thickness(15, 0, 15, 15),
				VerticalOptions = LayoutOptions.EndAndExpand,
				ColumnSpacing = 15,
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
			};

			bottom_grid.Children.Add(save_btn, 0, 0);
			bottom_grid.Children.Add(close_btn, 1, 0);

			StackLayout layout = new StackLayout
			{
				Children = {
					instructions_lbl,
					option_list,
					bottom_grid
				},
			};

			// Build the page.
			Content = layout;
		}

		void OnSaved()
		{
			if (Saved != null)
			{
				Saved(this, EventArgs.Empty);
			}
		}

		void OnCancelled()
		{
			if (Cancelled != null)
			{
				Cancelled(this, EventArgs.Empty);
			}
		}
	}
}
