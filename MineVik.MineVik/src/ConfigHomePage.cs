/*
 * Lets the user choose which HomeOption items are selected in a drag-and-drop list, then save or
 * close. The page creates its own SettingsViewModel as binding context. The list binds two-way to
 * that model's OptionItemsSource, and tapping a row hands the row's HomeOption to
 * AddRemoveOptionCommand. Save first calls SaveOptionListCommand and then raises Saved. Close only
 * raises Cancelled, so closing persists nothing. Callers must subscribe to these events to react
 * to either button.
 */
using System;
using Xamarin.Forms;

using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;

using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class ConfigHomePage : BaseContentPage
	{
		/// <summary>
		/// Raised only after the view model has saved the option list.
		/// </summary>
		public event EventHandler<EventArgs> Saved;
		/// <summary>
		/// Raised by Close, with nothing saved first.
		/// </summary>
		public event EventHandler<EventArgs> Cancelled;

		public ConfigHomePage()
		{
			Title = Strings.title_config_home;

			var settings = new SettingsViewModel();

			BindingContext = settings;

			SetupLayout();
		}

		void SetupLayout()
		{
			var instructions = new Label
			{
				Text = Strings.config_home_page_instructions,
				FontSize = 16,
				TextColor = Color.Gray,
				Margin = new Thickness(10, Device.OnPlatform(20, 10, 0), 10, 0),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};

			var option_list = new DragAndDropListView
			{
				ItemTemplate = new DataTemplate(typeof(OptionItemCell)),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Footer = ""
			};

			// The binding is TwoWay, so if the list replaces its items source, the new source is
			// written back to OptionItemsSource.
			option_list.SetBinding(ListView.ItemsSourceProperty, "OptionItemsSource", BindingMode.TwoWay);

			option_list.ItemSelected += (sender, e) =>
			{
				// Clearing SelectedItem below fires this handler again with a null item, and that
				// second call must be ignored.
				if (e.SelectedItem == null)
				{
					return;
				}

				var vm = (SettingsViewModel)BindingContext;

				var item = (HomeOption)e.SelectedItem;

				// Deselecting at once lets the same row be tapped again to toggle it back.
				option_list.SelectedItem = null;

				vm.AddRemoveOptionCommand(item);
			};

			var save_button = new ExtendedButton
			{
				Text = Strings.btn_save,
				BorderRadius = Device.OnPlatform(5, 6, 0),
				Padding = 0,
				BackgroundColor = Color.FromHex(Colors.primary),
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
			};

			save_button.Clicked += (sender, e) =>
			{
				((SettingsViewModel)BindingContext).SaveOptionListCommand();

				OnSaved();
			};

			var close_button = new ExtendedButton
			{
				Text = Strings.btn_close,
				BorderRadius = Device.OnPlatform(5, 6, 0),
				Padding = 0,
				BackgroundColor = Color.FromHex(Colors.primary),
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
			};

			close_button.Clicked += (sender, e) =>
			{
				OnCancelled();
			};

			var button_grid = new Grid
			{
				ColumnSpacing = 15,
				RowSpacing = 0,
				Margin = new Thickness(15, 0, 15, 15),
				VerticalOptions = LayoutOptions.EndAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				}
			};

			// The two equal star columns give Save and Close half the width each.
			button_grid.Children.Add(save_button, 0, 0);
			button_grid.Children.Add(close_button, 1, 0);

			var main_stack = new StackLayout
			{
				Children =
				{
					instructions,
					option_list,
					button_grid
				}
			};

			Content = main_stack;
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
