/*
 * Shows one balance entry as a single list row: a bold title on the left, then three gray
 * right-aligned amounts. Each label binds by property name to the row's binding context, so the
 * item must expose Title, PatientAmount, InsAmount and TotalAmount for all four cells to show
 * text.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class BalanceSummaryCell: ViewCell
	{
		public BalanceSummaryCell()
		{
			Label PatientKeyLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Start };
			PatientKeyLabel.SetBinding (Label.TextProperty, "Title");

			Label PatientPortionLabel = new Label { FontSize = 12, TextColor = Color.Gray,  HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
			PatientPortionLabel.SetBinding (Label.TextProperty, "PatientAmount");

			Label SecondaryPortionLabel = new Label { FontSize = 12, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
			SecondaryPortionLabel.SetBinding (Label.TextProperty, "InsAmount");

			Label TotalLabel = new Label { FontSize = 12, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
			TotalLabel.SetBinding (Label.TextProperty, "TotalAmount");

			// Star widths of 2:1.5:1.5:1.5 split the width left after padding and spacing into 6.5
			// parts. The title gets about 31% of it and each amount about 23%.
			var g = new Grid
				{
					Padding = new Thickness(10, 5, 10, 5),
					ColumnSpacing = 5,
					RowSpacing = 0,
					RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
					}
				};
			// Children.Add takes (view, column, row), so all four labels share row 0 in columns 0
			// to 3.
			g.Children.Add(PatientKeyLabel, 0, 0);
			g.Children.Add(PatientPortionLabel, 1, 0);
			g.Children.Add(SecondaryPortionLabel, 2, 0);
			g.Children.Add(TotalLabel, 3, 0);
			View = g;
		}
	}
}
