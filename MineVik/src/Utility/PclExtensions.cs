using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace MineVik.Utility
{
	public static class PclExtensions
	{
        /// <summary>
        /// These are static fields rather than constants, so they can be reassigned at run time.
        /// </summary>
        public static String UriSchemeHttps = "https";
        public static String UriSchemeHttp = "http";

        /// <summary>
        /// Closes a StreamWriter object using Dispose()
        /// </summary>
		public static void Close (this StreamWriter writer)
		{
			writer.Dispose();
		}
        
        /// <summary>
        /// Closes a StreamReader using the Dispose() method.
        /// </summary>
		public static void Close (this StreamReader reader)
		{
			reader.Dispose();
		}

        /// <summary>
        /// Closes a Stream instance using the Dispose() method.
        /// </summary>
		public static void Close (this Stream stream)
		{
			stream.Dispose();
		}

        /// <summary>
        /// Closes a Text Writer using the Dispose() method.
        /// </summary>
		public static void Close (this TextWriter writer)
		{
			writer.Dispose ();
		}

        /// <summary>
        /// Closes a WebResponse object using Dispose()
        /// </summary>
		public static void Close (this WebResponse response)
		{
			response.Dispose ();
		}

        /// <summary>
        /// Closes a BinaryReader object using Dispose()
        /// </summary>
		public static void Close (this BinaryReader reader)
		{
			reader.Dispose ();
		}

        /// <summary>
        /// Adds a timeout to a Task - added it as an extension
        /// since it's generic and can be used for all requests.
        /// 
        /// Note that the Task still completes in the background in all cases
        /// but actions assigned based on the return action will not be executed.
        /// Effectively, the timeout is a silent timeout.
        /// </summary>
        /// <param name="task">Task to wait for.</param>
        /// <param name="duration">Timeout in milliseconds.</param>
        /// <returns>The task's result, or the default value on timeout.</returns>
		public static async Task<T> WithTimeout<T>(this Task<T> task, int duration)
		{
			// WhenAny returns whichever task finishes first. If the task faulted in time, Result
			// throws AggregateException. A duration of -1 never times out, and other negative
			// values throw.
			if(task == await Task.WhenAny(task, Task.Delay(duration)))
				return task.Result;                                           
			// On timeout the result is default(T), e.g. null or 0, which looks the same as a real
			// default result.
			return default(T);
		}
    }
}
