/*
 * Reports the scroll position and direction of a native list to a BottomUpListView. Every scroll
 * event updates ScrolledToBottom. During a touch scroll, it compares the first visible index and
 * the first child's top offset with the last ones seen, then calls OnScrolledDown or OnScrolledUp.
 * OnScrollStateChanged records the state that OnScroll reads.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Java.Interop;
using Java.Lang;
using MineVik.MobileShared.Views;
using static Android.Widget.AbsListView;


namespace MineVik.MobileShared.Droid.Renderers
{
    public class OnScrollListener : Java.Lang.Object, IOnScrollListener
    {
        int lastVisibleItem;
        int lastY = 0;
        BottomUpListView bottom_list_view;
        ScrollState state;
    
        public OnScrollListener(BottomUpListView list_view)
        {
            bottom_list_view = list_view;
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // The bottom is reached when the index past the last visible row reaches the total:
            // first 5 plus visible 5 against total 10 gives 10 >= 10. An empty list never counts
            // as at the bottom.
            int lastVisibleItemCalc = firstVisibleItem + visibleItemCount;
            int totalItemCountCalc = totalItemCount;

            if(lastVisibleItemCalc >= totalItemCountCalc && totalItemCount > 0)
            {
                bottom_list_view.ScrolledToBottom = true;
            }
            else
            {
                bottom_list_view.ScrolledToBottom = false;
            }

            if (state == ScrollState.TouchScroll)
            {
                int top = 0;
                if(view.GetChildAt(0) != null)
                {
                    top = view.GetChildAt(0).Top;
                }

                // A larger first index means the content moved up, reported as scrolled down. With
                // the same first row, a smaller top offset also means down, and a larger one means
                // up.
                if (firstVisibleItem > lastVisibleItem)
                    bottom_list_view.OnScrolledDown();
                else if (firstVisibleItem < lastVisibleItem)
                    bottom_list_view.OnScrolledUp();
                else if (top < lastY)
                    bottom_list_view.OnScrolledDown();
                else if (top > lastY)
                    bottom_list_view.OnScrolledUp();

                lastVisibleItem = firstVisibleItem;
                lastY = top;
                // The state drops to Idle after one comparison, so direction is reported at most
                // once until OnScrollStateChanged sets TouchScroll again.
                state = ScrollState.Idle;
            }    
		}

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            state = scrollState;
        }   
    }
}
