using Android.Content;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.ChatStream), typeof(MineVik.MineVik.Droid.Renderers.ChatStreamRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
    /// <summary>
    /// Tells the chat list which rows are on screen and, when a finger scrolls it to its newest
    /// message, that it was scrolled past the bottom (the chat then fetches the latest messages).
    /// </summary>
    public class ChatStreamRenderer : ListViewRenderer, AbsListView.IOnScrollListener
    {
        private int _first_visible;
        private int _visible_count;
        private int _total_count;
        private ScrollState _state;

        public ChatStreamRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var chat = (ChatStream)e.NewElement;
                chat.GetFirstVisibleItemIndex = () => _first_visible;
                chat.GetLastVisibleItemIndex = () => _first_visible + _visible_count - 1;
                // The last row on screen is the last of the list, e.g. 7 plus 3 visible of 10.
                chat.ScrolledPastBottom = () => _total_count > 0 && _first_visible + _visible_count >= _total_count;

                Control.SetOnScrollListener(this);
            }
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            _first_visible = firstVisibleItem;
            _visible_count = visibleItemCount;
            _total_count = totalItemCount;

            // Only a scroll by the finger counts as pulling the list, not one made by the code.
            var chat = (ChatStream)Element;
            if (_state == ScrollState.TouchScroll && chat.ScrolledPastBottom?.Invoke() == true)
            {
                chat.OnScrollPastBottom();
            }
        }

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            _state = scrollState;
        }
    }
}
