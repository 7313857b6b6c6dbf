using System.Collections.Generic;

namespace MineVik.Utilitys
{
  /// <summary>
  /// IndexedDictionary indexes the key dictionary list to so that a dictionary-like list can
  /// be indexed by ordenal the and elements iterated much like a regular list rather than a
  /// dictionary. This class also supports range fetching so that subsets of the list can be
  /// extracted with a new indexed list from an existing one
  /// </summary>
  /// <typeparam name="T">Index Key</typeparam>
  /// <typeparam name="U">Associated Value</typeparam>
  public class IndexedDictionary<T,U> :  List<KeyValue<T,U>>
  {
    /// <summary>
    /// Default constructor
    /// </summary>
    public IndexedDictionary() { }

    /// <summary>
    /// Adds a value to the indexed dictionary
    /// </summary>
    /// <param name="key">Key to add</param>
    /// <param name="value">Value to add</param>
    public void Add(T key, U value)
    {      
      this.Add(new KeyValue<T,U>(key, value));
    }

    /// <summary>
    /// The last item with the given key, or null when there is none
    /// </summary>
    /// <param name="key">Key to find</param>
    public KeyValue<T,U> this[T key]
    {
      get
      {
        for (int i = Count - 1; i >= 0; i--)
          if (this[i].Key.Equals(key))
            return this[i];
        return null;
      }
    }

    /// <summary>
    /// Whether an item has the given key
    /// </summary>
    /// <param name="key">Key to find</param>
    public bool Contains(T key)
    {
      return this.Exists(obj => obj.Key.Equals(key));
    }

    /// <summary>
    /// Removes an item from the indexed dictionary
    /// </summary>
    /// <param name="key">Key to remove</param>
    public void Remove(T key)
    {
      this.RemoveAll(obj => obj.Key.Equals(key));
    }

    /// <summary>
    /// Returns a range of items by starting index and count
    /// </summary>
    /// <param name="index">Starting index</param>
    /// <param name="count">Number of items to return</param>
    /// <returns>New indexed dictionary of the specified range of items</returns>
    public IndexedDictionary<T,U> GetRange(int index, int count)
    {
      IndexedDictionary<T,U> ret = new IndexedDictionary<T,U>();

      // Validate our bounds
      if (index > Count)
        return ret;

      // Iterate the items in this list and return a new list range
      for (int i = index; (i < Count) && (i < index + count); i++)
        ret.Add(this[i]);

      return ret;
    }


    /// <summary>
    /// Search through the list for the given key and return the last
    /// matching key in the list
    /// </summary>
    /// <param name="key">Key to find</param>
    /// <returns>Last match for key or null if no match</returns>
    public U FindLast(T key)
    {
      // Iterate from end to start for items
      for (int i = Count - 1;i >= 0; i--)
      {
        // If we have a match return the value
        if (this[i].Key.Equals(key))
          return this[i].Value;
      }

      // Could not find a match
      return default(U);
    }

  }
}
