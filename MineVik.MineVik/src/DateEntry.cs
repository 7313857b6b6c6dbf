/*
 * Shows a tappable date as three labels (day, month and year) in the locale's order, backed by a
 * two-way bindable Date. One DatePopup is created per entry and shown through the bound
 * PopupLayout whenever the field is tapped. Picking a date writes Date and dismisses the popup,
 * while cancelling only dismisses it. Every change to Date, whether from a binding, from code or
 * from the popup, runs OnDateChanged. That method copies the value into the popup, reformats the
 * labels and raises DateChanged. PopupLayout has to be set before the first tap, since the tap and
 * popup handlers call it directly.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	/// <summary>
	/// Date entry.
	/// </summary>
	public class DateEntry : ContentView
	{
		Label date_start_entry;
		Label date_mid_entry;
		Label date_end_entry;
		DatePopup date_popup;

		/// <summary>
		/// The property is registered under the name "Date" and binds two-way by default. Its
		/// default is DateTime.MinValue, and no change callback runs for that default, so the
		/// labels keep their "d"/"M"/"yyyy" placeholder text until Date first changes.
		/// </summary>
		public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(
			propertyName: "Date",
			returnType: typeof(DateTime),
			declaringType: typeof(DateEntry),
			defaultValue: new DateTime(),
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: OnDateChanged);

		/// <summary>
		/// Gets/sets the selected date.
		/// </summary>
		/// <value>The date.</value>
		public DateTime Date
		{
			get { return (DateTime)GetValue(DateTimeProperty); }
			set { SetValue(DateTimeProperty, value); }
		}

		#region PopupLayout BindableProperty
		public static readonly BindableProperty PopupLayoutProperty = BindableProperty.Create(
			propertyName: "PopupLayout",
			returnType: typeof(PopupWrapper),
			declaringType: typeof(DateEntry),
			defaultValue: default(PopupWrapper),
			defaultBindingMode: BindingMode.OneWay,
			validateValue: null,
			propertyChanged: OnPopupLayoutChanged);

		private static void OnPopupLayoutChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as CalendarPicker;
			if (layout != null) {
				layout.PopupLayout = (PopupLayout)newValue;
			}
		}

		public PopupWrapper PopupLayout
		{
			get { return (PopupWrapper)GetValue(PopupLayoutProperty); }
			set { SetValue(PopupLayoutProperty, value); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="MineVik.MineVik.DateEntry"/> class.
		/// </summary>
		public DateEntry()
		{
			SetupLayout();
		}
		#endregion

		#region UI
		/// <summary>
		/// Setups the layout.
		/// </summary>
		void SetupLayout()
		{
			MinimumWidthRequest = 110;
			WidthRequest = 110;

			// One popup is made per entry and reused on every tap, so its Date is kept in step by
			// OnDateChanged. Its handlers are attached once, here.
			date_popup = new DatePopup();
			date_popup.SelectionCancelled += (sender, args) =>
			{
				PopupLayout.DismissLayout();
			};
			date_popup.SelectionChanged += (sender, args) =>
			{
				// Setting Date runs OnDateChanged, which already formats the labels. The explicit
				// FormatDateTime call still covers picking the date that is already set, where
				// SetValue raises no change.
				Date = (DateTime)args.Content;
				FormatDateTime();
				PopupLayout.DismissLayout();
			};

			// The height is chosen per platform (30 on iOS, 35 on Android, 0 otherwise); the inner
			// views fill it proportionally.
			AbsoluteLayout abs = new AbsoluteLayout {
				MinimumWidthRequest = 110,
				WidthRequest = 110,
				HeightRequest = Device.OnPlatform(iOS: 30, Android: 35, WinPhone: 0)
			};

			//border
			ShapeView shape = new ShapeView
			{
				ShapeType = ShapeType.Box,
				Color = Color.White,
				StrokeColor = Color.Gray,
				StrokeWidth = 0.5f,
				CornerRadius = 3f
			};
			// The proportional rectangle 0,0,1,1 with AbsoluteLayoutFlags.All makes the border
			// fill the whole AbsoluteLayout.
			abs.Children.Add(shape, new Rectangle(0f, 0f, 1f, 1f), AbsoluteLayoutFlags.All);

			//date day/month switchables
			date_start_entry = new Label
			{
				Text = App.Locale.DateTimeFormat.ShortDatePattern == "M/d/yyyy" ? "M" : "d",
				WidthRequest = 25,
				Margin = new Thickness(0, 5, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			date_mid_entry = new Label
			{
				Text = App.Locale.DateTimeFormat.ShortDatePattern != "M/d/yyyy" ? "M" : "d",
				WidthRequest = 25,
				Margin = new Thickness(0, 5, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};

			date_end_entry = new Label
			{
				Text = "yyyy",
				WidthRequest = 50,
				Margin = new Thickness(0, 5, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};

			// The stack holds start, "/", mid, "/", year. A Spacing of -3 on Android pulls the
			// labels together; other platforms use 0.
			StackLayout stack = new StackLayout {
				MinimumWidthRequest = 110,
				WidthRequest = 110,
				Orientation = StackOrientation.Horizontal,
				Spacing = Device.OnPlatform(0, -3, 0),
				Children = {
					date_start_entry,
					new Label{Text = "/", FontSize = 24, VerticalTextAlignment = TextAlignment.Center},
					date_mid_entry,
					new Label{Text = "/", FontSize = 24, VerticalTextAlignment = TextAlignment.Center},
					date_end_entry
				}
			};

			// The stack is added after the border shape so it draws on top of it, over the same
			// full-size area.
			abs.Children.Add(stack, new Rectangle(0f, 0f, 1f, 1f), AbsoluteLayoutFlags.All);

			// The tap recognizer sits on the AbsoluteLayout, so a tap on the border or on any
			// label opens the same reused popup.
			abs.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
					{
						PopupLayout.ShowPopup(date_popup);
					})
			});

			Content = abs;
		}
		#endregion

		/// <summary>
		/// Raised after each change of Date.
		/// </summary>
		public event EventHandler<EventArgs> DateChanged;

		static void OnDateChanged(BindableObject obj, object oldValue, object newValue)
		{
			var dateentry = obj as DateEntry;
			if (dateentry == null)
				return;

			// newValue is already the stored value here, so this store raises no second change and
			// does not recurse.
			dateentry.Date = (DateTime)newValue;

			//update popup
			dateentry.date_popup.Date = (DateTime)newValue;

			dateentry.FormatDateTime();

			// DateChanged is raised last, after the popup and the labels hold the new value, so
			// handlers see a consistent control.
			if (dateentry.DateChanged != null)
				dateentry.DateChanged(dateentry, EventArgs.Empty);
		}

		void FormatDateTime()
		{
			// The exact pattern "M/d/yyyy" puts the month first and the day in the middle; any
			// other pattern puts the day first. Numbers are not zero-padded, so month 3 and day 7
			// show as "3" and "7".
			if (App.Locale.DateTimeFormat.ShortDatePattern == "M/d/yyyy") {
				date_start_entry.Text = Date.Month.ToString();
				date_mid_entry.Text = Date.Day.ToString();
			} else {
				date_start_entry.Text = Date.Day.ToString();
				date_mid_entry.Text = Date.Month.ToString();
			}

			date_end_entry.Text = Date.Year.ToString();
		}
	}
}
