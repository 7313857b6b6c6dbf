/*
 * Downloads a URL into a named file in the cache directory and reports the local path. It does
 * this either directly or from a queued worker that passes the result to a callback.
 */
using System;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.Utility;
using MineVik.Utility.IO;

namespace MineVik.MineVik
{
	public class WebDataFactory
	{
		public static void GetWebFileAsync(FileCache cache, string url, string filename, OceanAsyncCallback<string> callback, ProgressCallback progressCallback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<string> async_result = null;

				try
				{
					async_result = new OceanAsyncResult<string>(GetWebFile(cache, url, filename, progressCallback));
				}
				finally
				{
					// This runs in finally, so the callback fires even if wrapping the result
					// fails; in that case it receives null instead of a result.
					callback?.Invoke(async_result);
				}
			});
		}

		public static string GetWebFile(FileCache cache, string url, string filename, ProgressCallback progressCallback)
		{
			string ret = null;

			try
			{
				var fn = Path.Combine(Program.GetCacheDirectory(), filename);

				var bytes = NetHelpers.GetResponseBinary(new Uri(url), "GET", null, progressCallback).Result;

				// A null or empty response writes no file and returns null, as does any exception
				// once it has been handled.
				if ((bytes != null) && (bytes.Length > 0))
				{
					File.WriteAllBytes(fn, bytes);

					ret = fn;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, true);
			}

			return ret;
		}
	}
}
