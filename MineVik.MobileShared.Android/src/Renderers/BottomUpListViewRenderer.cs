/*
 * Renders BottomUpListView as a native list stacked from the bottom and reports scrolling back to
 * the Forms view. The renderer subscribes to the view's ScrollToBottom and Redraw events and
 * attaches an OnScrollListener. That listener updates ScrolledToBottom on every scroll callback.
 * After each scroll-state change to touch scrolling, it compares the first visible item and the
 * top child's offset with their previous values to call OnScrolledDown or OnScrolledUp.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AbsListView = Android.Widget.AbsListView;

[assembly: ExportRenderer(typeof(BottomUpListView), typeof(BottomUpListViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    /// <summary>
    /// Keeps the last first-visible index, the last top offset of the first child, and the latest
    /// scroll state between callbacks.
    /// </summary>
    public class OnScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        private int lastVisibleItem;
        private int lastY;

        private readonly BottomUpListView bottom_list_view;

        public OnScrollListener(BottomUpListView list_view)
        {
            bottom_list_view = list_view;
        }

        ScrollState state;
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // With firstVisibleItem 3 and visibleItemCount 5, lastInScreen is 8; with
            // totalItemCount 8 the list counts as scrolled to the bottom.
            int lastInScreen = firstVisibleItem + visibleItemCount;
            // An empty list (total 0) is never reported as at the bottom.
            if (lastInScreen >= totalItemCount && totalItemCount > 0)
            {                
                bottom_list_view.ScrolledToBottom = true;
            }
            else
            {
                bottom_list_view.ScrolledToBottom = false;
            }
            // Direction is only judged on the first scroll callback after the state turns to
            // TouchScroll, because state is reset to Idle below; fling and later callbacks are
            // ignored until the next state change.
            if (state == ScrollState.TouchScroll)
            {
                var top_item_position = 0;
                if (view.GetChildAt(0) != null)
                {
                    top_item_position = view.GetChildAt(0).Top;
                }
                // Moving to a later first item means the content moved down the list; if the first
                // item is unchanged, the top offset decides, and a smaller offset than last time
                // also counts as down.
                if (firstVisibleItem > lastVisibleItem)
                {
                    bottom_list_view.OnScrolledDown();
                }
                else if (firstVisibleItem < lastVisibleItem)
                {   
                    bottom_list_view.OnScrolledUp();
                }
                else if (top_item_position < lastY)
                {
                    bottom_list_view.OnScrolledDown();
                }
                else if (top_item_position > lastY)
                {
                    bottom_list_view.OnScrolledUp();
                }
                // Stores this position as the baseline for the next comparison; an equal index and
                // offset raise neither event.
                lastVisibleItem = firstVisibleItem;
                lastY = top_item_position;
                state = ScrollState.Idle;
            }
        }

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            state = scrollState;
        }
    }

    /// <summary>
    /// Holds the Forms view and its native list so the event handlers can act on them after setup.
    /// </summary>
    public class BottomUpListViewRenderer : ListViewRenderer
    {
        private BottomUpListView bottom_list_view;
        
        private global::Android.Widget.ListView list_view;
        
        // OnElementChanged is called when the Element is changed
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Detaches from the stored view before a new one is taken, so the old view no
                // longer drives this renderer.
                bottom_list_view.ScrollToBottom -= ScrollToBottom;
                bottom_list_view.Redraw -= RedrawList;
            }

            if (e.NewElement != null)
            {
                // The as-cast yields null for a plain ListView, so this renderer expects a
                // BottomUpListView.
                bottom_list_view = e.NewElement as BottomUpListView;

                bottom_list_view.ScrollToBottom += ScrollToBottom;
                bottom_list_view.Redraw += RedrawList;

                list_view = Control;

                list_view.SetDrawSelectorOnTop(true);

                // Stacking from the bottom keeps items anchored to the lower edge, which matches
                // the bottom-up layout the scroll listener reports on.
                list_view.StackFromBottom = true;

                list_view.SetOnScrollListener(new OnScrollListener(bottom_list_view));
            }
        }

        private void ScrollToBottom(object sender, EventArgs e)
        {
            // Posting defers the selection until queued UI work such as pending layout has run;
            // the last index is Count - 1, so 10 items select index 9.
            var adapter = list_view.Adapter;
            //scroll the list view to bottom
            list_view.Post(new Runnable(() => list_view.SetSelection(adapter.Count - 1)));
        }

        private void RedrawList(object sender, EventArgs e)
        {
            // Asks the native list to measure and lay out again when the Forms view raises Redraw.
            list_view.RequestLayout();
        }
    }
}
