/*
 * Lays out 42 DayGridCell views in a seven-column, six-row grid and binds each cell to one item of
 * ItemsSource. The cells are created once in the constructor with the given tap and pan handlers.
 * When ItemsSource changes, UpdateItems sets each cell's BindingContext to the item at the same
 * position, so item 0 is the top-left cell and item 41 the bottom-right.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class CalendarView : StackLayout
	{

		#region Public Properties

		/// <summary>
		/// A TwoWay bindable list; UpdateItems runs after each change of value.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<CalendarView, IList>(p => p.ItemsSource, null, BindingMode.TwoWay, null, UpdateItems);

		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		#endregion

		/// <summary>
		/// Indexed row by row: cell x + y * 7 is column x of row y, so index 9 is row 1, column 2.
		/// </summary>
		DayGridCell[] day_cells;
		const int num_cols = 7;
		const int num_rows = 6;

		public CalendarView(EventHandler tapped, EventHandler<PanUpdatedEventArgs> panned)
		{
			day_cells = new DayGridCell[42];
			for (int i = 0; i < 42; i++) day_cells[i] = new DayGridCell(tapped, panned);

			SetupLayout();
		}
		void SetupLayout()
		{
			// The 2-unit spacing lets the gray background show between cells as grid lines.
			Grid g = new Grid
			{
				ColumnSpacing = 2,
				RowSpacing = 2,
				BackgroundColor = Color.Gray,
				VerticalOptions = LayoutOptions.FillAndExpand,

				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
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
				}
			};
			for (int y = 0; y < num_rows; y++)
			{
				for (int x = 0; x < num_cols; x++)
				{
					g.Children.Add(day_cells[x + y * 7], x, y);
				}
			}
			// A gray strip as tall as the row spacing, placed under the grid to draw a line
			// beneath the last row.
			BoxView rowSeparator = new BoxView
			{
				HeightRequest = g.RowSpacing,
				Color = g.BackgroundColor,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Spacing = 0;
			Children.Add(g);
			Children.Add(rowSeparator);
		}

		static void UpdateItems(BindableObject bindable, IList oldValue, IList newValue)
		{
			CalendarView cal = (CalendarView)bindable;

			var items = (IList)newValue;

			// newvalue can be null
			if (items == null)
			{
				return;
			}

			// bind each day cell to the matching item of the new source, as far as there are cells
			int num = 0;
			// If the list has fewer than 42 items, the remaining cells keep their previous
			// context.
			foreach (var item in items)
			{
				if (num >= 42)
				{
					break;
				}
				cal.day_cells[num].BindingContext = item;
				num++;
			}
		}

	}
}
