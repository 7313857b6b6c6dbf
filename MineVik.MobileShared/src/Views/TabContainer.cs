/*
 * Builds a two-row Grid: a star-height row of equal-width bold labels, one per Tab in Pages, over
 * a 3-unit row holding one selector BoxView whose colour is bound to SelectorColor. Assigning
 * Pages runs BuildTabs, which clears every child, column and tab_views entry and rebuilds them,
 * ending with MoveSelector. Changing PageSelected runs MoveSelector alone. tab_views keeps the
 * labels in column order for the selector and for the X and width getters.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Strip of tabs, one column per Tab in Pages, with a selector bar under the tab at
	/// PageSelected. A tap on a tab selects it and raises TabSelected with the tab's index as
	/// Content; setting PageSelected only moves the selector.
	/// </summary>
	public class TabContainer : Grid
	{
		public static readonly BindableProperty PagesProperty =
			BindableProperty.Create(nameof(Pages), typeof(IList<Tab>), typeof(TabContainer), null,
				propertyChanged: (b, o, n) => ((TabContainer)b).BuildTabs());

		public static readonly BindableProperty SelectorColorProperty =
			BindableProperty.Create(nameof(SelectorColor), typeof(Color), typeof(TabContainer), Color.White);

		public static readonly BindableProperty PageSelectedProperty =
			BindableProperty.Create(nameof(PageSelected), typeof(int), typeof(TabContainer), 0,
				propertyChanged: (b, o, n) => ((TabContainer)b).MoveSelector());

		readonly List<View> tab_views = new List<View>();
		readonly BoxView selector;

		public IList<Tab> Pages
		{
			get { return (IList<Tab>)GetValue(PagesProperty); }
			set { SetValue(PagesProperty, value); }
		}

		public Color SelectorColor
		{
			get { return (Color)GetValue(SelectorColorProperty); }
			set { SetValue(SelectorColorProperty, value); }
		}

		public int PageSelected
		{
			get { return (int)GetValue(PageSelectedProperty); }
			set { SetValue(PageSelectedProperty, value); }
		}

		public event EventHandler<ContentEventArgs> TabSelected;

		public TabContainer()
		{
			RowSpacing = 0;
			ColumnSpacing = 0;
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			RowDefinitions.Add(new RowDefinition { Height = 3 });
			selector = new BoxView();
			selector.SetBinding(BoxView.ColorProperty, new Binding(nameof(SelectorColor), source: this));
		}

		/// <summary>
		/// Left edge of the selected tab within the strip.
		/// </summary>
		public double GetSelectedTabXLocation()
		{
			// An out-of-range PageSelected, e.g. 2 with two Pages, gives 0 instead of throwing.
			return PageSelected >= 0 && PageSelected < tab_views.Count ? tab_views[PageSelected].X : 0;
		}

		public double GetTabWidth()
		{
			return PageSelected >= 0 && PageSelected < tab_views.Count ? tab_views[PageSelected].Width : 0;
		}

		void BuildTabs()
		{
			Children.Clear();
			ColumnDefinitions.Clear();
			tab_views.Clear();
			if (Pages == null)
				return;

			foreach (var page in Pages)
			{
				// Read before the label is added, so the first tab gets 0 and each tap closure
				// keeps its own column number.
				int index = tab_views.Count;
				var tab = new Label
				{
					Text = page.Title,
					BackgroundColor = page.Color,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					Padding = new Thickness(10, 0),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				tab.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						// Set before TabSelected is raised, so handlers already see the new
						// PageSelected and the moved selector.
						PageSelected = index;
						TabSelected?.Invoke(this, new ContentEventArgs { Content = index });
					})
				});
				ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				Children.Add(tab, index, 0);
				tab_views.Add(tab);
			}
			// Re-added on every rebuild because Children.Clear removed it too; MoveSelector then
			// gives it its real column.
			Children.Add(selector, 0, 1);
			MoveSelector();
		}

		void MoveSelector()
		{
			// Hidden rather than left in an old column when PageSelected has no tab, e.g. -1, or
			// any value while Pages is null.
			selector.IsVisible = PageSelected >= 0 && PageSelected < tab_views.Count;
			if (selector.IsVisible)
				SetColumn(selector, PageSelected);
		}
	}
}
