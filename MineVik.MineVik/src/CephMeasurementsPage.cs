/*
 * Builds a measurement table page from a view model that becomes the page's BindingContext. A
 * fixed header row sits above two ListViews that share one row cell. The view model's
 * MeasurementsGrouped flag decides which list is visible: the flat list fed by TableSource, or the
 * grouped list fed by TableGroupSource. Rows are CephMeasurementCell instances bound by property
 * name to items shaped like CephMeasurementCellItem. Group headers use CephMeasurementHeaderCell
 * bound to each group's Key. The header grid and the cell grid use the same five-column star split
 * so their columns line up.
 */
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Converters;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class CephMeasurementsPage : BaseContentPage
	{
		/// <summary>
		/// Kept only so it can be set as the BindingContext below, which every binding path in
		/// SetupContent resolves against.
		/// </summary>
		private CephTracingViewModel vm;

		public CephMeasurementsPage(CephTracingViewModel view_model)
		{
			Title = Strings.title_measurements;	

			vm = view_model;

			BindingContext = vm;

			SetupContent();
		}

		void SetupContent()
		{		
			var lbl_value = new Label()
			{
				Text = Strings.header_value,
				FontSize = 14.0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End
			};

			var lbl_dev_norm = new Label()
			{
				Text = Strings.header_dev_norm,
				FontSize = 14.0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End
			};

			var lbl_norm = new Label()
			{
				Text = Strings.header_norm,
				FontSize = 14.0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End
			};

			var lbl_std_dev = new Label()
			{
				Text = Strings.header_std_dev,
				FontSize = 14.0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End
			};

			var lbl_title = new Label()
			{
				Text = Strings.header_group_measurements,
				FontSize = 14.0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Start,
    		};

			// Star widths total 10 units (4 + 4 × 1.5), so the title column gets 40% and each
			// numeric column 15% of the width left after padding and spacing. CephMeasurementCell
			// repeats this split, so both must change together or the header drifts out of line
			// with the rows.
			var grid = new Grid()
			{
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				Padding = new Thickness(10, 5, 10, 5),
				ColumnSpacing = 5,
				RowSpacing = 0,
				RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto }
					},
				ColumnDefinitions = 
					{
		    			new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
					},
			};

			// Column order here (title, value, norm, std dev, dev norm) must match the order used
			// in CephMeasurementCell.
			grid.Children.Add(lbl_title,0,0);
			grid.Children.Add(lbl_value,1,0);
			grid.Children.Add(lbl_norm, 2, 0);
			grid.Children.Add(lbl_std_dev, 3, 0);
			grid.Children.Add(lbl_dev_norm, 4, 0);
		

			var list = new ListView()
			{
				ItemTemplate = new DataTemplate (typeof(CephMeasurementCell)),
				HasUnevenRows = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Footer = "",
				SeparatorColor = Color.Gray,
			};
			// Clearing the selection as soon as it is made keeps rows from staying highlighted.
			// Setting SelectedItem to null fires ItemSelected again with a null item, and the
			// guard returns on it, so the handler does not loop.
			list.ItemSelected += (sender, e) => 
			{
				if(e.SelectedItem == null)
					return;

				((ListView)sender).SelectedItem = null;
			};
			// The flat list reads the flag through NegateBooleanConverter while group_list reads
			// it directly, so one flag toggles between the two lists.
			list.SetBinding(ListView.IsVisibleProperty, new Binding("MeasurementsGrouped", converter:new NegateBooleanConverter() ));
			list.SetBinding(ListView.ItemsSourceProperty, "TableSource");

			// Items in TableGroupSource must be groups exposing a Key, used both by
			// GroupDisplayBinding and by the header cell, and must enumerate their row items for
			// the grouped list.
			var group_list = new ListView()
			{
				ItemTemplate = new DataTemplate (typeof(CephMeasurementCell)),
				GroupHeaderTemplate = new DataTemplate (typeof(CephMeasurementHeaderCell)),
				HasUnevenRows = true,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("Key"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Footer = "",
				SeparatorColor = Color.Gray,
			};
			group_list.ItemSelected += (sender, e) => 
			{
				if(e.SelectedItem == null)
					return;

				((ListView)sender).SelectedItem = null;
			};
			group_list.SetBinding(ListView.IsVisibleProperty, new Binding("MeasurementsGrouped"));
			group_list.SetBinding(ListView.ItemsSourceProperty, "TableGroupSource");


			// Spacing 0 keeps the header flush against the lists. The hidden list has IsVisible
			// false, and Xamarin.Forms leaves such views out of layout, so only the visible list
			// takes the remaining height.
			Content = new StackLayout()
			{				
				Spacing = 0,
				Children = 
				{
					grid,
					list,
					group_list
				},
				VerticalOptions = LayoutOptions.FillAndExpand
			};
		}

	}

	/// <summary>
	/// Each label's text colour is bound to the row item's TextColor, which replaces the black set
	/// in its initializer. A row can therefore colour all five columns at once.
	/// </summary>
	public class CephMeasurementCell : ViewCell
	{
		public CephMeasurementCell ()
		{
			var lbl_title = new Label() 
			{ 
				FontSize = 12.0,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start
			};
			lbl_title.SetBinding(Label.TextProperty, "Title");
			lbl_title.SetBinding(Label.TextColorProperty,"TextColor");

			var lbl_value = new Label() 
			{ 
				FontSize = 12.0,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End
			};
			lbl_value.SetBinding(Label.TextProperty, "Value");
			lbl_value.SetBinding(Label.TextColorProperty,"TextColor");

			var lbl_norm = new Label() 
			{ 
				FontSize = 12.0,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End
			};
			lbl_norm.SetBinding(Label.TextProperty, "Norm");
			lbl_norm.SetBinding(Label.TextColorProperty,"TextColor");

			var lbl_std_dev = new Label() 
			{ 
				FontSize = 12.0,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End
			};
			lbl_std_dev.SetBinding(Label.TextProperty, "StdDev");
			lbl_std_dev.SetBinding(Label.TextColorProperty,"TextColor");

			// Unlike the other columns, this label also expands toward the end of its cell and
			// aligns its text to the bottom.
			var lbl_dev_norm = new Label() 
			{ 
				FontSize = 12.0,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			lbl_dev_norm.SetBinding(Label.TextProperty, "DevNorm");
			lbl_dev_norm.SetBinding(Label.TextColorProperty,"TextColor");

			// Uses the same 4 : 1.5 : 1.5 : 1.5 : 1.5 split and the same horizontal padding as the
			// page header grid, so each value sits under its heading.
			var grid = new Grid()
			{
				ColumnSpacing = 5,
				RowSpacing = 0,
				Padding = new Thickness(10, 5, 10, 5),
				RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto }
					},
				ColumnDefinitions = 
					{
		    			new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
		    			new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
					},
			};

			grid.Children.Add(lbl_title,0,0);
			grid.Children.Add(lbl_value, 1, 0);
			grid.Children.Add(lbl_norm, 2, 0);
			grid.Children.Add(lbl_std_dev, 3, 0);
			grid.Children.Add(lbl_dev_norm, 4, 0);


			View = grid;
		}
	}

	/// <summary>
	/// Plain data object whose property names match the cell's binding paths. It raises no change
	/// notifications, so editing a property after the row is shown will not update the cell.
	/// </summary>
	public class CephMeasurementCellItem
	{
		public string Title { get; set;}
		public string Norm { get; set;}
		public string StdDev { get; set; }
		public string Value { get; set;}
		public string DevNorm { get; set;}
		public bool IsHeader{ get; set;} = false;
		public Color TextColor { get; set;}
		public string GroupHeader { get; set; }

		public CephMeasurementCellItem()
		{
		}
	}

	/// <summary>
	/// Binds to Key, the same path as the list's GroupDisplayBinding. The background is black at
	/// 20% alpha, which gives a grey band behind the group title.
	/// </summary>
	public class CephMeasurementHeaderCell : ViewCell
	{
		public CephMeasurementHeaderCell()
		{
			var lbl_title = new Label()
			{
				FontSize = 14.0,
				TextColor = Color.Black,
				Margin = new Thickness(10,0,0,0),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start
			};
			lbl_title.SetBinding (Label.TextProperty, "Key");

			View = new StackLayout ()
			{
				BackgroundColor = Color.Black.MultiplyAlpha(0.2),
				Children =
				{
					lbl_title
				}
			};
		}
	}
}
