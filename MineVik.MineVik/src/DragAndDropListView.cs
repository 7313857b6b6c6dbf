/*
 * A ListView that exposes ItemMoved, raised with empty arguments whenever ItemDropped is called,
 * so subscribers must read the new order from the bound data.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DragAndDropListView : ListView
    {
        public event EventHandler<EventArgs> ItemMoved;

        public DragAndDropListView () : base ()
        {
        }

        public DragAndDropListView (ListViewCachingStrategy strategy) : base (strategy)
        {
        }

        public void ItemDropped ()
        {
            OnItemMoved ();
        }

        private void OnItemMoved ()
        {
            // The null check lets a drop happen with no subscribers without throwing.
            if (ItemMoved != null) {
                ItemMoved (this, EventArgs.Empty);
            }
        }
    }
}
