/*
 * An ObservableCollection that can insert at an index from an untyped item and can move items
 * through IObservableCollectionEx.
 */
using System;
using System.Collections.ObjectModel;

namespace MineVik.MineVik
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>, IObservableCollectionEx
    {
        public void Add (int index, object item)
        {
            // A read-only backing list raises NotSupportedException before anything is inserted.
            if (Items.IsReadOnly) {
                throw new NotSupportedException ("NotSupported_ReadOnlyCollection");
            }
            // The item is cast to T, so a value of another type fails here.
            InsertItem (index, (T)item);
        }

        void IObservableCollectionEx.Move (int oldIndex, int newIndex)
        {
            Move (oldIndex, newIndex);
        }
    }
}
