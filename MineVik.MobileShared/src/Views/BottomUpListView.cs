/*
 * A ListView subclass with four parameterless events, a public method to raise each one, and a
 * settable ScrolledToBottom flag that the class itself never reads or changes.
 */
using Xamarin.Forms;
using System;

namespace MineVik.MobileShared.Views
{
	public class BottomUpListView : ListView
	{
        public bool ScrolledToBottom { get; set; }

        public BottomUpListView()
        {
            
        }

        public event EventHandler<EventArgs> ScrollToBottom;
        public event EventHandler<EventArgs> ScrolledUp;
        public event EventHandler<EventArgs> ScrolledDown;
        public event EventHandler<EventArgs> Redraw;

        /// <summary>
        /// Each raise method checks for subscribers first, so calling it when no handler is
        /// attached does nothing instead of throwing.
        /// </summary>
        public void RedrawList()
        {
            if (Redraw != null)
                Redraw(this, EventArgs.Empty);
        }

        public void OnScrolledUp()
        {
            if (ScrolledUp != null)
                ScrolledUp(this, EventArgs.Empty);
        }

        public void OnScrolledDown()
        {
            if (ScrolledDown != null)
                ScrolledDown(this, EventArgs.Empty);
        }

        public void OnScrollToBottom()
        {
            if (ScrollToBottom != null)
                ScrollToBottom(this, EventArgs.Empty);
        }
    }
}
