/*
 * Builds a list row with two one-line labels bound to the row's item: the Title value on the left
 * and AppointmentTimeStr on the right. A one-row grid splits the width 1:2, so the name gets a
 * third and the time two thirds.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class PatientSignInCell : ViewCell
    {
        public PatientSignInCell()
        {
			//Instantiate the labels.
			var nameLabel = new Label
			{
				FontSize = 22,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// Both bindings use paths with no source, so they resolve against the cell's binding
			// context, usually the list item.
			nameLabel.SetBinding(Label.TextProperty, "Title");

			var timeLabel = new Label
			{
				FontSize = 22,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			timeLabel.SetBinding(Label.TextProperty, "AppointmentTimeStr");

			//Grid with 1 row and 2 columns for the stackcell layout.
			Grid grid = new Grid
			{
				Padding = new Thickness(20, 10, 0, 0),
				ColumnSpacing = 10,
				RowSpacing = 0,

				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
				},

				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), },
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), }
				}
			};

			// Column 0 holds the name and column 1 the time, both in the single auto-height row.
			grid.Children.Add(nameLabel, 0, 0);
			grid.Children.Add(timeLabel, 1, 0);
			  
			this.View = grid;
        }
    }
}
