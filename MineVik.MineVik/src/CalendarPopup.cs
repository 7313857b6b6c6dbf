/*
 * Shows a month calendar in a fixed-size popup: a title row with previous and next arrows around
 * the month name, a row of weekday initials starting on Sunday, and a CalendarView of 42 day
 * cells. The popup creates 42 DayItem objects once and exposes them through DaysSource. GetDayData
 * rewrites their dates, numbers and colors in place whenever Date changes, either through the base
 * class's DateTimeChanged event or through the arrow taps. The bindings in SetupLayout use the
 * popup itself as BindingContext, so MonthYear and DaysSource notify through the overridden
 * OnPropertyChanged. Tapping a cell passes that cell's DayItem date to OnSelectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Forms;

using MineVik.DataModel.Core;
using MineVik.Utility;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Models;

namespace MineVik.MineVik
{
	public class CalendarPopup : BaseDatePopup, INotifyPropertyChanged
	{
		#region Public Properties

		/// <summary>
		/// Backing field for DaysSource; after the constructor it holds the same days collection.
		/// </summary>
		IList days_source;
		public IList DaysSource
		{
			// A notification is raised only when a different list reference is assigned, so the
			// CalendarView rebinds its cells only then.
			protected set
			{
				if (days_source != value)
				{
					days_source = value;
					OnPropertyChanged("DaysSource");
				}
			}
			get { return days_source; }
		}

		string month_year;
		/// <summary>
		/// Title text bound to the label between the arrows; GetDayData sets it, and it notifies
		/// only when the text actually changes.
		/// </summary>
		public string MonthYear
		{
			protected set
			{
				if (month_year != value)
				{
					month_year = value;
					OnPropertyChanged("MonthYear");
				}
			}
			get { return month_year; }
		}

		#endregion

		/// <summary>
		/// First and last dates of the six-week grid, recomputed by GetDayData; the end is always
		/// the start plus 41 days.
		/// </summary>
		DateTime date_range_start;
		DateTime date_range_end;

		/// <summary>
		/// The 42 items (six weeks of seven days) that back the grid; GetDayData fills indexes 0 to
		/// 41 in date order.
		/// </summary>
		ObservableCollection<DayItem> days;

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public CalendarPopup()
		{
			WidthRequest = Numbers.popup_width_size;
			// 300 is also the total height that resizeCalendar divides between the header rows and
			// the day grid.
			HeightRequest = 300;

			days = new ObservableCollection<DayItem>();
			for (int i = 0; i < 42; i++)
			{
				days.Add(new DayItem());
			}
			DaysSource = days;

			// Date must be set before GetDayData, which derives the whole grid from it.
			Date = Program.DateNow;

			this.GetDayData();
			DateTimeChanged += (object sender, EventArgs e) =>
			{
				this.GetDayData();
			};

			SetupLayout();
		}

		/// <summary>
		/// Fills the 42 items with the six weeks starting on the Sunday on or before the first of
		/// Date's month, and updates the title.
		/// </summary>
		void GetDayData()
		{
			MonthYear = Date.ToString("MMMM yyyy");

			DateTime fd_month = new DateTime(Date.Year, Date.Month, 1);
			if (fd_month.DayOfWeek == DayOfWeek.Sunday)
			{
				date_range_start = fd_month;
			}
			else
			{
				// Otherwise step back to the Sunday before: the previous month's last day minus
				// its DayOfWeek number (Sunday is 0). For example, if a month starts on a
				// Wednesday, the previous month's last day is a Tuesday (2); with 30 days in that
				// month, the start is the 28th, a Sunday.
				DateTime prev_month = fd_month.AddMonths(-1);
				int days_in_month = DateTime.DaysInMonth(prev_month.Year, prev_month.Month);
				DateTime last_day = new DateTime(prev_month.Year, prev_month.Month, days_in_month);
				date_range_start = new DateTime(prev_month.Year, prev_month.Month, days_in_month - (int)last_day.DayOfWeek);
			}
			// This gives 42 dates inclusive, matching the 42 items, so i never goes past 41.
			date_range_end = date_range_start.AddDays(41);

			int i = 0;
			for (DateTime currdate = date_range_start.Date; currdate.Date <= date_range_end.Date; currdate = currdate.AddDays(1))
			{
				Color bgcolor = Color.White;
				Color txtcolor = Color.Black;
				// Comparing only the month number is enough because 42 days span at most three
				// consecutive months.
				if (currdate.Month == Date.Month)
				{
					// currdate is always at midnight, so this matches DateTime.Today exactly;
					// today is highlighted only when it lies in the displayed month.
					if (currdate == DateTime.Today)
					{
						bgcolor = Color.Yellow;
						txtcolor = Color.Black;
					}
					else
					{
						bgcolor = Color.White;
						txtcolor = Color.Black;
					}
				}
				else
				{
					bgcolor = Color.FromHex(Colors.dayitem_bg__color);
					txtcolor = Color.Gray;
				}

				// Items are updated in place rather than replaced, so the cells are not rebound;
				// they show the new values through their bindings to these properties.
				days[i].Date = currdate;
				days[i].DayNum = currdate.Day.ToString();
				// Counts are cleared on every rebuild.
				days[i].AppointmentsCount = "";
				days[i].DayBGColor = bgcolor;
				days[i].DayTextColor = txtcolor;

				i++;
			}
		}

		void SetupLayout()
		{
			TapGestureRecognizer tapGestureRecognizerLeft = new TapGestureRecognizer();
			tapGestureRecognizerLeft.Tapped += (s, ev) =>
			{
				// AddMonths clamps the day; for example, 31 March becomes 28 or 29 February, so
				// the month always moves by exactly one.
				Date = Date.AddMonths(-1);
				this.GetDayData();
			};

			TapGestureRecognizer tapGestureRecognizerRight = new TapGestureRecognizer();
			tapGestureRecognizerRight.Tapped += (s, ev) =>
			{
				Date = Date.AddMonths(1);
				this.GetDayData();
			};

			Label monthYearLabel = new Label
			{
				TextColor = Color.White,
				FontSize = 18,
				WidthRequest = 150,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			// Bound to this popup, so MonthYear changes reach the label.
			monthYearLabel.SetBinding(Label.TextProperty, "MonthYear");
			monthYearLabel.BindingContext = this;

			Image prevMonthImage = new Image
			{
				Source = "left_day_selector.png",
				WidthRequest = 15,
				GestureRecognizers = { tapGestureRecognizerLeft }
			};

			Image nextMonthImage = new Image
			{
				Source = "right_day_selector.png",
				WidthRequest = 15,
				GestureRecognizers = { tapGestureRecognizerRight }
			};


			StackLayout titleView = new StackLayout()
			{
				Spacing = Device.OnPlatform(10, 5, 0),
				Padding = new Thickness(0, 10, 0, 5),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					prevMonthImage,
					monthYearLabel,
					nextMonthImage
				}
			};

			// Weekday initials sit in columns 0 to 6 starting from Sunday, matching the
			// Sunday-first grid built by GetDayData.
			Grid daysOfWeekView = new Grid()
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				BackgroundColor = Color.FromHex(Colors.primary),
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				Children =
				{
					{
						new Label
						{
							Text = Strings.label_sunday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 0, 0
					},
					{
						new Label
						{
							Text = Strings.label_monday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 1, 0
					},
					{
						new Label
						{
							Text = Strings.label_tuesday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 2, 0
					},
					{
						new Label
						{
							Text = Strings.label_wednesday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 3, 0
					},
					{
						new Label
						{
							Text = Strings.label_thursday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 4, 0
					},
					{
						new Label
						{
							Text = Strings.label_friday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 5, 0
					},
					{
						new Label
						{
							Text = Strings.label_saturday_initial,
							HorizontalTextAlignment = TextAlignment.Center,
							TextColor = Color.White
						}, 6, 0
					}
				}
			};

			// No pan handler is passed, so the cells get tap recognizers only.
			CalendarView calendarView = new CalendarView(this.OnTapped, null);
			calendarView.SetBinding(CalendarView.ItemsSourceProperty, "DaysSource");
			calendarView.BindingContext = this;
			calendarView.WidthRequest = 300;
			// Gives the day grid whatever is left of the 300-unit popup height after the title and
			// weekday rows; the check skips the negative heights views report before their first
			// layout.
			EventHandler resizeCalendar = (s, ev) =>
			{
				if (titleView.Height >= 0 && daysOfWeekView.Height >= 0)
					calendarView.HeightRequest = 300 - titleView.Height - daysOfWeekView.Height;
			};
			titleView.SizeChanged += resizeCalendar;
			daysOfWeekView.SizeChanged += resizeCalendar;

			StackLayout day = new StackLayout()
			{
				Spacing = 0,
				Children =
				{
					titleView,
					daysOfWeekView,
					calendarView
				}
			};


			BackgroundColor = Color.FromHex(Colors.primary);
			Content = day;
		}

		/// <summary>
		/// The tap parameter is the DayItem the tapped cell is bound to, which DayGridCell sets as
		/// the recognizer's CommandParameter; its date becomes the selection.
		/// </summary>
		void OnTapped(object sender, EventArgs e)
		{
			DayItem day = ((TappedEventArgs)e).Parameter as DayItem;
			this.OnSelectionChanged(day.Date);
		}

		/// <summary>
		/// Raises both the base class's notification and this class's own PropertyChanged event, so
		/// listeners on either one see DaysSource and MonthYear changes.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
