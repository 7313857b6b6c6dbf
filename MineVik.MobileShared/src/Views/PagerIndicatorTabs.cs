/*
 * Draws a row of tab labels, one per page in TabChildren, and tracks which page is selected. Each
 * change to TabChildren clears the grid and rebuilds every label in TabChildren order, one per
 * column of the single 50-unit row, so a label's column equals its page's index. Tapping a label
 * writes that page into SelectedItem. Each SelectedItem change, whether from a tap or from a
 * binding, dims all labels and brightens the one at the selected page's index.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using MineVik.MobileShared.Resources;

using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	public class PagerIndicatorTabs : Grid
	{
		private readonly ObservableCollection<CarouselPage> children;

		public ObservableCollection<CarouselPage> TabChildren
		{
			get
			{
				return children;
			}
		}

		/// <summary>
		/// The default value is null and the binding is two-way; the change callback restyles the
		/// labels whenever the value changes.
		/// </summary>
		public static BindableProperty SelectedItemProperty =
			BindableProperty.Create<PagerIndicatorTabs, object>(
				pi => pi.SelectedItem,
				null, BindingMode.TwoWay,
				null,
				(bindable, oldValue, newValue) => ((PagerIndicatorTabs)bindable).SelectedItemChanged());

		public PagerIndicatorTabs()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.CenterAndExpand;

			BackgroundColor = Color.FromHex(Colors.primary);

			RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

			children = new ObservableCollection<CarouselPage>();
			children.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// The currently selected item
		/// </summary>
		/// <value>The selected item.</value>
		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		private void CreateTabs()
		{
			if (Children != null && Children.Count > 0) {
				Children.Clear();
			}

			foreach (CarouselPage page in TabChildren) {
				// This is read before the label is added, so it is both the grid column and the
				// page's position in TabChildren. The lambda captures this per-iteration copy: the
				// third page gets index 2 and column 2, and its tap selects TabChildren[2].
				int index = Children.Count;

				Label tabItem = new Label() {
					Text = page.Title.ToUpper(),
					FontSize = 16,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					Margin = new Thickness(7)
				};

				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Command = new Command(() => { SelectedItem = TabChildren[index]; });
				tabItem.GestureRecognizers.Add(tapGestureRecognizer);

				Children.Add(
					tabItem,
					index,
					0
				);
			}
		}

		/// <summary>
		/// This method is called when the component's SelectedItem is changed
		/// </summary>
		private void SelectedItemChanged()
		{
			try {
				// This is -1 when the selected item is null or not in TabChildren, and then every
				// tab is left dimmed.
				int page = TabChildren.IndexOf((CarouselPage)SelectedItem);

				// get children
				List<Label> child_views = Children.Cast<Label>().ToList();
				foreach (Label view in child_views)
				{
					UnselectTab(view);
				}

				if (page > -1 && child_views.Count > 0)
				{
					SelectTab(child_views[page]);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deactivates a given tab
		/// </summary>
		private static void UnselectTab(Label tab)
		{
			tab.Opacity = 0.5;
		}

		/// <summary>
		/// Activates a given tab
		/// </summary>
		private static void SelectTab(Label tab)
		{
			tab.Opacity = 1;
		}

		/// <summary>
		/// Handles the underlying collection's INotifyCollectionChanged
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
					if (e.NewItems == null) {
						break;
					}

					foreach (CarouselPage page in e.NewItems) {
						if (TabChildren.Count == 0)
						{
							break;
						}

						// Fresh labels are built at full opacity, so the selection styling is
						// reapplied right after each rebuild.
						CreateTabs();
						SelectedItemChanged();
					}
					break;
				case NotifyCollectionChangedAction.Remove: 
					{
						if (TabChildren.Count == 0)
						{
							break;
						}

						CreateTabs();
					}
					break;
			}
		}

	}
}
