using System.Text;
using System;
using System.Linq;

namespace MineVik.Utility
{

  /// <summary>
  /// Port of HttpUtility for Portable Class Library
  /// </summary>
  public sealed class HttpUtility
  {
    /// <summary>
    /// Parse query string into key/value collection
    /// </summary>
    /// <param name="query">Query string</param>
    /// <returns>HTTP value collection</returns>
    public static HttpValueCollection ParseQueryString(string query)
    {
      // A null query throws. Only one leading '?' is removed, and values are always URL-decoded.
      if (query == null)
      {
        throw new ArgumentNullException("query");
      }

      if (query.Length > 0 && query[0] == '?')
      {
        query = query.Substring(1);
      }

      return new HttpValueCollection(query, true);
    }

    /// <summary>
    /// Converts an HTML-encoded string into a decoded string.
    /// </summary>
    /// <param name="html">The string to decode. </param>
    /// <returns>The decoded text.</returns>
    public static string HtmlDecode(string html)
    {
      return System.Net.WebUtility.HtmlDecode(html);
    }
  }

  /// <summary>
  /// A single key/value pair held by an HttpValueCollection.
  /// </summary>
  public sealed class HttpValue
  {
    public HttpValue()
    {
    }
    public HttpValue(string key, string value)
    {
      Key = key;
      Value = value;
    }

    public string Key { get; set; }
    public string Value { get; set; }
  }

  /// <summary>
  /// Simlates .NET NameValueCollection in a Portable Class Library.
  /// This is an ordered list of key value pairs that retains
  /// key/value pairs in the order they are set rather than using a hash table.
  /// </summary>
  public class HttpValueCollection : System.Collections.ObjectModel.Collection<HttpValue>
  {
    public HttpValueCollection()
    {
    }

    /// <summary>
    /// Parses a Query String into this instance of
    /// the HttpValueCollection of it's query 
    /// </summary>
    /// <param name="query"></param>
    public HttpValueCollection(string query)
      : this(query, true)
    {
    }

    /// <summary>
    /// Parses a Query String into this instance of
    /// the HttpValueCollection of it's query Name values.
    /// </summary>
    /// <param name="query">Query string of form var=val&var2=val2 without the leading ?.</param>
    /// <param name="urlencoded">Determines whether keys and values are Url decoded</param>
    public HttpValueCollection(string query, bool urlencoded)
    {
      if (!string.IsNullOrEmpty(query))
        FillFromString(query, urlencoded);
    }

    public string this[string key]
    {
      get
      {
        // Keys match ignoring case, and only the first match is read or written. A missing key
        // makes First throw InvalidOperationException, and the setter never adds a new entry.
        return Items.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
      }
      set
      {
        Items.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value = value;
      }
    }

    public void Add(string key, string value)
    {
      // Appends even when the key exists, so duplicates are kept in insertion order.
      Items.Add(new HttpValue(key, value));
    }

    public bool ContainsKey(string key)
    {
      return Items.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public string[] GetValues(string key)
    {
      return Items.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase))
                                               .Select(x => x.Value).ToArray();
    }

    public void Remove(string key)
    {
      // ToList takes a snapshot first, so Items is not changed while it is being enumerated.
      foreach (var item in Items.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).ToList())
      {
        Items.Remove(item);
      }
    }

    /// <summary>
    /// Returns an URL Encoded string of this Name value collection.
    /// Only use this method for Url Post values (ie. likely var=value&var2=val2 string 
    /// values)
    /// </summary>
    public override string ToString()
    {
      return ToString(true);
    }

    /// <summary>
    /// Returns the collection as a string.
    /// </summary>
    /// <param name="urlencoded">Determines whether the string is Url Encoded</param>
    public virtual string ToString(bool urlencoded)
    {
      return ToString(urlencoded, null);
    }

    /// <summary>
    /// Returns the collection as a string.
    /// </summary>
    /// <param name="urlencoded">Determines whether the string is Url Encoded</param>
    /// <param name="excludeKeys">Allows you to specify optional keys to exclude from the list. For use in urlencoded form vars</param>
    public virtual string ToString(bool urlencoded, System.Collections.IDictionary excludeKeys)
    {
      if (Items.Count == 0)
        return string.Empty;

      var sb = new StringBuilder();
      foreach (var item in this)
      {
        string key = item.Key;
        // excludeKeys is checked against the raw key, before encoding.
        if (excludeKeys != null && excludeKeys.Contains(key))
          continue;

        string val = item.Value;
        if (urlencoded)
          key = System.Net.WebUtility.UrlEncode(key);

        if (sb.Length > 0)
          sb.Append('&');

        // A null key writes the value alone with no '=', e.g. "a=1&flag". A null or empty value
        // writes just "key=".
        sb.Append(key != null ? key + "=" : string.Empty);

        if (val != null && val.Length > 0)
        {
          if (urlencoded)
            val = Uri.EscapeDataString(val);

          sb.Append(val);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Splits on '&amp;', and only the first '=' in a segment separates, so "a=b=c" gives key "a"
    /// and value "b=c". A segment without '=' gets a null key with its whole text as the value, so
    /// "a&amp;&amp;b" yields a (null, "") entry between them.
    /// </summary>
    private void FillFromString(string query, bool urlencoded)
    {
      int length = query != null ? query.Length : 0;
      for (int i = 0; i < length; i++)
      {
        int startIndex = i;
        int equalsIndex = -1;
        while (i < length)
        {
          char ch = query[i];
          if (ch == '=')
          {
            if (equalsIndex < 0)
            {
              equalsIndex = i;
            }
          }
          else if (ch == '&')
          {
            break;
          }
          i++;
        }

        string key = null;
        string value = null;
        if (equalsIndex >= 0)
        {
          key = query.Substring(startIndex, equalsIndex - startIndex);
          value = query.Substring(equalsIndex + 1, (i - equalsIndex) - 1);
        }
        else
        {
          value = query.Substring(startIndex, i - startIndex);
        }

        if (urlencoded)
          Add(key != null ? System.Net.WebUtility.UrlDecode(key) : null, System.Net.WebUtility.UrlDecode(value));
        else
          Add(key, value);

        // A trailing '&' adds one more (null, "") entry, e.g. "a=1&" gives ("a", "1") and (null,
        // "").
        if ((i == (length - 1)) && (query[i] == '&'))
          Add(null, string.Empty);
      }


    }

  }
}
