/*
 * Provides a date input made of three numeric boxes split by slashes, plus a calendar image that
 * opens a date popup inside the assigned PopupLayout. The locale's short date pattern decides
 * whether the first box holds the month (exact "M/d/yyyy") or the day (any other pattern); the
 * last box always holds the year. Typing a full box moves focus onward, and once no box has focus
 * CorrectDate checks the three values, blanks any bad one and commits a valid date to Date and the
 * popup. A popup selection sets Date and rewrites the boxes, with filling_from_popup suppressing
 * the focus jumps. PopupLayout has to be set before the image is tapped or a popup event fires,
 * since those handlers call it directly.
 */
using System;

using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class CalendarPicker : ContentView
	{
		private ExtendedEntry date_start_entry, date_mid_entry, date_end_entry;
		private BaseDatePopup date_popup;
		private Image calendar;
		/// <summary>
		/// True only while the boxes are being rewritten from a popup selection; the end box's
		/// TextChanged handler and the selection handler both reset it.
		/// </summary>
		private bool filling_from_popup;

		public static readonly BindableProperty DateTimeProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(CalendarPicker), default(DateTime), propertyChanged: OnDateChanged, defaultBindingMode: BindingMode.TwoWay);
		public DateTime Date
		{
			get { return (DateTime)GetValue(DateTimeProperty); }
			set { SetValue(DateTimeProperty, value); }
		}

		public static readonly BindableProperty DatePopupTypeProperty = BindableProperty.Create("PopUpType", typeof(DatePopupType), typeof(CalendarPicker), DatePopupType.None,propertyChanged: OnPopUpTypeChanged, defaultBindingMode: BindingMode.TwoWay);
		public DatePopupType PopUpType
		{
			get { return (DatePopupType)GetValue(DatePopupTypeProperty); }
			set { SetValue(DatePopupTypeProperty, value); }
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(CalendarPicker), string.Empty, propertyChanged: OnTextChanged, defaultBindingMode: BindingMode.OneWay);
		/// <summary>
		/// Private accessor over a one-way property; its only effect is copying a new value into
		/// the start box.
		/// </summary>
		private string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly BindableProperty PopupLayoutProperty = BindableProperty.Create("PopupLayout", typeof(PopupLayout), typeof(CalendarPicker), (PopupLayout)null, propertyChanged: OnPopupLayoutChanged, defaultBindingMode: BindingMode.TwoWay);
		public PopupLayout PopupLayout
		{
			get { return (PopupLayout)GetValue(PopupLayoutProperty); }
			set { SetValue(PopupLayoutProperty, value); }
		}

		public CalendarPicker()
		{
			filling_from_popup = false;

			var entry_layout = new RelativeLayout {
				WidthRequest = 120,
				HeightRequest = Device.OnPlatform(iOS: 30, Android: 35, WinPhone: 0)
			};

			var entry_background = new ShapeView {
				ShapeType = ShapeType.Box,
				Color = Color.White,
				CornerRadius = 3,
				StrokeColor = Color.Gray,
				StrokeWidth = 0.5f,
			};

			// Stretches the rounded background to the full width and height of entry_layout, so
			// the boxes sit on top of it.
			entry_layout.Children.Add(entry_background,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) =>
				{
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) =>
				{
					return parent.Height;
				})
			);

			// Text still holds its default empty string when this runs.
			date_start_entry = new ExtendedEntry() {
				Text = Text,
				WidthRequest = 25,
				Padding = new Thickness(0, 20, 0, 0),
				SelectAll = true,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				Keyboard = Keyboard.Numeric
			};

			date_mid_entry = new ExtendedEntry() {
				Text = Text,
				WidthRequest = 25,
				Padding = new Thickness(0, 20, 0, 0),
				SelectAll = true,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				Keyboard = Keyboard.Numeric
			};

			date_end_entry = new ExtendedEntry() {
				Text = Text,
				WidthRequest = 50,
				Padding = new Thickness(0, 20, 0, 0),
				SelectAll = true,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				Keyboard = Keyboard.Numeric
			};

			date_start_entry.Behaviors.Add(new PosNumOnlyValidatorBehavior());
			// The limit of 2 matches the length check below that moves focus to the next box.
			date_start_entry.Behaviors.Add(new CharLimitValidatorBehavior(2));
			date_start_entry.TextChanged += (sender, e) =>
			{
				// Focus advances only on user typing; a popup fill also produces two-character
				// text, which the flag keeps from jumping focus.
				if (e.NewTextValue.Length == 2 && !filling_from_popup)
				{
					date_mid_entry.Focus();
					((Entry)sender).Unfocus();
				}
			};
			// Every box runs CorrectDate on losing focus, but it acts only once no box is focused
			// and none is empty.
			date_start_entry.Unfocused += (sender, e) =>
			{
				CorrectDate();
			};

			date_mid_entry.Behaviors.Add(new PosNumOnlyValidatorBehavior());
			date_mid_entry.Behaviors.Add(new CharLimitValidatorBehavior(2));
			date_mid_entry.TextChanged += (sender, e) =>
			{
				if (e.NewTextValue.Length == 2 && !filling_from_popup)
				{
					date_end_entry.Focus();
					((Entry)sender).Unfocus();
				}
			};
			date_mid_entry.Unfocused += (sender, e) =>
			{
				CorrectDate();
			};

			date_end_entry.Behaviors.Add(new PosNumOnlyValidatorBehavior());
			date_end_entry.Behaviors.Add(new CharLimitValidatorBehavior(4));
			date_end_entry.TextChanged += (sender, e) =>
			{
				// A four-digit year unfocuses the box, which in turn triggers CorrectDate through
				// the Unfocused handler.
				if (date_end_entry.Text.Length == 4 && !filling_from_popup)
				{
					date_end_entry.Unfocus();
				}
				filling_from_popup = false;
			};
			date_end_entry.Unfocused += (sender, e) =>
			{
				CorrectDate();
			};

			StackLayout entries = new StackLayout {
				Spacing = Device.OnPlatform(iOS: 0, Android: -3, WinPhone: 0),
				Orientation = StackOrientation.Horizontal
			};

			entries.Children.Add(date_start_entry);
			entries.Children.Add(new Label {
				Text = "/",
				FontSize = 24,
				VerticalTextAlignment = TextAlignment.Center
			});
			entries.Children.Add(date_mid_entry);
			entries.Children.Add(new Label {
				Text = "/",
				FontSize = 24,
				VerticalTextAlignment = TextAlignment.Center
			});
			entries.Children.Add(date_end_entry);

			entry_layout.Children.Add(entries,
				Constraint.Constant(3),
				Constraint.Constant(0)
			);

			// The default PopUpType never raises its change callback, so the default popup is made
			// here. Handlers are attached once per popup instance.
			date_popup = new CalendarPopup();
			AttachPopupHandlers();

			var gr = new TapGestureRecognizer();
			gr.Tapped += (s, e) =>
			{
				// Reads the date_popup field at tap time, so a popup swapped in by
				// OnPopUpTypeChanged is the one shown.
				this.PopupLayout.ShowPopup(date_popup);
			};

			calendar = new Image {
				Source = "button_calendar.png",
				WidthRequest = 40,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30
			};

			calendar.GestureRecognizers.Add(gr);

			StackLayout stack = new StackLayout {
				Spacing = 5,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End
			};

			stack.Children.Add(entry_layout);
			stack.Children.Add(calendar);

			this.Content = stack;
		}

		/// <summary>
		/// Subscribes to the current date_popup only; it must run again whenever that field is
		/// given a new instance.
		/// </summary>
		private void AttachPopupHandlers()
		{
			date_popup.SelectionCancelled += (sender, args) =>
			{
				this.PopupLayout.DismissLayout();
			};

			date_popup.SelectionChanged += (sender, args) =>
			{
				// Set before the boxes are rewritten so they don't jump focus.
				filling_from_popup = true;
				Date = (DateTime)args.Content;
				// When the chosen date equals Date, no change callback fires, so this call is what
				// rewrites the boxes.
				FormatDateTime();
				// Needed when no box text changed, because then the end box's handler never
				// cleared the flag.
				filling_from_popup = false;
				date_end_entry.Unfocus();
				this.PopupLayout.DismissLayout();
			};
		}

		/// <summary>
		/// Clearing the recognizers removes the only way shown to open the popup.
		/// </summary>
		public void Disable()
		{
			date_start_entry.IsEnabled = false;
			date_mid_entry.IsEnabled = false;
			date_end_entry.IsEnabled = false;

			calendar.GestureRecognizers.Clear();
		}

		/// <summary>
		/// Maps the boxes to month, day and year, then blanks invalid parts and focuses the first
		/// blank. Example with "M/d/yyyy": 2, 30, 2023 gives DaysInMonth(2023, 2) = 28, so the day
		/// box is emptied and focused.
		/// </summary>
		private void CorrectDate()
		{
			if (!date_start_entry.IsFocused && !date_mid_entry.IsFocused && !date_end_entry.IsFocused
				&& date_start_entry.Text != "" && date_mid_entry.Text != "" && date_end_entry.Text != "")
			{
				int month = 0;
				int day = 0;
				int year = 0;
				string month_temp = "";
				string day_temp = "";
				string year_temp = "";
				Entry first_entry, second_entry, third_entry;

				// The first box is the month only for this exact pattern; every other pattern
				// treats the start box as the day.
				if (App.Locale.DateTimeFormat.ShortDatePattern == "M/d/yyyy")
				{
					first_entry = date_start_entry;
					second_entry = date_mid_entry;
					third_entry = date_end_entry;
				}
				else
				{
					first_entry = date_mid_entry;
					second_entry = date_start_entry;
					third_entry = date_end_entry;
				}

				month_temp = first_entry.Text;
				day_temp = second_entry.Text;
				year_temp = third_entry.Text;
				month = Int32.Parse(month_temp);
				day = Int32.Parse(day_temp);
				year = Int32.Parse(year_temp);

				if (month > 12 || month < 1)
				{
					if (!first_entry.IsFocused)
					{
						first_entry.Focus();
					}
					month_temp = "";
				}

				// Requires four digits, so a year such as 999 is rejected.
				if (year < 1000)
				{
					year_temp = "";
				}

				// The day is checked only when month and year both passed, because DaysInMonth
				// needs a month from 1 to 12 and a valid year.
				if (month_temp != "" && year_temp != "")
				{
					if (day < 1 || day > DateTime.DaysInMonth(year, month))
					{
						day_temp = "";
					}
				}

				first_entry.Text = month_temp;
				second_entry.Text = day_temp;
				third_entry.Text = year_temp;

				if (month_temp != "" && day_temp != "" && year_temp != "")
				{
					// A changed Date triggers OnDateChanged, which reformats the boxes without
					// padding, so typed 03, 07, 2024 ends up as 3, 7, 2024.
					Date = new DateTime(year, month, day);
					date_popup.Date = Date;
				}
				else
				{
					// Focus goes to the first failing part in month, day, year order.
					if (month_temp == "")
					{
						first_entry.Focus();
						second_entry.Unfocus();
						third_entry.Unfocus();
					}
					else if (day_temp == "")
					{
						second_entry.Focus();
						first_entry.Unfocus();
						third_entry.Unfocus();
					}
					else if (year_temp == "")
					{
						third_entry.Focus();
						second_entry.Unfocus();
						first_entry.Unfocus();
					}
				}
			}
		}

		/// <summary>
		/// date_popup is dereferenced here; the constructor creates a default one. Writing
		/// Date back with the same value does not raise this callback again.
		/// </summary>
		private static void OnDateChanged(BindableObject obj, object oldValue, object newValue)
		{
			var control = obj as CalendarPicker;

			if (control != null)
			{
				control.Date = (DateTime)newValue;
				// Keeps the popup on the same date, so it opens on what the boxes show.
				control.date_popup.Date = (DateTime)newValue;
				control.FormatDateTime();
			}
		}

		private static void OnTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var control = obj as CalendarPicker;

			if (control != null)
			{
				control.date_start_entry.Text = (string)newValue;
			}
		}

		private static void OnPopupLayoutChanged(BindableObject obj, object oldValue, object newValue)
		{
			var control = obj as CalendarPicker;

			if (control != null)
			{
				// Stores the same value again, which raises no further change.
				control.PopupLayout = (PopupLayout)newValue;
			}
		}

		/// <summary>
		/// Replaces the default date_popup made in the constructor. Noncalendar gets DatePopup, and every
		/// other value, including None, gets CalendarPopup.
		/// </summary>
		private static void OnPopUpTypeChanged(BindableObject obj, object oldValue, object newValue)
		{
			var control = obj as CalendarPicker;

			if (control != null)
			{
				control.PopUpType = (DatePopupType)newValue;

				if (control.PopUpType == DatePopupType.Noncalendar)
				{
					control.date_popup = new DatePopup();
				}
				else
				{
					control.date_popup = new CalendarPopup();
				}
				// The earlier popup keeps its own handlers; only the new instance is wired up
				// here.
				control.AttachPopupHandlers();
			}
		}

		/// <summary>
		/// Example: 5 March 2024 gives 3, 5, 2024 under "M/d/yyyy" and 5, 3, 2024 otherwise.
		/// </summary>
		private void FormatDateTime()
		{
			if (App.Locale.DateTimeFormat.ShortDatePattern == "M/d/yyyy")
			{
				date_start_entry.Text = Date.Month.ToString();
				date_mid_entry.Text = Date.Day.ToString();
			}
			else
			{
				date_start_entry.Text = Date.Day.ToString();
				date_mid_entry.Text = Date.Month.ToString();
			}
			date_end_entry.Text = Date.Year.ToString();
		}
	}
}
