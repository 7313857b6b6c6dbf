/*
 * Keeps the picked date in Date, which comes from BaseDatePopup, and shows it as month, day and
 * year labels. Each arrow tap replaces Date with a stepped copy, and the labels are redrawn from
 * Date on DateTimeChanged. They hold no state of their own.
 */
using System;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// The non-calendar date popup: month, day and year each stepped with arrows, as in
	/// MonthDayPopup. Done reports Date, Cancel reports nothing.
	/// </summary>
	public class DatePopup : BaseDatePopup
	{
		readonly Label month_lab, day_lab, year_lab;

		public DatePopup() : base()
		{
			WidthRequest = Numbers.popup_width_size;
			// Date is set before the DateTimeChanged handler is subscribed and before the labels
			// exist, so any change event raised here cannot reach UpdateLabels while the labels
			// are still null.
			Date = Program.DateNow;
			DateTimeChanged += (sender, e) => UpdateLabels();

			month_lab = DateLabel();
			day_lab = DateLabel();
			year_lab = DateLabel();

			var cancel_button = new ExtendedButton { Text = Strings.btn_cancel_popup, FontSize = 18, TextColor = Color.Black, BorderColor = Color.Transparent, BackgroundColor = Color.Transparent };
			cancel_button.Clicked += (sender, e) => OnSelectionCancelled(e);
			var done_button = new ExtendedButton { Text = Strings.btn_done_popup, FontSize = 18, TextColor = Color.Black, BorderColor = Color.Transparent, BackgroundColor = Color.Transparent };
			done_button.Clicked += (sender, e) => OnSelectionChanged(Date);

			// Month and year steps clamp the day. Stepping up from the 31st into a 30-day month
			// gives the 30th, and stepping back does not restore the 31st. AddYears from February
			// 29 lands on February 28.
			Content = new StackLayout
			{
				Padding = new Thickness(20, 20, 20, 15),
				Children =
				{
					new Label { Text = Strings.title_select_date_popup, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
					new StackLayout
					{
						Spacing = 15,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Margin = new Thickness(0, 10, 0, 10),
						Children =
						{
							Column(month_lab, () => Date = Date.AddMonths(1), () => Date = Date.AddMonths(-1)),
							Column(day_lab, () => Date = Date.AddDays(1), () => Date = Date.AddDays(-1)),
							Column(year_lab, () => Date = Date.AddYears(1), () => Date = Date.AddYears(-1))
						}
					},
					new StackLayout { Spacing = 20, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancel_button, done_button } }
				}
			};
			// The labels are filled once here, because the earlier Date assignment happened before
			// they existed.
			UpdateLabels();
		}

		static Label DateLabel()
		{
			return new Label { FontSize = 30, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center };
		}

		/// <summary>
		/// An up arrow, the value and a down arrow.
		/// </summary>
		static StackLayout Column(Label value, Action up, Action down)
		{
			var up_image = new Image { Source = "up_selector.png", WidthRequest = 50, HeightRequest = 15, HorizontalOptions = LayoutOptions.Center };
			up_image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(up) });
			var down_image = new Image { Source = "down_selector.png", WidthRequest = 50, HeightRequest = 15, HorizontalOptions = LayoutOptions.Center };
			down_image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(down) });
			return new StackLayout { WidthRequest = 75, Spacing = 10, Children = { up_image, value, down_image } };
		}

		void UpdateLabels()
		{
			var month = Date.ToString("MMM");
			// MMM gives the culture's abbreviated month name, which in some cultures is longer
			// than three characters. Substring cuts it to at most three, and Math.Min keeps
			// shorter names from throwing.
			month_lab.Text = month.Substring(0, Math.Min(3, month.Length));
			// dd pads the day to two digits (day 5 shows as 05), and yyyy always gives four year
			// digits.
			day_lab.Text = Date.ToString("dd");
			year_lab.Text = Date.ToString("yyyy");
		}
	}
}
