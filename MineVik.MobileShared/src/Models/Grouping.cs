using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// One group of a grouped ListView: the items under the header Key.
	/// </summary>
	public class Grouping<K, T> : ObservableCollection<T>
	{
		public K Key { get; private set; }

		public Grouping(K key, IEnumerable<T> items) : base(items)
		{
			Key = key;
		}
	}
}
