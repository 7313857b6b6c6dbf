/*
 * Converts raw values or recordset fields to typed values, replacing database nulls with type
 * defaults before calling Convert. Each public method goes through a private FixNull overload: the
 * object overload is told the target type by its caller, while the field overload uses the
 * column's own data type. So a null in a string or Guid column becomes an empty string even when
 * it is read as a number, and some field readers add extra leniency for that case.
 */
using System;

using MineVik.Utility;

namespace MineVik.Data
{
	public class NullHandler
	{
		public static double ToDouble(object obj)
		{
			return Convert.ToDouble(FixNull(obj, typeof(double)));
		}

		public static double ToDouble(Recordset.Field vField)
		{
			return Convert.ToDouble(FixNull(vField));
		}

		public static float ToFloat(object obj)
		{
			return Convert.ToSingle(FixNull(obj, typeof(float)));
		}

		public static float ToFloat(Recordset.Field vField)
		{
			return Convert.ToSingle(FixNull(vField));
		}

		public static decimal ToDecimal(object obj)
		{
			return Convert.ToDecimal(FixNull(obj, typeof(decimal)));
		}

		public static decimal ToDecimal(Recordset.Field vField)
		{
			return Convert.ToDecimal(FixNull(vField));
		}

		public static Int16 ToInt16(object obj)
		{
			return Convert.ToInt16(FixNull(obj, typeof(Int16)));
		}

		public static Int16 ToInt16(Recordset.Field vField)
		{
			return Convert.ToInt16(FixNull(vField));
		}

		/// <summary>
		/// A null in a string or Guid column comes back from FixNull as an empty string, which
		/// Convert.ToInt32 would reject, so that case returns 0. For example, a null Guid column
		/// yields "" and then 0.
		/// </summary>
		public static int ToInt32(Recordset.Field vField)
		{
			object onull = FixNull(vField);
			if (onull is string)
			{
				if (String.IsNullOrEmpty((string)onull))
					return 0;
				else
					return Convert.ToInt32(onull);
			}
			else
				return Convert.ToInt32(FixNull(vField));
		}

		public static int ToInt32(object obj)
		{
			return Convert.ToInt32(FixNull(obj, typeof(int)));
		}

		/// <summary>
		/// Uses the same empty-string shortcut as the Int32 field reader.
		/// </summary>
		public static long ToInt64(Recordset.Field vField)
		{
			object onull = FixNull(vField);
			if (onull is string)
			{
				if (String.IsNullOrEmpty((string)onull))
					return 0;
				else
					return Convert.ToInt64(onull);
			}
			else
				return Convert.ToInt64(FixNull(vField));
		}

		public static long ToInt64(object obj)
		{
			return Convert.ToInt64(FixNull(obj, typeof(int)));
		}

		public static string ToString(Recordset.Field vField)
		{
			return Convert.ToString(FixNull(vField));
		}

		public static string ToString(object obj)
		{
			return Convert.ToString(FixNull(obj, typeof(string)));
		}

		/// <summary>
		/// A value that cannot be converted gives DateTime.MinValue instead of an exception.
		/// </summary>
		public static DateTime ToDateTime(Recordset.Field vField)
		{
			try
			{
				return Convert.ToDateTime(FixNull(vField));
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		public static DateTime ToDateTime(object obj)
		{
			return Convert.ToDateTime(FixNull(obj, typeof(DateTime)));
		}

		/// <summary>
		/// Numeric text is read as a number first, so "1" gives true and "0" gives false, because
		/// Convert.ToBoolean on a string accepts only the words True and False. Any other failure
		/// gives false.
		/// </summary>
		public static bool ToBool(Recordset.Field vField)
		{
			try
			{
				object onull = FixNull(vField);
				int onum;
				if (onull is string && int.TryParse((string)onull, out onum))
					return Convert.ToBoolean(onum);

				return Convert.ToBoolean(onull);
			}
			catch
			{
				return false;
			}
		}

		public static bool ToBool(object obj)
		{
			return Convert.ToBoolean(FixNull(obj, typeof(bool)));
		}

		public static byte ToByte(object obj)
		{
			return Convert.ToByte(FixNull(obj, typeof(byte)));
		}

		public static byte ToByte(Recordset.Field vField)
		{
			return Convert.ToByte(FixNull(vField));
		}

		/// <summary>
		/// Maps DBNull to a default chosen by expectedType: 0 for the numeric types, false for
		/// bool, an empty string for string, char and Guid, and NullHelpers.NullDate() for
		/// DateTime. Any other type yields null. A non-null Guid becomes a string only when a
		/// string is wanted; every other value passes through unchanged.
		/// </summary>
		private static object FixNull(object value, Type expectedType)
		{
			object retObj = null;


			if (NullHelpers.IsDBNull(value))
			{
				if (expectedType.Equals(typeof(Int16)) || expectedType.Equals(typeof(int)) || expectedType.Equals(typeof(long)) || expectedType.Equals(typeof(float)) || expectedType.Equals(typeof(double)) || expectedType.Equals(typeof(byte)) || expectedType.Equals(typeof(decimal)))
					retObj = 0;
				else if (expectedType.Equals(typeof(bool)))
					return false;
				else if (expectedType.Equals(typeof(string)) || expectedType.Equals(typeof(char)))
					retObj = string.Empty;
				else if (expectedType.Equals(typeof(DateTime)))
					retObj = NullHelpers.NullDate();
				else if (expectedType.Equals(typeof(Guid)))
					retObj = String.Empty;
			}
			else
			{
				if (value.GetType().Equals(typeof(Guid)))
					if (expectedType.Equals(typeof(string)))
						retObj = value.ToString();
					else
						retObj = value;
				else
					retObj = value;
			}
			return retObj;
		}

		/// <summary>
		/// Works like the object overload but picks the default from the column's DataType. A
		/// non-null value is returned just as Field.Value gives it, and Field.Value already turns
		/// Guids into upper-case strings.
		/// </summary>
		private static object FixNull(Recordset.Field vField)
		{
			object retObj = null;

			if (NullHelpers.IsDBNull(vField.Value))
			{
				if (vField.DataType.Equals(typeof(Int16)) || vField.DataType.Equals(typeof(int)) || vField.DataType.Equals(typeof(long)) || vField.DataType.Equals(typeof(float)) || vField.DataType.Equals(typeof(double)) || vField.DataType.Equals(typeof(Byte)) || vField.DataType.Equals(typeof(decimal)))
					retObj = 0;
				else if (vField.DataType.Equals(typeof(bool)))
					return false;
				else if (vField.DataType.Equals(typeof(string)) || vField.DataType.Equals(typeof(char)))
					retObj = String.Empty;
				else if (vField.DataType.Equals(typeof(DateTime)))
					retObj = NullHelpers.NullDate();
				else if (vField.DataType.Equals(typeof(Guid)))
					retObj = String.Empty;
			}
			else
				retObj = vField.Value;

			return retObj;
		}

		public static bool IsDBNull(Recordset.Field field)
		{
			if (field.Value.Equals(System.DBNull.Value))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Counts both the date FromOADate(0) returns and DateTime.MinValue as empty dates;
		/// SetColumnValue stores empty dates as the first of these.
		/// </summary>
		public static bool IsNullDate(DateTime dt)
		{
			return (dt.Equals(DateTimeExtensions.FromOADate(0d)) || dt.Equals(DateTime.MinValue));
		}
	}
}
