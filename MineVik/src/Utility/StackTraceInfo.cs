using System;
using Newtonsoft.Json;

namespace MineVik.Utility
{
	/// <summary>
	/// Base class for reporting exception information to a web log
	/// at the given url.
	/// </summary>	
	public abstract class StackTraceInfo
	{
        /// <summary>
        /// Implemented per platform; the overloads differ only in whether the exception object or a
        /// string is passed.
        /// </summary>
        public abstract void WebLogExceptionInfo(bool dict_convert, string url, Exception ex);

        public abstract void WebLogExceptionInfo(bool dict_convert, string url, string ex);
	}
}
