/*
 * Builds the schedule screen: a month header with left and right images and a month-year picker, a
 * weekday row, a month grid of days, and two buttons for today and the following day, all bound to
 * a ScheduleCalendarViewModel created in the constructor. User actions go into the view model's
 * commands (left, right, month-year, location), or open a DayPage with a DayViewModel built from
 * the view model's date, layouts, selected layout and locations. Pans on the month grid are
 * sampled and averaged to choose between the right and left commands, and a recognized swipe sets
 * a one-second flag during which day taps are dropped. OnSizeAllocated repositions the same
 * children for landscape or portrait, and the menu gesture is switched off while the page is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources.SVG;
using MineVik.MineVik.Views.Popups;
using NControl.Controls;
using MineVik.DataModel;

using MineVik.MineVik.Models;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Locations;
using Location = MineVik.DataModel.Locations.Location;

namespace MineVik.MineVik
{
	public class SchedulePage : BaseContentPage
	{
		
		/// <summary>
		/// Last size seen by OnSizeAllocated; starting at 0 means the first nonzero allocation
		/// differs and writes the bounds.
		/// </summary>
		double _width = 0;
		double _height = 0;
		Grid daysWeek;
		ContentView dateline;
		CalendarView daysMonth;
		ScheduleDayButton today;
		ScheduleDayButton tomorrow;
		BoxView dateline_padding;
		
		/// <summary>
		/// Set for one second after a recognized swipe; while it is true, OnTapped does nothing, so
		/// day taps in that window are dropped.
		/// </summary>
		bool gesture_cooldown = false;
		PanGestureRecognizer swipeGesture;
		/// <summary>
		/// Despite the name, holds the cumulative TotalX offsets reported while one pan runs,
		/// cleared when a new pan starts.
		/// </summary>
		List<double> hor_velocities;
		/// <summary>
		/// One popup instance is reused for every month-year pick.
		/// </summary>
		MonthYearPopup date_popup;



		ScheduleCalendarViewModel vm;

		public SchedulePage()
		{
			
			Title = MineVik.Resources.Strings.title_schedule;

			// The view model must exist and be the BindingContext before SetupLayout runs, because
			// SetupLayout copies BindingContext to the calendar and day buttons, and its handlers
			// read vm.
			vm = new ScheduleCalendarViewModel();
			BindingContext = vm;

			// Created before SetupLayout, which attaches its handlers.
			date_popup = new MonthYearPopup();
			swipeGesture = new PanGestureRecognizer();
			swipeGesture.PanUpdated += OnPanUpdated;
			hor_velocities = new List<double>();

			SetupLayout();
		}

		private void OnTapped(object sender, EventArgs e)
		{
			if (!gesture_cooldown)
			{
				var item = ((TappedEventArgs)e).Parameter as DayItem;

				// && binds tighter than ||, so a day opens when it has appointments, or when its
				// notes list exists and is non-empty; for example, 0 appointments and 2 notes
				// opens the day, while 0 appointments and null notes shows the toast.
				if (item.AppointmentCount > 0 || item.DayNotes != null && item.DayNotes.Count > 0)
				{
					DayViewModel dvm = new DayViewModel(item.Date, vm.Layouts, vm._SelectedLayout, vm.LocationList);
					// DayPage receives the day's view model and its appointment count.
					NavigateToPage(Navigation, typeof(DayPage), new object[] { dvm, item.AppointmentCount });
				}
				else
				{
					var toast = new TextToast(MineVik.Resources.Strings.tm_day_no_appointments);
					// X is recomputed from the parent, while Y uses the page Height at the time of
					// the tap, centering the toast.
					ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => (Width - toast.Width) / 2), Constraint.Constant((Height - toast.Height) / 2));

				}

			}
		}

		/// <summary>
		/// Classifies a finished pan by the average of its TotalX samples: at or below -30 runs
		/// RightCommand, at or above 30 runs LeftCommand, and anything in between does nothing.
		/// </summary>
		private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{

			switch (e.StatusType)
			{
				case GestureStatus.Started:
					hor_velocities.Clear();
					break;

				case GestureStatus.Running:
					hor_velocities.Add(e.TotalX);
					break;

				case GestureStatus.Completed:

					// A pan with no Running updates has no samples, and Average throws on an empty
					// sequence.
					if (hor_velocities.Count == 0)
						break;
					// Example: samples -10, -40 and -70 average -40, so a leftward drag runs
					// RightCommand; samples 5, 20 and 50 average 25 and are ignored.
					if (hor_velocities.Average() <= -30)
					{
						vm.RightCommand.Execute(e);
						gesture_cooldown = true;
						// The cooldown is cleared from a background task after 1000 ms; the task
						// is not awaited, so OnPanUpdated returns at once.
						var cooldown_task = Task.Run(async () =>
						{
							await Task.Delay(1000);
							gesture_cooldown = false;
						});

					}
					else if (hor_velocities.Average() >= 30)
					{
						vm.LeftCommand.Execute(e);
						gesture_cooldown = true;
						var cooldown_task = Task.Run(async () =>
						{
							await Task.Delay(1000);
							gesture_cooldown = false;
						});
					}
					break;

			}
		}

		/// <summary>
		/// Builds every view once, wires their events to vm and the popups, and places them in an
		/// AbsoluteLayout with proportional bounds that OnSizeAllocated later replaces.
		/// </summary>
		void SetupLayout()
		{
			var loc_header = new HighlightedInitialView();
			loc_header.SetBinding(HighlightedInitialView.TextProperty, "LocationInitial");
			loc_header.SetBinding(HighlightedInitialView.TextColorProperty, "LocationInitialColor");
			loc_header.SetBinding(HighlightedInitialView.HighlightColorProperty, "LocationHeaderColor");
			this.SetNavBarItem(loc_header);
			// The location chooser opens only when neither the content nor the page is busy;
			// picking a location runs LocationSelectedCommand with it and closes the popup.
			NavBarItemClicked += (sender, e) =>
			{	
				if (!vm.IsContentBusy && !vm.IsPageBusy)
				{
					var loc = new ChooseLocationPopup(vm.LocationList);
					loc.ItemSelected += (s, args) =>{
						vm.LocationSelectedCommand.Execute((Location)args.Content);
						PopupLayout.DismissLayout();
					};
					PopupLayout.SizeChanged += loc.PageSizeChanged;
					PopupLayout.ShowPopup(loc);
				}
			};
			var month_year = new ExtendedButton{
				TextColor = Color.White,
				FontSize = 18,
				WidthRequest = 150,
				Padding = new Thickness(0,0,0,0),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent
			};
			month_year.SetBinding(Button.TextProperty, "MonthYear");
			// These handlers are added once for the shared popup instance, so one selection runs
			// UpdateMonthYearCommand once.
			date_popup.SelectionCancelled += (s, args) =>{
				PopupLayout.DismissLayout();
			};
			date_popup.SelectionChanged += (s, args) =>{
				vm.UpdateMonthYearCommand.Execute((DateTime)args.Content);
				PopupLayout.DismissLayout();
			};
			month_year.Clicked += (sender, e) => 
			{
				PopupLayout.ShowPopup(date_popup);
			};
			// Tapping the left image runs LeftCommand and the right image runs RightCommand, the
			// same commands a rightward or leftward swipe runs in OnPanUpdated.
			var left_swipe = new TapGestureRecognizer();
			left_swipe.Tapped += (s, ev) =>
			{
				vm.LeftCommand.Execute(ev);
			};
			var right_swipe = new TapGestureRecognizer();
			right_swipe.Tapped += (s, ev) =>
			{
				vm.RightCommand.Execute(ev);
			};
			var left_swipe_img = new Image{
				Source = "left_day_selector.png",
				WidthRequest = 15,
			};
			left_swipe_img.GestureRecognizers.Add(left_swipe);
			var right_swipe_img = new Image{
				Source = "right_day_selector.png",
				WidthRequest = 15
			};
			right_swipe_img.GestureRecognizers.Add(right_swipe);

			// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order.
			var month_year_layout = new StackLayout
			{
				Spacing = Device.OnPlatform(10, 5, 0),
				Padding = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				Children = {left_swipe_img, month_year, right_swipe_img}
			};

			dateline = new ContentView{Content = month_year_layout, BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)};
			dateline_padding = new BoxView{Color = Color.FromHex(MineVik.Resources.Colors.primary)};

			daysWeek = new Grid{ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)};

			// One 25-unit row and seven equal star columns, filled with Sunday in column 0 through
			// Saturday in column 6.
			daysWeek.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(25 , GridUnitType.Absolute)});

			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});
			daysWeek.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1 , GridUnitType.Star)});

			// Phone idioms get font size 12, every other idiom 24.
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_sunday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 0, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_monday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 1, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_tuesday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 2, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_wednesday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 3, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_thursday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 4, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_friday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 5, 0 );
			daysWeek.Children.Add(new Label{Text = MineVik.Resources.Strings.label_saturday_initial, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24}, 6, 0 );
			
			// The calendar is constructed with the page's tap and pan handlers.
			daysMonth = new CalendarView(OnTapped, OnPanUpdated);
			daysMonth.SetBinding(CalendarView.ItemsSourceProperty, "DaysSource");
			// Given the page's BindingContext directly, so DaysSource resolves against vm.
			daysMonth.BindingContext = BindingContext;

			var today_gesture = new TapGestureRecognizer();
			// Opens the day at vm.Date, passing TodayTotalAppCount, when FirstDayButtonEnabled is
			// true; otherwise shows the same centered no-appointments toast as OnTapped.
			today_gesture.Tapped += (s, e) =>
			{
				if(vm.FirstDayButtonEnabled)
				{
					NavigateToPage(Navigation, typeof(DayPage), new object[] { new DayViewModel(vm.Date, vm.Layouts, vm._SelectedLayout, vm.LocationList), vm.TodayTotalAppCount });
				}
				else
				{
					var toast = new TextToast(MineVik.Resources.Strings.tm_day_no_appointments);
					ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => (Width - toast.Width) / 2), Constraint.Constant((Height - toast.Height) / 2));
				}

			};

			var tomorrow_gesture = new TapGestureRecognizer();
			// Same as the first button, but for vm.Date.AddDays(1) and gated by
			// SecondDayButtonEnabled.
			tomorrow_gesture.Tapped += (s, e) =>
			{
				if(vm.SecondDayButtonEnabled)
				{
					NavigateToPage(Navigation, typeof(DayPage), new object[] { new DayViewModel(vm.Date.AddDays(1), vm.Layouts, vm._SelectedLayout, vm.LocationList), vm.TomorrowTotalAppCount });
				}
				else
				{
					var toast = new TextToast(MineVik.Resources.Strings.tm_day_no_appointments);
					ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => (Width - toast.Width) / 2), Constraint.Constant((Height - toast.Height) / 2));
				}

			};

			// Both buttons bind to parallel Today and Tomorrow properties on vm for date, day,
			// totals, outline color and closed state.
			today = new ScheduleDayButton();
			today.BindingContext = BindingContext;
			today.SetDateBinding("TodayDate");
			today.SetDayBinding("TodayDay");
			today.SetTotalAppsBinding("TodayTotalApps");
			today.SetTotalNotesBinding("TodayTotalNotes");
			today.SetOutlineColorBinding("TodayOutlineColor");
			today.SetBinding(ScheduleDayButton.IsClosedProperty,"TodayClosed");
			today.SetGesture(today_gesture);
			tomorrow = new ScheduleDayButton();
			tomorrow.BindingContext = BindingContext;
			tomorrow.SetDateBinding("TomorrowDate");
			tomorrow.SetDayBinding("TomorrowDay");
			tomorrow.SetTotalAppsBinding("TomorrowTotalApps");
			tomorrow.SetTotalNotesBinding("TomorrowTotalNotes");
			tomorrow.SetOutlineColorBinding("TomorrowOutlineColor");
			tomorrow.SetBinding(ScheduleDayButton.IsClosedProperty,"TomorrowClosed");
			tomorrow.SetGesture(tomorrow_gesture);

			var list_button = new ViewButton
			{
				WidthRequest = 60,
				HeightRequest = 60,
				StrokeWidth = 0,
				ShapeType = ShapeType.Circle,
				Color = Color.FromHex(MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0,0,30,30),
				View = new SvgImage{
					SvgAssemblyType = typeof(ResourceLoader),
					SvgResource = typeof(ResourceLoader).Namespace + ".add.svg",
					HeightRequest = 35,
					WidthRequest = 35,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					ColorMapping = "#000000=#FFFFFF"
				}
			};

			list_button.Clicked += (sender, e) =>
			{
	
				if (!vm.IsContentBusy)
				{
					vm.GetList();
				}
			};

			// With AbsoluteLayoutFlags.All every value is proportional, and X and Y place the
			// child within the free space: today, at Y 0.73 with height 0.16, has its top at 0.73
			// × (1 − 0.16), about 0.61 of the layout height, and is 90% wide and centered.
			AbsoluteLayout.SetLayoutBounds (today, new Rectangle (0.5, 0.73, 0.9, 0.16));
			AbsoluteLayout.SetLayoutFlags (today, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (tomorrow, new Rectangle (0.5, 0.95, 0.9, 0.16));
			AbsoluteLayout.SetLayoutFlags (tomorrow, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (dateline_padding, new Rectangle (0, 0, 1, Device.OnPlatform(.04, .06,0)));
			AbsoluteLayout.SetLayoutFlags (dateline_padding, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (dateline, new Rectangle (0, 0, 1, Device.OnPlatform (.04, .04,0)));
			AbsoluteLayout.SetLayoutFlags (dateline, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (daysWeek, new Rectangle (0, Device.OnPlatform (.08, .2,0), 1, .5));
			AbsoluteLayout.SetLayoutFlags (daysWeek, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (daysMonth, new Rectangle (0, .16, 1, .5));
			AbsoluteLayout.SetLayoutFlags (daysMonth, AbsoluteLayoutFlags.All);


			// Later children draw above earlier ones, so dateline sits over dateline_padding and
			// daysMonth over daysWeek where their 0.5-high bounds overlap.
			var al = new AbsoluteLayout{
				Children = {today, tomorrow, dateline_padding, dateline, daysWeek, daysMonth}
			};

			// The layout goes inside the base page's ActivityIndicator container, which becomes
			// the page content.
			ActivityIndicator.Content = al;
			this.Content = ActivityIndicator;
		}

		/// <summary>
		/// Bounds are rewritten only when the size changes. Width greater than height gives the
		/// landscape arrangement, with the calendar in the left half and the two day buttons
		/// stacked on the right; otherwise the portrait arrangement is used. Only bounds change
		/// here, so the flags set in SetupLayout stay in effect.
		/// </summary>
		protected override void OnSizeAllocated (double width, double height)
		{

			base.OnSizeAllocated (width, height);
			if(width != _width || height != _height)
			{
				_width = width;
				_height = height;

				if(width > height)
				{
					AbsoluteLayout.SetLayoutBounds (daysWeek, new Rectangle (0, Device.OnPlatform (.37, .45,0), .5, .8));
					AbsoluteLayout.SetLayoutBounds (daysMonth, new Rectangle (0, Device.OnPlatform (.74, .85,0), .5, .8));
					AbsoluteLayout.SetLayoutBounds (dateline, new Rectangle (0, 0, .5, .08));
					AbsoluteLayout.SetLayoutBounds (dateline_padding, new Rectangle (0, 0, .5, Device.OnPlatform (.04, .1,0)));
					AbsoluteLayout.SetLayoutBounds (today, new Rectangle (.95, .23, .45, .3));
					AbsoluteLayout.SetLayoutBounds (tomorrow, new Rectangle (.95, .75, .45, .3));
				}
				else
				{
					AbsoluteLayout.SetLayoutBounds (daysWeek, new Rectangle (0, Device.OnPlatform (.08, .12,0), 1, .5));
					AbsoluteLayout.SetLayoutBounds (daysMonth, new Rectangle (0, Device.OnPlatform (.16, .2,0), 1, .5));
					AbsoluteLayout.SetLayoutBounds (dateline, new Rectangle (0, 0, 1, Device.OnPlatform (.04, .04,0)));
					AbsoluteLayout.SetLayoutBounds (dateline_padding, new Rectangle (0, 0, 1, Device.OnPlatform (.04, .06,0)));
					AbsoluteLayout.SetLayoutBounds (today, new Rectangle (.5, .73, .9, .16));
					AbsoluteLayout.SetLayoutBounds (tomorrow, new Rectangle (.5, .95, .9, .16));
				}
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// IsGestureEnabled is off only while this page is visible; OnDisappearing sets it back
			// to true, not to any earlier value.
			HamburgerMenu.mdp.IsGestureEnabled = false;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			HamburgerMenu.mdp.IsGestureEnabled = true;
		}

		protected override bool OnBackButtonPressed ()
		{
			
			// A new HomePage is inserted below the current root, and the stack is popped down to
			// it. Returning true stops the default back handling. The pop is not awaited.
			Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
			Navigation.PopToRootAsync(true);
			return true;

		}
	}
}
