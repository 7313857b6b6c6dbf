/*
 * A chat list that binds to a SecureMessageViewModel's Messages and keeps the scroll position
 * steady as pages load. Each time the binding context changes, it moves its subscriptions to the
 * new model's load events. Before a page is inserted, it records the message count and the first
 * visible index. After the insert, it uses them to scroll so the message that was at the top stays
 * there. After the initial load it scrolls to the last message. Visible indices and past-bottom
 * checks come from delegates assigned from outside.
 */
using MineVik.MineVik.ViewModels;
using System;
using System.Linq;
using MineVik.MobileShared.SecureMessage;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChatStream : ListView
    {
        /// <summary>
        /// The view model currently subscribed to, kept so its handlers can be detached when the
        /// binding context changes.
        /// </summary>
        private SecureMessageViewModel _chatStream;

        /// <summary>
        /// First visible index captured before a page insert; null when nothing was captured or a
        /// scroll has already used it.
        /// </summary>
        private int? _topmostItemIndex;
        /// <summary>
        /// Message count captured before a page insert, compared with the count afterwards to find
        /// how many messages were added.
        /// </summary>
        private int? _previousCount;

        public event EventHandler ScrollPastBottom;

        public ChatStream()
        {
            Setup();
        }

        public ChatStream(ListViewCachingStrategy recycleElement) : base(recycleElement)
        {
            Setup();
        }

        /// <summary>
        /// Assign a function to get the first visible item index
        /// </summary>
        public Func<int?> GetFirstVisibleItemIndex { get; set; }
        
        /// <summary>
        /// Assign a function to get the last visible item index
        /// </summary>
        public Func<int?> GetLastVisibleItemIndex { get; set; }

        /// <summary>
        /// Returns true when the list is scrolled beyond its last item. It is checked on iOS on each
        /// Scrolled event, and by the Android renderer on each touch scroll.
        /// </summary>
        public Func<bool?> ScrolledPastBottom { get; set; }

        //---------------------------------------------------------------------------------------------

        private void Setup()
        {
            Footer = string.Empty;
            HasUnevenRows = true;
            SelectionMode = ListViewSelectionMode.None;
            SeparatorVisibility = SeparatorVisibility.None;

            // Only iOS hooks Scrolled here; on other platforms OnScrollPastBottom has to be called
            // from outside, as the ScrolledPastBottom summary describes.
            if (Device.RuntimePlatform == "iOS")
            {
                Scrolled += (s, e) =>
                {
                    // A null delegate or a null result counts as not past the bottom.
                    if (ScrolledPastBottom?.Invoke() == true)
                    {
                        OnScrollPastBottom();
                    }
                };
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var chatStream = BindingContext as SecureMessageViewModel;

            // Detach from the previous model whenever the context changes, including to null, so
            // it no longer drives this list.
            if (chatStream != _chatStream && _chatStream != null)
            {
                _chatStream.DidInsertNextPage -= ChatStreamOnDidInsertNextPage;
                _chatStream.DidCompleteInitialLoad -= ChatStreamOnDidCompleteInitialLoad;
                _chatStream.WillInsertNextPage -= ChatStreamOnWillInsertItems;
            }

            if (chatStream != null && _chatStream != chatStream)
            {
                _chatStream = chatStream;
                ItemsSource = _chatStream.Messages;
                _chatStream.DidInsertNextPage += ChatStreamOnDidInsertNextPage;
                _chatStream.DidCompleteInitialLoad += ChatStreamOnDidCompleteInitialLoad;
                _chatStream.WillInsertNextPage += ChatStreamOnWillInsertItems;
            }
        }

        private void ChatStreamOnWillInsertItems(object sender, EventArgs eventArgs)
        {
            // Runs before the items are added, so the count and index describe the old list.
            _previousCount = _chatStream?.Messages?.Count;
            _topmostItemIndex = GetFirstVisibleItemIndex?.Invoke();
        }

        private void ChatStreamOnDidCompleteInitialLoad(object sender, EventArgs eventArgs)
        {
            var lastItem = _chatStream?.Messages?.LastOrDefault();
            ScrollToMessage(lastItem, ScrollToPosition.End);
        }

        private void ChatStreamOnDidInsertNextPage(object sender, EventArgs eventArgs)
        {
            // Marshalled to the main thread, like the scroll itself, so the UI property is set
            // there whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() =>
                   {
                       IsRefreshing = false;
                   });

            // With no captured index, the top of the list is assumed.
            _topmostItemIndex = _topmostItemIndex ?? 0;
            var newCount = _chatStream.Messages?.Count() ?? 0;
            var previousCount = _previousCount ?? 0;

            if (newCount == previousCount)
                return;

            // Example: 20 messages with index 3 topmost, then 40 messages; 20 were added, so
            // element 23 is scrolled to the start, keeping the same message on top when the page
            // went in ahead of it.
            var itemCount = newCount - previousCount;
            var newPosition = itemCount + _topmostItemIndex;

            var newVisibleMessages = _chatStream.Messages.ElementAt(newPosition.Value);

            ScrollToMessage(newVisibleMessages, ScrollToPosition.Start);
        }

        //---------------------------------------------------------------------------------------------

        private void ScrollToMessage(SecureMessageItem message, ScrollToPosition position, bool animated = false)
        {
            if (message != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ScrollTo(message, position, animated);
                });
            }

            // Cleared even when no scroll happens, so a stale index is never reused; a later
            // insert falls back to 0 unless WillInsertNextPage records a new index.
            _topmostItemIndex = null;
        }

        //---------------------------------------------------------------------------------------------

        public void OnScrollPastBottom()
        {
            ScrollPastBottom?.Invoke(this, EventArgs.Empty);
        }
    }
}
