// Stand-in for CarouselView.FormsPlugin (Forms side): CarouselViewControl and PositionSelectedEventArgs.
// One view per item of ItemsSource is made from ItemTemplate (or the DataTemplateSelector it is) and
// parented to the control; only the view at Position is visible and laid out over the whole control.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).BuildItems());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged());

        /// <summary>
        /// This stub stores AnimateTransition but never reads it; the plugin uses it to animate the
        /// move to a new Position.
        /// </summary>
        public static readonly BindableProperty AnimateTransitionProperty =
            BindableProperty.Create(nameof(AnimateTransition), typeof(bool), typeof(CarouselViewControl), true);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool AnimateTransition
        {
            get { return (bool)GetValue(AnimateTransitionProperty); }
            set { SetValue(AnimateTransitionProperty, value); }
        }

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        void OnItemsSourceChanged(INotifyCollectionChanged old_items, INotifyCollectionChanged new_items)
        {
            if (old_items != null)
                old_items.CollectionChanged -= OnCollectionChanged;
            if (new_items != null)
                new_items.CollectionChanged += OnCollectionChanged;
            BuildItems();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added items get their own views; any other change rebuilds them all.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && ItemTemplate != null)
            {
                int index = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                    Children.Insert(index++, CreateView(item));
                ShowPosition();
            }
            else
                BuildItems();
        }

        View CreateView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            return view;
        }

        void BuildItems()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
                Children.Add(CreateView(item));
            ShowPosition();
        }

        void OnPositionChanged()
        {
            ShowPosition();
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = Position });
        }

        void ShowPosition()
        {
            for (int i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == Position;
        }

        /// <summary>
        /// Only the item at Position is laid out, over the whole control; this stub has no swiping,
        /// so unlike the plugin the user cannot drag between items.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
            {
                if (child.IsVisible)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
            }
        }
    }
}
