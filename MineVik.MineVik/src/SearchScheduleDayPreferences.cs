/*
 * Shows a horizontal row of seven round day buttons, Sunday first, and keeps each button's look in
 * step with seven two-way bindable day flags and one Enabled flag. A tap flips that button's day
 * flag and sets Dirty. The flag change then runs its static changed callback, which picks the
 * button's opacity from the day value and Enabled. Changing Enabled turns every button on or off
 * and recomputes all seven opacities. The buttons are built in the constructor, so the callbacks
 * can only work once construction has finished.
 */
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik {
	public class SearchScheduleDayPreferences : StackLayout {
		/// <summary>
		/// Defaults to true and binds one way, so the host view drives it. The buttons never write
		/// to it. Its callback refreshes the IsEnabled state and opacity of all seven buttons.
		/// </summary>
		public static readonly BindableProperty EnabledProperty = BindableProperty.Create(
			"Enabled",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			true,
			propertyChanged: OnEnabledChanged,
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Each day flag follows the same pattern. It defaults to false and binds two way, so a
		/// tap's toggle is pushed back to the bound source. Xamarin.Forms does not run the callback
		/// for the default value, so the button keeps its constructor opacity until the flag first
		/// changes.
		/// </summary>
		public static readonly BindableProperty MondayProperty = BindableProperty.Create(
			"Monday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnMondayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty TuesdayProperty = BindableProperty.Create(
			"Tuesday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnTuesdayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty WednesdayProperty = BindableProperty.Create(
			"Wednesday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnWednesdayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty ThursdayProperty = BindableProperty.Create(
			"Thursday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnThursdayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty FridayProperty = BindableProperty.Create(
			"Friday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnFridayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty SaturdayProperty = BindableProperty.Create(
			"Saturday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnSaturdayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty SundayProperty = BindableProperty.Create(
			"Sunday",
			typeof(bool),
			typeof(SearchScheduleDayPreferences),
			false,
			propertyChanged: OnSundayChanged,
			defaultBindingMode: BindingMode.TwoWay);

		public bool Enabled {
			get => (bool)GetValue(EnabledProperty);
			set => SetValue(EnabledProperty, value);
		}

		/// <summary>
		/// The day properties are thin wrappers over GetValue/SetValue. Setting one runs its
		/// changed callback, which restyles the matching button.
		/// </summary>
		public bool Monday {
			get => (bool)GetValue(MondayProperty);
			set => SetValue(MondayProperty, value);
		}

		public bool Tuesday {
			get => (bool)GetValue(TuesdayProperty);
			set => SetValue(TuesdayProperty, value);
		}

		public bool Wednesday {
			get => (bool)GetValue(WednesdayProperty);
			set => SetValue(WednesdayProperty, value);
		}

		public bool Thursday {
			get => (bool)GetValue(ThursdayProperty);
			set => SetValue(ThursdayProperty, value);
		}

		public bool Friday {
			get => (bool)GetValue(FridayProperty);
			set => SetValue(FridayProperty, value);
		}

		public bool Saturday {
			get => (bool)GetValue(SaturdayProperty);
			set => SetValue(SaturdayProperty, value);
		}

		public bool Sunday {
			get => (bool)GetValue(SundayProperty);
			set => SetValue(SundayProperty, value);
		}

		/// <summary>
		/// A plain property with no bindable backing, so it raises no change notification. Only
		/// taps set it to true. Nothing in this class clears it after construction, so callers must
		/// read it and reset it themselves.
		/// </summary>
		public bool Dirty { get; set; }

		/// <summary>
		/// Each button is held in a field because the static changed callbacks reach the buttons
		/// through the instance to set their Opacity and IsEnabled.
		/// </summary>
		ExtendedButton mon;
		ExtendedButton tue;
		ExtendedButton wed;
		ExtendedButton thu;
		ExtendedButton fri;
		ExtendedButton sat;
		ExtendedButton sun;

		/// <summary>
		/// Dirty starts false, so setting day flags through bindings or code does not mark the
		/// control dirty. Only the click handlers below do that.
		/// </summary>
		public SearchScheduleDayPreferences() {
			Dirty = false;
			// Sunday is added first, so it sits leftmost in the row. Every button starts at
			// opacity .4, which differs from all four values the callbacks later assign.
			sun = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_sun,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(sun);
			// Setting Sunday here goes through SetValue, which runs OnSundayChanged and updates
			// the opacity. It also pushes the value back through the two-way binding. Dirty is set
			// after the flip, so any tap marks the control dirty, even one that undoes an earlier
			// tap.
			sun.Clicked += (sender, e) => {
				Sunday = !Sunday;
				Dirty = true;
			};

			// Monday and the following days repeat the Sunday setup, with matching text, size and
			// colour. Each button toggles its own flag.
			mon = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_mon,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(mon);
			// For example, with Monday false and Enabled true, a tap sets Monday to true.
			// OnMondayChanged then sets mon.Opacity to 1.0, and Dirty becomes true.
			mon.Clicked += (sender, e) => {
				Monday = !Monday;
				Dirty = true;
			};

			tue = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_tue,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(tue);
			tue.Clicked += (sender, e) => {
				Tuesday = !Tuesday;
				Dirty = true;
			};

			wed = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_wed,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(wed);
			wed.Clicked += (sender, e) => {
				Wednesday = !Wednesday;
				Dirty = true;
			};

			thu = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_thu,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(thu);
			thu.Clicked += (sender, e) => {
				Thursday = !Thursday;
				Dirty = true;
			};

			fri = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_fri,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(fri);
			fri.Clicked += (sender, e) => {
				Friday = !Friday;
				Dirty = true;
			};

			// Saturday is added last, so it sits rightmost in the row.
			sat = new ExtendedButton {
				Text = global::MineVik.MineVik.Resources.Strings.weekday_sat,
				Opacity = .4,
				FontSize = Size.DeviceFontSize(12),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HeightRequest = Size.DeviceDimensionSize(34),
				WidthRequest = Size.DeviceDimensionSize(34),
				HorizontalOptions = LayoutOptions.Start
			};
			Children.Add(sat);
			sat.Clicked += (sender, e) => {
				Saturday = !Saturday;
				Dirty = true;
			};

			// These settings lay the buttons out left to right with 3 units between them and
			// centre the row within its parent.
			Spacing = 3;
			HorizontalOptions = LayoutOptions.CenterAndExpand;
			Orientation = StackOrientation.Horizontal;
		}

		/// <summary>
		/// Runs only when Enabled actually changes, because Xamarin.Forms skips the callback when
		/// the new value equals the old one. It copies Enabled onto each button's IsEnabled, which
		/// stops Clicked while disabled. It then reapplies the same opacity table as the single-day
		/// callbacks, because those values depend on Enabled too.
		/// </summary>
		static void OnEnabledChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				searchDayPreferences.sun.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.mon.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.tue.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.wed.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.thu.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.fri.IsEnabled = searchDayPreferences.Enabled;
				searchDayPreferences.sat.IsEnabled = searchDayPreferences.Enabled;

				// The opacity table uses two inputs. A selected day gets 1.0 when enabled and .6
				// when disabled. An unselected day gets .36 when enabled and .25 when disabled.
				// For example, when Enabled turns false with Monday true, mon drops from 1.0 to
				// .6.
				if (searchDayPreferences.Monday) {
					searchDayPreferences.mon.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.mon.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Tuesday) {
					searchDayPreferences.tue.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.tue.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Wednesday) {
					searchDayPreferences.wed.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.wed.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Thursday) {
					searchDayPreferences.thu.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.thu.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Friday) {
					searchDayPreferences.fri.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.fri.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Saturday) {
					searchDayPreferences.sat.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.sat.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
				if (searchDayPreferences.Sunday) {
					searchDayPreferences.sun.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.sun.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}


		/// <summary>
		/// Registered only on MondayProperty of this type, so the cast succeeds for this control.
		/// The null check simply does nothing if it does not. The callback reads the new value from
		/// the Monday property rather than from newValue. It also reads the current Enabled value,
		/// so it uses the same table as OnEnabledChanged.
		/// </summary>
		static void OnMondayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				// For example, with Enabled false, turning Monday off sets mon.Opacity to .25, and
				// turning it back on sets it to .6.
				if (searchDayPreferences.Monday) {
					searchDayPreferences.mon.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.mon.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the tue button from Tuesday and Enabled.
		/// </summary>
		static void OnTuesdayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				if (searchDayPreferences.Tuesday) {
					searchDayPreferences.tue.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.tue.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the wed button from Wednesday and Enabled.
		/// </summary>
		static void OnWednesdayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				if (searchDayPreferences.Wednesday) {
					searchDayPreferences.wed.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.wed.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the thu button from Thursday and Enabled.
		/// </summary>
		static void OnThursdayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				if (searchDayPreferences.Thursday) {
					searchDayPreferences.thu.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.thu.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the fri button from Friday and Enabled.
		/// </summary>
		static void OnFridayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				if (searchDayPreferences.Friday) {
					searchDayPreferences.fri.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.fri.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the sat button from Saturday and Enabled.
		/// </summary>
		static void OnSaturdayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				if (searchDayPreferences.Saturday) {
					searchDayPreferences.sat.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.sat.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}

		/// <summary>
		/// Same as OnMondayChanged, but it restyles the sun button, the leftmost in the row, from
		/// Sunday and Enabled.
		/// </summary>
		static void OnSundayChanged(BindableObject obj, object oldValue, object newValue) {
			SearchScheduleDayPreferences searchDayPreferences = obj as SearchScheduleDayPreferences;
			if (searchDayPreferences != null) {
				// For example, with Sunday true and Enabled true, sun becomes fully opaque at 1.0.
				// With Sunday false and Enabled true, it dims to .36.
				if (searchDayPreferences.Sunday) {
					searchDayPreferences.sun.Opacity = searchDayPreferences.Enabled ? 1.0 : .6;
				} else {
					searchDayPreferences.sun.Opacity = searchDayPreferences.Enabled ? .36 : .25;
				}
			}
		}
	}
}
