/*
 * Shows a settings row with a bold title, a switch and a gray description, and keeps a bindable
 * Toggle value in step with that switch. Setting Title, Description or Toggle queues an update of
 * the matching control on the main thread. Tapping the row flips Toggle and raises CellTapped. The
 * switch's own Toggled event calls back into the same tap path only when the switch and Toggle
 * disagree, so a value pushed from the property is not counted as a tap.
 */
using System;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class DetailSettingsToggleTableCell : NoHighlightViewCell
	{
		/// <summary>
		/// Title and Toggle bind two-way and Description one-way; all three start at their defaults
		/// (empty text, off), and their callbacks copy new values into the child controls.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DetailSettingsToggleTableCell), string.Empty, BindingMode.TwoWay, propertyChanged: OnTitleChanged);
		public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(DetailSettingsToggleTableCell), string.Empty, BindingMode.OneWay, propertyChanged: OnDescriptionChanged);
		public static readonly BindableProperty ToggleProperty = BindableProperty.Create(nameof (Toggle), typeof(bool), typeof(DetailSettingsToggleTableCell), false, BindingMode.TwoWay, propertyChanged: OnToggleChanged);

		Label title;
		Label description;

		StackLayout layout;
		Switch toggle_switch;

		/// <summary>
		/// Set by DisableRecursive so that the next switch Toggled event does not run the tap path;
		/// that event's else branch clears it again.
		/// </summary>
		bool disable_recursive;
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		public bool Toggle
		{
			get { return (bool)GetValue(ToggleProperty); }
			set { SetValue(ToggleProperty, value); }
		}

        public event EventHandler<ContentEventArgs> CellTapped;

		public DetailSettingsToggleTableCell()
		{
			BuildContent();
		}

		void BuildContent()
		{
			//Title
			title = new Label
			{
				FontSize = 18,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontAttributes = FontAttributes.Bold
			};

			// Toggle is the state that bindings see; this switch only mirrors it through
			// OnToggleChanged and reports user flips through OnSwitchToggled.
			toggle_switch = new Switch
			{
				HorizontalOptions = LayoutOptions.End
			};

			toggle_switch.Toggled += OnSwitchToggled;

			var horz_layout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { title, toggle_switch }
			};

			description = new Label
			{
				FontSize = 12,
				TextColor = Color.Gray,
				Margin = new Thickness(0, 0, 0, 10)
			};

			layout = new StackLayout
			{
				BackgroundColor = Color.White,
				Padding = new Thickness(15, Device.OnPlatform(10,5,0), 15, Device.OnPlatform(10,0,0)),
				Children = { horz_layout, description }
			};

			var listener = new StackLayout
			{
				InputTransparent = false
			};

			// Both children get proportional bounds (0,0,1,1) with all flags, so each fills the
			// whole cell, and the listener, added second, lies over the visible layout.
			var content = new AbsoluteLayout();
			content.Children.Add(layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			content.Children.Add(listener, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			if(Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
			{
				Height = 80;
			}

			View = content;
		}

		/// <summary>
		/// The tap path is shared: a row tap and a user flip of the switch both end here, flip
		/// Toggle and then raise CellTapped with null content.
		/// </summary>
		protected override void OnTapped()
		{
			Toggle = !Toggle;
			OnCellTapped();
		}

		void OnCellTapped(object obj = null)
		{
            if (CellTapped != null)
            {
                CellTapped(this, new ContentEventArgs()
                {
                    Content = obj
                });
            }
		}

		public void DisableRecursive()
		{
			disable_recursive = true;
		}

		static void OnToggleChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as DetailSettingsToggleTableCell;
			if (layout != null)
			{
				// The switch change is queued, not applied at once, so the switch lags the
				// property until the main thread runs this.
				Device.BeginInvokeOnMainThread(() =>
				{
					layout.toggle_switch.IsToggled = (bool)newValue;
				});
			}
		}

		static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as DetailSettingsToggleTableCell;
			if (layout != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					layout.title.Text = (string)newValue;
				});
			}
		}

		static void OnDescriptionChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as DetailSettingsToggleTableCell;
			if (layout != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					layout.description.Text = (string)newValue;
				});
			}
		}

		/// <summary>
		/// Example: the user turns the switch on while Toggle is false, so the values differ and
		/// OnTapped sets Toggle true. When Toggle was set in code, the queued IsToggled update
		/// already matches Toggle, so only the flag is cleared.
		/// </summary>
		void OnSwitchToggled(object sender, ToggledEventArgs e)
		{
			if (Toggle != toggle_switch.IsToggled && !disable_recursive)
			{
				OnTapped();
			}
			else
			{
				disable_recursive = false;
			}
		}
	}
}
