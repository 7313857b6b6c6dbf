using System;

namespace MineVik.Utility
{
	public class DataHelpers
	{
    const string UTCDateTimeFormat = "yyyy-MM-ddTHH:mm:ssK";
    const string UTCDateTimeFormatNoOffset = "yyyy-MM-ddTHH:mm:ss";
		const string UTCDateFormat = "yyyy-MM-dd";

    static long JavaDateOffset = new DateTime(1970, 1, 1).Ticks / TimeSpan.TicksPerMillisecond;

		/// <summary>
		/// Generates a new GUID for use within the application with the typical
		/// format of "8423A395-3B85-4B19-BEF2-C303A82B789D".
		/// </summary>
		/// <returns>Upper case GUID string</returns>
		/// <remarks>All GUIDs are represented by uppercase strings for
		/// compatibility with .NET GUID conventions</remarks>
		public static string GenGUID()
		{
          return Guid.NewGuid().ToString().ToUpper();
		}

		/// <summary>
		/// Ensure any unknown discovered GUIDs are inserted into
		/// a proper GUID format with braces and dashes
		/// </summary>
		/// <returns>GUID with braces and dashes added</returns>
		public static string InsertGUID(string sID)
		{
			// Handle IsNullOrEmpty as a special scenario where ms thinks is should insert
			// the { } Guid Empty, but we do not want to do that in all cases so avoid it here
			if (String.IsNullOrEmpty(sID))
				return Guid.Empty.ToString("B").ToUpper();

			if (!sID.StartsWith("{"))
				sID = "{" + sID;

			if (!sID.EndsWith("}"))
				sID += "}";

			return sID.ToUpper();
		}

		/// <summary>
		/// Provides standard UTC date time conversion/output format
		/// </summary>
		/// <param name="dt">DateTime to format acording to this class expectation</param>
		/// <returns>UTC Date</returns>
		public static String ToUTCTimeString(DateTime dt)
		{
      return dt.ToUniversalTime().ToString(UTCDateTimeFormat);
		}


    /// <summary>
    /// Provides standard UTC date time conversion/output format
    /// </summary>
    /// <param name="dt">DateTime to format acording to this class expectation</param>
    /// <returns>UTC Date</returns>
    public static String ToUTCTimeStringNoOffset(DateTime dt)
    {
      return dt.ToString(UTCDateTimeFormatNoOffset);
    }



    /// <summary>
    /// Provides standard UTC date time conversion/output format for date only
    /// </summary>
    /// <param name="dt">DateTime to format acording to this class expectation</param>
    /// <returns>UTC Date</returns>
    public static String ToUTCDateString(DateTime dt)
    {
      return dt.ToUniversalTime().ToString(UTCDateFormat);
    }

		/// <summary>
		/// Converts a native .Net datetime to a Java datetime literal
		/// </summary>
		/// <param name="dt">DateTime to convert</param>
		/// <returns>Milliseconds since 1970-01-01</returns>
		public static long ToJavaDate(DateTime dt)
		{
			DateTime utc = dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt;
			return (utc.Ticks / TimeSpan.TicksPerMillisecond) - JavaDateOffset;
		}

		/// <summary>
		/// Gets a more user friendly byte representation of the passed long value
		/// </summary>
		/// <param name="bytes">Number of bytes too make user friendly</param>
		/// <returns>A user friendly bytes string expression of the passed value</returns>
		public static string GetBytesDisplay(long bytes)
		{
			string ret = string.Empty;

			try
			{
				if (bytes < 1024)
					ret = bytes.ToString() + " bytes";
				else
				{
					double kb = bytes / 1024;

					if (kb < 1024.0)
						ret = kb.ToString("0") + " KB";
					else
						ret = (kb / 1024.0).ToString("0.0") + " MB";
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return ret;
		}


		/// <summary>
		/// Encodes the passed App version into a 64 bit uint value
		/// </summary>
		/// <param name="version">Version value to convert</param>
		/// <returns>64 bit uint value</returns>
		public static ulong AppVersionToUInt64(Version version)
		{
			return AppVersionToUInt64(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
		}

		/// <summary>
		/// Encodes the passed App version into a 64 bit uint value
		/// </summary>
		/// <param name="major">Major version</param>
		/// <param name="minor">Minor version</param>
		/// <param name="build">Build version</param>
		/// <param name="private">Private build version</param>
		/// <returns>64 bit uint value</returns>
		public static ulong AppVersionToUInt64(int major, int minor, int build, int @private)
		{
			ulong ret = 0;
			ulong maj = (ulong)major;
			ulong min = (ulong)minor;
			ulong bld = (ulong)build;
			ulong priv = (ulong)@private;

			try
			{
				// Encode the major into the 4 MSB
				ret |= maj << 48;

				// Encode the minor into the 3rd quadrant
				ret |= min << 32;

				// Encode the build into the 2nd quadrant
				ret |= bld << 16;

				// Encode the private build version into the LSB quadrant
				ret |= priv;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return ret;
		}
	}
}
