/*
 * Shows a card that asks the user to pick a month and a day and reports the choice as a date. The
 * constructor builds a column of twelve month buttons beside a six-by-six grid of day buttons,
 * with Cancel and OK buttons below. Choosing a month highlights it, shows only that month's days
 * and clears any chosen day. Choosing a day then enables OK, which raises Confirmed with a
 * DateTime in the year 2020. The highlight colour of the month buttons is the only record of
 * whether a month has been chosen.
 */
using System;

using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	/// <summary>
	/// Callers subscribe to Confirmed and Cancelled to close the card and read the result from the
	/// event's Content.
	/// </summary>
	public class PatientSignInPopup : Card
	{
		/// <summary>
		/// Raised by OK with a boxed DateTime as Content.
		/// </summary>
		public event EventHandler<ContentEventArgs> Confirmed;

		/// <summary>
		/// Raised by Cancel with null Content.
		/// </summary>
		public event EventHandler<ContentEventArgs> Cancelled;

		/// <summary>
		/// The grid's column and row counts; six by six gives the 36 day cells.
		/// </summary>
		private const int num_cols = 6;
		private const int num_rows = 6;
		private const int cell_dimen = 70;
		/// <summary>
		/// Holds the 36 day buttons in index order; the button at index i shows the text i + 1,
		/// which is read back as the day number.
		/// </summary>
		private Button[] day_cells;
		private ExtendedButton jan;
		private ExtendedButton feb;
		private ExtendedButton mar;
		private ExtendedButton apr;
		private ExtendedButton may;
		private ExtendedButton jun;
		private ExtendedButton jul;
		private ExtendedButton aug;
		private ExtendedButton sept;
		private ExtendedButton oct;
		private ExtendedButton nov;
		private ExtendedButton dec;

		/// <summary>
		/// Day and month stay 0 until the user picks them; OK remains disabled until both hold a
		/// valid pair.
		/// </summary>
		private int day;
		private int month;

		protected Button confirm_btn;
		protected Button cancel_btn;


		public PatientSignInPopup(string message)
		{
			WidthRequest = 600;

            Label message_label = new Label
            {
                Text = message,
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 0, 0, 50)
            };

            jan = new ExtendedButton() { Text = MineVik.Resources.Strings.label_january_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			jan.Clicked += (sender, e) => MonthSelected(jan, 1);

            feb = new ExtendedButton() { Text = MineVik.Resources.Strings.label_february_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			feb.Clicked += (sender, e) => MonthSelected(feb, 2);

            mar = new ExtendedButton() { Text = MineVik.Resources.Strings.label_march_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			mar.Clicked += (sender, e) => MonthSelected(mar, 3);

            apr = new ExtendedButton() { Text = MineVik.Resources.Strings.label_april_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			apr.Clicked += (sender, e) => MonthSelected(apr, 4);

            may = new ExtendedButton() { Text = MineVik.Resources.Strings.label_may_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			may.Clicked += (sender, e) => MonthSelected(may, 5);

            jun = new ExtendedButton() { Text = MineVik.Resources.Strings.label_june_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			jun.Clicked += (sender, e) => MonthSelected(jun, 6);

            jul = new ExtendedButton() { Text = MineVik.Resources.Strings.label_july_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			jul.Clicked += (sender, e) => MonthSelected(jul, 7);

            aug = new ExtendedButton() { Text = MineVik.Resources.Strings.label_august_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			aug.Clicked += (sender, e) => MonthSelected(aug, 8);

            sept = new ExtendedButton() { Text = MineVik.Resources.Strings.label_september_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			sept.Clicked += (sender, e) => MonthSelected(sept, 9);

            oct = new ExtendedButton() { Text = MineVik.Resources.Strings.label_october_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			oct.Clicked += (sender, e) => MonthSelected(oct, 10);

            nov = new ExtendedButton() { Text = MineVik.Resources.Strings.label_november_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			nov.Clicked += (sender, e) => MonthSelected(nov, 11);

            dec = new ExtendedButton() { Text = MineVik.Resources.Strings.label_december_initial, FontSize = 23, HeightRequest = 30, CornerRadius = 5, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Gray };
			dec.Clicked += (sender, e) => MonthSelected(dec, 12);

			StackLayout month_layout = new StackLayout
			{
				Padding = new Thickness(10, 0, 10, 0),
				Spacing = 10,
                WidthRequest = 90,
				Children = {
					jan,
					feb,
					mar,
					apr,
					may,
					jun,
					jul,
					aug,
					sept,
					oct,
					nov,
					dec
				}
			};

			// The array size matches num_rows * num_cols, so every grid cell below gets a button.
			day_cells = new Button[6 * 6];

			for (int i = 0; i < 36; i++)
			{
                // Before any month is chosen, days 1 to 31 are shown and cells 32 to 36 are
                // hidden; no month has more than 31 days, so those five cells are never visible.
                Button day_btn = new Button { Text = (i + 1).ToString(), TextColor = Color.Black, FontSize = 23, HeightRequest = 70, WidthRequest = 70, CornerRadius = 3, BackgroundColor = Color.White, FontAttributes = FontAttributes.Bold, BorderColor = Color.Gray, BorderWidth = 3, IsVisible = i+1 > 31 ? false : true };
				// Clearing every cell first keeps only one day highlighted at a time.
				day_btn.Clicked += (sender, e) =>
				{
					foreach (Button btn in day_cells)
					{
						btn.BackgroundColor = Color.White;
						btn.TextColor = Color.Black;
                        btn.BorderColor = Color.Gray;
					}
					// Parsing the button's own text gives the day directly, for example the cell
					// at index 13 gives day 14.
					day = int.Parse(day_btn.Text);
					day_btn.BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary);
                    day_btn.BorderColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary);
					day_btn.TextColor = Color.White;

					// A month button that is not gray is the highlighted one. OK is enabled only
					// when a month is already chosen, so choosing a day before a month leaves OK
					// disabled.
					if (jan.BackgroundColor != Color.Gray || feb.BackgroundColor != Color.Gray || mar.BackgroundColor != Color.Gray || apr.BackgroundColor != Color.Gray || may.BackgroundColor != Color.Gray || jun.BackgroundColor != Color.Gray || jul.BackgroundColor != Color.Gray || aug.BackgroundColor != Color.Gray || sept.BackgroundColor != Color.Gray || oct.BackgroundColor != Color.Gray || nov.BackgroundColor != Color.Gray || dec.BackgroundColor != Color.Gray)
					{
						confirm_btn.Opacity = 1;
						confirm_btn.IsEnabled = true;
					}
				};

				day_cells[i] = day_btn;
			}

            Grid month_days_grid = new Grid
            {
                ColumnSpacing = 2,
                RowSpacing = 2,
                HorizontalOptions = LayoutOptions.Start
            };

			// Auto-sized rows and columns let each 70-unit button set the cell size.
			for (int i = 0; i < num_rows; i++)
			{
				month_days_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}

			for (int j = 0; j < num_cols; j++)
			{
				month_days_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			}

			for (int row = 0; row < num_rows; row++)
			{
				for (int col = 0; col < num_cols; col++)
				{
					// Cells fill row by row: index col + row * 6, so day 7 (index 6) starts row 1
					// at column 0, and day 14 (index 13) sits at row 2, column 1.
					month_days_grid.Children.Add(day_cells[col + row * num_cols], col, row);
				};
			}

            StackLayout selection = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            selection.Children.Add(month_layout);
            selection.Children.Add(month_days_grid);

            // OK starts half transparent and disabled. Only the day handler enables it, and only
            // after a month is chosen.
            confirm_btn = new Button
            {
                Text = MineVik.Resources.Strings.btn_okay,
                FontSize = 24,
                TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
                HeightRequest = Device.OnPlatform<int>(
                    iOS: 30,
                    Android: 40,
                    WinPhone: 0
                ),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                BorderColor = Color.Transparent,
                Opacity = 0.5,
                IsEnabled = false,
            };

            // Because MonthSelected hides days past the month's end and disables OK, the day must
            // be clicked again after each month change. That keeps day within range for the
            // DateTime constructor. The year 2020 is a leap year, so February allows 29.
            confirm_btn.Clicked += (sender, e) => OnConfirmed(new DateTime(2020, month, day));

            cancel_btn = new Button
            {
                Text = MineVik.Resources.Strings.btn_cap_cancel,
                FontSize = 24,
                TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
                HeightRequest = Device.OnPlatform<int>(
                    iOS: 30,
                    Android: 40,
                    WinPhone: 0
                ),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            
            // Cancel is always enabled and sends no content.
            cancel_btn.Clicked += (sender, e) => OnCancelled();

            // On iOS the row gets 10 units of right padding; on the other platforms it gets none.
            StackLayout buttons = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(0,0,Device.OnPlatform<int>(
                    iOS: 10,
                    Android: 0,
                    WinPhone: 0
                ),0),
                Orientation = StackOrientation.Horizontal,
				Children = {
					cancel_btn,
					confirm_btn
				}
			};

            StackLayout layout = new StackLayout
			{
                Padding = 15,
				Children = {
                    message_label,
                    selection,
					buttons
				}
			};

			// Message, selection area and buttons stack vertically inside the card.
			Content = layout;
		}

		/// <summary>
		/// Handles a month button click; sender is the clicked month button and m is its month
		/// number from 1 to 12.
		/// </summary>
		private void MonthSelected(object sender, int m)
		{
			month = m;
			// Resetting all twelve to gray first leaves only the clicked month highlighted, which
			// the day handler relies on.
			jan.BackgroundColor = Color.Gray;
			feb.BackgroundColor = Color.Gray;
			mar.BackgroundColor = Color.Gray;
			apr.BackgroundColor = Color.Gray;
			may.BackgroundColor = Color.Gray;
			jun.BackgroundColor = Color.Gray;
			jul.BackgroundColor = Color.Gray;
			aug.BackgroundColor = Color.Gray;
			sept.BackgroundColor = Color.Gray;
			oct.BackgroundColor = Color.Gray;
			nov.BackgroundColor = Color.Gray;
			dec.BackgroundColor = Color.Gray;

			// For example, m = 2 gives 29, so days 30 and 31 are hidden; m = 4 gives 30, so day 31
			// is hidden.
			int num_days = DateTime.DaysInMonth(2020, month);

			// Every day cell loses its highlight, and visibility is set from the month's length.
			for (int i = 0; i < day_cells.Length; i++)
			{
				day_cells[i].BackgroundColor = Color.White;
				day_cells[i].TextColor = Color.Black;
                day_cells[i].BorderColor = Color.Gray;
                day_cells[i].IsVisible = i + 1 > num_days ? false : true;
			}

			((ExtendedButton)sender).BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary);
            // A month change clears the chosen day, so OK stays disabled until a new day is
            // clicked. The day field still holds the old value, but the user must click a day
            // again before OK can be used.
            confirm_btn.Opacity = 0.5;
            confirm_btn.IsEnabled = false;
		}

        /// <summary>
        /// Raises Confirmed only when there are subscribers, wrapping obj in ContentEventArgs.
        /// </summary>
        protected void OnConfirmed(object obj = null)
        {
            if (Confirmed != null)
                Confirmed(this, new ContentEventArgs { Content = obj });
        }

        /// <summary>
        /// Works like OnConfirmed but raises Cancelled instead.
        /// </summary>
        protected void OnCancelled(object obj = null)
        {
            if (Cancelled != null)
                Cancelled(this, new ContentEventArgs { Content = obj });
        }
    }
}
