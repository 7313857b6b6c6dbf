/*
 * Mirrors an observable collection of views into the carousel's Children: adding a view to
 * PageChildren adds it to Children, and removing one removes it. Only Add and Remove are mirrored.
 * Other actions such as Replace, Move or Reset are only logged and leave Children unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class PageCarouselLayout : CarouselLayout
    {
        readonly ObservableCollection<ContentView> children;

        public ObservableCollection<ContentView> PageChildren { get { return this.children; } }

        public PageCarouselLayout()
        {
            // The carousel fills and expands in both directions within its parent.
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            this.children = new ObservableCollection<ContentView>();
            // Subscribed in the constructor, so every change made to PageChildren after
            // construction is forwarded.
            this.children.CollectionChanged += OnCollectionChanged;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Each new view is appended to Children, whatever index it took in
                        // PageChildren.
                        foreach (ContentView newView in e.NewItems)
                        {
                            this.Children.Add(newView);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ContentView oldView in e.OldItems)
                    {
                        // Views are removed from Children by reference.
                        this.Children.Remove(oldView);
                    }
                    break;

                default:
                    Debug.WriteLine("Action Not implemented {0}", e.Action);
                    break;
            }
        }
    }
}
