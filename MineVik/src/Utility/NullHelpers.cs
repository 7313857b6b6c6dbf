using System;

namespace MineVik.Utility
{
  public class NullHelpers
  {
    /// <summary>
    /// Checks a DateTime value to see if it's DateTime.MinValue or the MS Null equiv
    /// </summary>
    /// <param name="dt">DateTime value</param>
    /// <returns>True if null else false</returns>
    public static bool IsNullDate(DateTime dt)
    {
      // Both the OLE zero date from NullDate and DateTime.MinValue count as null.
      if (dt.Equals(NullDate()) || (dt == DateTime.MinValue))
        return true;

      return false;
    }

    /// <summary>
    /// Check if a given string is null meaning empty or contains all whitespace
    /// </summary>
    /// <param name="str">String to check</param>
    /// <returns>True if str is null else false</returns>
    public static bool IsNullString(string str)
    {
      // IsNullOrWhiteSpace already covers empty, so null, "" and "   " all return true.
      return string.IsNullOrWhiteSpace(str) || str.Equals(string.Empty);
    }

    /// <summary>
    /// Check if a given guid is null meaning matches the Guid.Empty constant
    /// </summary>
    /// <param name="id">Guid to check</param>
    /// <returns>True if id is null else false</returns>
    public static bool IsNullGuid(Guid? id)
    {
      return id == null || id == Guid.Empty;
    }


    /// <summary>
    /// Built on each call from OLE date 0.0.
    /// </summary>
    public static DateTime NullDate()
		{
		// Windows 8 doesn't have a dedicated Null Date but rather it's using 
		// OLE automation's NULL instead
		return DateTimeExtensions.FromOADate(0.0);
		}

    /// <summary>
    /// Checks to see if DBNull
    /// </summary>
    /// <param name="obj">Value to check</param>
    /// <returns>True if null else false</returns>
    public static bool IsDBNull(object obj)
    {
      // Only DBNull.Value counts. A plain null throws NullReferenceException here.
      if (obj.Equals(DBNull.Value))
        return true;
      return false;
    }


    /// <summary>
    /// Fixes null strings and converts to empty, if not null
    /// converts to string where possible
    /// </summary>
    /// <param name="val">Value to convert</param>
    /// <returns>String value with empty strings indicatng NULL from original value</returns>
    public static string FixNullStr(object val)
    {
      // Each FixNull method calls val.GetType(), so a null val throws. Only DBNull is mapped to a
      // default.
      if (val.GetType() == typeof(DBNull))
        return string.Empty;

      return Convert.ToString(val);
    }


    /// <summary>
    /// Fixes null ints and converts to zero, if not null
    /// converts to int where possible
    /// </summary>
    /// <param name="val">Value to convert</param>
    /// <returns>Integer value with zero substituted for null objects</returns>
    public static int FixNullInt(object val)
    {
      if (val.GetType() == typeof(DBNull))
        return 0;

      // Convert.ToInt32 rounds doubles to the nearest even value, e.g. 2.5 gives 2. It throws on
      // non-numeric strings or out-of-range values.
      return Convert.ToInt32(val);
    }


    /// <summary>
    /// Fixes null bools and convert to False, if not null
    /// converts to bool where possible
    /// </summary>
    /// <param name="val">Value to convert</param>
    /// <returns>Boolean with false substituted for null objects</returns>
    public static bool FixNullBool(object val)
    {
      if (val.GetType() == typeof(DBNull))
        return false;

      // Accepts "True" or "false" strings, and nonzero numbers give true.
      return Convert.ToBoolean(val);
    }


    public static DateTime FixNullDate(object val)
    {
      if (val.GetType() == typeof(DBNull))
        return NullDate();

      // Strings are parsed with the current culture.
      return Convert.ToDateTime(val);
    }
  }
}
