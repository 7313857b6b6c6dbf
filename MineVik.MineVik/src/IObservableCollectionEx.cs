/*
 * Non-generic observable list that adds inserting an item at an index and moving an item between
 * indexes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;


namespace MineVik.MineVik
{
    public interface IObservableCollectionEx : INotifyCollectionChanged, INotifyPropertyChanged, IList, ICollection, IEnumerable
    {
        void Add(int index, object item);
        void Move(int oldIndex, int newIndex);
    }
}
