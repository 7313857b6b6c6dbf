/*
 * Shows a strip of tabs above a carousel of pages and keeps both pointed at one current page. The
 * tabs and the carousel each bind their SelectedItem two-way to CurrentPage on this view, so a tap
 * on a tab or a swipe in the carousel updates CurrentPage, and its change notice moves the other
 * control. Pages reach the view through Children, and the add handler copies them into both
 * controls' own collections.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using System.Collections.Specialized;

namespace MineVik.MobileShared.Views
{
	public class PageTabbedLayout : ContentView, INotifyPropertyChanged
	{
		private PagerIndicatorTabs tabs;
		private PageCarouselLayout carousel_layout;
		private ContentView current_page;

		/// <summary>
		/// The items to appear on the page's children collection
		/// </summary>
		private readonly ObservableCollection<CarouselPage> children;

		/// <summary>
		/// The component's children
		/// </summary>
		public ObservableCollection<CarouselPage> Children
		{
			get
			{
				return children;
			}
		}

		/// <summary>
		/// Get or set the current page
		/// </summary>
		/// <value>The current page.</value>
		public ContentView CurrentPage
		{
			get
			{
				return current_page;
			}
			set
			{
				if (current_page != value)
				{
					current_page = value;
					// Raising the notice is what makes the two-way bindings of the tabs and the
					// carousel pick up the new page; the equality check keeps a set to the same
					// page from echoing back through them.
					OnPropertyChanged("CurrentPage");
				}
			}
		}

		public PageTabbedLayout()
		{
			children = new ObservableCollection<CarouselPage>();
			children.CollectionChanged += OnCollectionChanged;

			tabs = new PagerIndicatorTabs();
			// The BindingContext is this view, so the "CurrentPage" path resolves against its
			// CurrentPage property.
			tabs.BindingContext = this;
			tabs.SetBinding(
				PagerIndicatorTabs.SelectedItemProperty,
				"CurrentPage",
				BindingMode.TwoWay,
				null,
				null
			);
			tabs.HeightRequest = 50;
			tabs.VerticalOptions = LayoutOptions.Start;

			carousel_layout = new PageCarouselLayout();
			carousel_layout.BindingContext = this;
			carousel_layout.SetBinding(
				CarouselLayout.SelectedItemProperty,
				"CurrentPage",
				BindingMode.TwoWay,
				null,
				null
			);

			Content = new StackLayout {
				Padding = 0,
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					tabs,
					carousel_layout
				}
			};

		}

		/// <summary>
		/// Handles the underlying collection's INotifyCollectionChanged
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems != null)
				{
					tabs.TabChildren.Add((CarouselPage)e.NewItems[0]);
					carousel_layout.PageChildren.Add((CarouselPage)e.NewItems[0]);

					// The first page added becomes current, so the view starts with a selected tab
					// and page; later additions leave the selection alone.
					if (CurrentPage == null)
					{
						CurrentPage = (ContentView)e.NewItems[0];
					}
				}
			}
		}


		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Implementation of INotifyPropertyChanged
	}
}
