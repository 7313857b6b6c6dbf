namespace MineVik.Utilitys
{
  /// <summary>
  /// The key/value pair for collections
  /// </summary>
  public class KeyValue<T,U>
  {
    // Members
    T key;
    U value;

    /// <summary>
    /// Construct a key value item
    /// </summary>
    public KeyValue(T key, U value)
    {
      this.key = key;
      this.value = value;
    }

    /// <summary>
    /// Gets or sets the item key should only be used for look ups
    /// </summary>
    public T Key
    {
      // Key and Value are both settable, so a pair held in a keyed collection can have its Key
      // changed after lookup.
      get { return key; }
      set { key = value; }
    }

		/// <summary>
		/// Gets or sets the value for this key
		/// </summary>
    public U Value
    {
      get { return value; }
      set { this.value = value;}
    }
  }

}
