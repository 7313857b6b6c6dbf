/*
 * A horizontal pair of toggle buttons for morning and afternoon time preference, backed by the
 * bindable Morning, Afternoon and Enabled properties. Tapping a button flips its property, which
 * binds two-way back to the source, and sets Dirty. State is shown only through opacity: each
 * property-changed callback recomputes the affected buttons' opacity from their selection and from
 * Enabled.
 */
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class SearchScheduleTimePreferences: StackLayout
	{
		/// <summary>
		/// Defaults to true and binds one-way; a change enables or disables both buttons and
		/// refreshes both opacities.
		/// </summary>
		public static readonly BindableProperty EnabledProperty =
			BindableProperty.Create("Enabled", typeof(bool),
									typeof(SearchScheduleTimePreferences), true,
									BindingMode.OneWay,
									propertyChanged: OnEnabledChanged);

		/// <summary>
		/// Two-way, so a tap on the button writes back to the bound source; Afternoon works the
		/// same way.
		/// </summary>
		public static readonly BindableProperty MorningProperty =
			BindableProperty.Create("Morning", typeof(bool),
									typeof(SearchScheduleTimePreferences), false,
									BindingMode.TwoWay,
									propertyChanged: OnMorningChanged);

		public static readonly BindableProperty AfternoonProperty =
			BindableProperty.Create("Afternoon", typeof(bool),
									typeof(SearchScheduleTimePreferences), false,
									BindingMode.TwoWay,
									propertyChanged: OnAfternoonChanged);

		private readonly ExtendedButton morn;
		private readonly ExtendedButton noon;

		public bool Enabled
		{
			get { return (bool)GetValue(EnabledProperty); }
			set { SetValue(EnabledProperty, value); }
		}

		public bool Morning
		{
			get { return (bool)GetValue(MorningProperty); }
			set { SetValue(MorningProperty, value); }
		}
	
		public bool Afternoon
		{
			get { return (bool)GetValue(AfternoonProperty); }
			set { SetValue(AfternoonProperty, value); }
		}

		/// <summary>
		/// Set only by user taps, not by binding changes, so callers can tell whether the user
		/// altered the selection; nothing here resets it.
		/// </summary>
		public bool Dirty { get; set; }

		public SearchScheduleTimePreferences()
		{
			Dirty = false;
			// The starting opacity of 0.36 matches the unselected-and-enabled look of the default
			// values, since the callbacks run only when a value changes.
			morn = new ExtendedButton { 
				Text = Strings.time_am,
				Opacity = 0.36,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34), 
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start};
			Children.Add(morn);
			morn.Clicked += (sender, e) =>
				{
					Morning = !Morning;
					Dirty = true;
				};

			noon = new ExtendedButton
			{
				Text = Strings.time_pm,
				Opacity = 0.36,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(noon);
			noon.Clicked += (sender, e) =>
				{
					Afternoon = !Afternoon;
					Dirty = true;
				};
			
			Spacing = 15;

			HorizontalOptions = LayoutOptions.CenterAndExpand;
			Orientation = StackOrientation.Horizontal;
		}

		/// <summary>
		/// Opacity table: selected and enabled 1, selected but disabled 0.6, unselected and enabled
		/// 0.36, unselected and disabled 0.25.
		/// </summary>
		static void OnEnabledChanged(BindableObject obj, object oldValue, object newValue)
		{
			var self = obj as SearchScheduleTimePreferences;
			if (self != null)
			{
				self.morn.IsEnabled = self.Enabled;
				self.noon.IsEnabled = self.Enabled;
				if (self.Morning)
					self.morn.Opacity = self.Enabled ? 1 : 0.6;
				else
					self.morn.Opacity = self.Enabled ? 0.36 : 0.25;
				if (self.Afternoon)
					self.noon.Opacity = self.Enabled ? 1 : 0.6;
				else
					self.noon.Opacity = self.Enabled ? 0.36 : 0.25;
			}
		}

		/// <summary>
		/// Refreshes only the morning button; Enabled is read so that a disabled control keeps its
		/// dimmer shades.
		/// </summary>
		static void OnMorningChanged(BindableObject obj, object oldValue, object newValue)
		{
			var self = obj as SearchScheduleTimePreferences;
			if (self != null)
			{
				if (self.Morning)
					self.morn.Opacity = self.Enabled ? 1 : 0.6;
				else
					self.morn.Opacity = self.Enabled ? 0.36 : 0.25;
			}
		}

		static void OnAfternoonChanged(BindableObject obj, object oldValue, object newValue)
		{
			var self = obj as SearchScheduleTimePreferences;
			if (self != null)
			{
				if (self.Afternoon)
					self.noon.Opacity = self.Enabled ? 1 : 0.6;
				else
					self.noon.Opacity = self.Enabled ? 0.36 : 0.25;
			}
		}
	}
}
