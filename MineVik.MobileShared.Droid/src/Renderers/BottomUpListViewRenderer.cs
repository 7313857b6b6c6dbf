/*
 * Android list renderer for BottomUpListView that stacks items from the bottom of the list.
 * Through two events, the shared element can ask the native list to scroll to its last item or to
 * lay itself out again. On every element change the handlers move from the old element to the new
 * one, and the new element is handed to the scroll listener.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using c = MineVik.MobileShared.Views;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BottomUpListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// Cached so the handlers can be detached when the element is replaced.
        /// </summary>
        c.BottomUpListView bottom_list_view;
        ListView list_view;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // The cached field still points to the old element here, because it is only
                // reassigned further down.
                bottom_list_view.ScrollToBottom -= ScrollToBottom;
                bottom_list_view.Redraw -= RedrawList;
            }

            if (e.NewElement != null)
            {
                this.bottom_list_view = e.NewElement as c.BottomUpListView;
                bottom_list_view.ScrollToBottom += ScrollToBottom;
                bottom_list_view.Redraw += RedrawList;

                //
                // Unable to define the below values through xaml. Anyway, this is a platform dependent
                // layout.
                //
                this.list_view = this.Control;
                // Draws the selector on top of items; stacking from the bottom makes a short list
                // sit at the bottom of the view.
                this.list_view.SetDrawSelectorOnTop(true);
                this.list_view.StackFromBottom = true;
                this.list_view.SetOnScrollListener(new OnScrollListener(bottom_list_view));
            }
        }

        void ScrollToBottom(object sender, System.EventArgs e)
        {
            IListAdapter listAdapter = this.list_view.Adapter;
            // The adapter is read now, but the selection is posted so it runs after pending
            // layout. For example, with 5 items this selects index 4, the last row.
            this.list_view.Post(new Java.Lang.Runnable(()=> { list_view.SetSelection(listAdapter.Count - 1); }));
        }

        void RedrawList(object sender, System.EventArgs e)
        {
            // Asks Android for a fresh measure and layout pass, so the list redraws without any
            // scroll change.
            this.list_view.RequestLayout();
        }
    }
}
