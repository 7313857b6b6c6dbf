/*
 * Shows each item of a bindable collection as a view made from a template, placed in a wrapping
 * layout inside a scroll view. Setting ItemsSource moves the collection-change subscription from
 * the old source to the new one and rebuilds. After that, changes to an observable source trigger
 * a rebuild on the main thread. Every rebuild clears all views and creates one per item, each with
 * a tap recognizer that raises the constructor's handler.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Scrolling wrap grid that builds one view per item from ItemTemplate (a template selector
    /// works too); a tap on a view calls the handler given to the constructor with the item as
    /// the tap parameter.
    /// </summary>
    public class ItemGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemGrid), null,
            propertyChanged: (b, o, n) => ((ItemGrid)b).SourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        readonly WrapLayout layout = new WrapLayout { Spacing = 10 };
        readonly EventHandler tapped;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// This property is not bindable and does not trigger a rebuild, so it should be set before
        /// ItemsSource gives the first rebuild something to build.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public ItemGrid(EventHandler tapped)
        {
            this.tapped = tapped;
            Content = new ScrollView { Content = layout, VerticalOptions = LayoutOptions.FillAndExpand };
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        void SourceChanged(INotifyCollectionChanged old_source, INotifyCollectionChanged new_source)
        {
            if (old_source != null)
                old_source.CollectionChanged -= CollectionChanged;
            if (new_source != null)
                new_source.CollectionChanged += CollectionChanged;
            Rebuild();
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Posting to the main thread lets a change raised from any thread safely rebuild the
            // layout.
            Device.BeginInvokeOnMainThread(Rebuild);
        }

        void Rebuild()
        {
            // Clearing comes first, so a null source or missing template leaves the grid empty
            // rather than showing old views.
            layout.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                // A selector picks a template for each item; otherwise the one template serves all
                // items.
                var template = ItemTemplate is DataTemplateSelector ? ((DataTemplateSelector)ItemTemplate).SelectTemplate(item, this) : ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                var tap = new TapGestureRecognizer { CommandParameter = item };
                tap.Tapped += tapped;
                view.GestureRecognizers.Add(tap);
                layout.Children.Add(view);
            }
        }
    }
}
