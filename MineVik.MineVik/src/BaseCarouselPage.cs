/*
 * Presents a set of ContentView children as a swipeable carousel inside the inherited
 * ActivityIndicator, which becomes the page content. Callers edit the Children collection, and its
 * CollectionChanged handler copies each add and removal into the CarouselLayout. CurrentPage reads
 * and sets the layout's SelectedItem. CarouselChildPage raises DisableSwipe and EnableSwipe
 * events, which a listener can route to the page's swipe methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MineVik.Data;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class BaseCarouselPage : BaseContentPage
    {
        CarouselLayout carousel_layout;
        public ContentView CurrentPage
        {
            // If the selected item is not a ContentView, this cast throws InvalidCastException.
            get { return (ContentView)carousel_layout.SelectedItem; }
            set
            {
                carousel_layout.SelectedItem = value;
            }
        }
        public ObservableCollection<ContentView> Children { get; protected set; }
        public BaseCarouselPage() : base()
        {
            Children = new ObservableCollection<ContentView>();
            // The handler is attached before any child exists, so every later add or removal
            // reaches the layout.
            Children.CollectionChanged += OnCollectionChanged;
            carousel_layout = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            ActivityIndicator.Content = carousel_layout;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = ActivityIndicator;
        }
        public void DisableCarouselSwipe()
        {
            carousel_layout.DisableSwipe = true;
        }
            public void EnableCarouselSwipe()
        {
            carousel_layout.DisableSwipe = false;
        }
        /// <summary>
        /// Only Add and Remove are mirrored. Replace, Move and Reset, such as from
        /// Children.Clear(), leave the layout's children unchanged.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (ContentView item in e.NewItems)
                    {
                        carousel_layout.Children.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // ObservableCollection fills OldItems on Remove, so no null check is made here.
                foreach (ContentView item in e.OldItems)
                {
                    carousel_layout.Children.Remove(item);
                }
            }
        }

    }
    public class CarouselChildPage : ContentView
    {
        public string Title { get; set; }
        public event EventHandler<EventArgs> DisableSwipe;
        public event EventHandler<EventArgs> EnableSwipe;
        public CarouselChildPage() : base()
        {
            // Placeholder title that stays until a caller sets Title.
            this.Title = "Need Title";
            this.VerticalOptions = LayoutOptions.FillAndExpand;
        }
        public void OnDisableSwipe()
        {
            // With no subscribers the event is null, and the call is skipped.
            if (DisableSwipe != null)
            {
                DisableSwipe(this, EventArgs.Empty);
            }
        }
        public void OnEnableSwipe()
        {
            if (EnableSwipe != null)
            {
                EnableSwipe(this, EventArgs.Empty);
            }
        }
    }
}
