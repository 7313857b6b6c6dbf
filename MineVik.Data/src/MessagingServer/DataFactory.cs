/*
 * Fetches messaging server info through a proxy built on the given ocean object, either directly
 * or as a work item queued to a thread pool. The direct call passes any exception to the handler
 * and returns null, so a caller can receive a result that wraps null.
 */
using System;
using MineVik.Utility;
using MineVik.DataModel.MessagingServer;
using MineVik.Data.Ocean;
using MineVik.Data.Core.Ocean;

namespace MineVik.Data.MessagingServer
{
	public class DataFactory
	{
		public static void GetMessagingServerInfoAsync(OceanBase ocean, OceanAsyncCallback<MessagingServerInfo> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<MessagingServerInfo> async = null;
				try
				{
					async = new OceanAsyncResult<MessagingServerInfo>(GetMessagingServerInfo(ocean));
				}
				finally
				{
					// The callback runs in finally, so it is called even when building the result
					// throws; in that case it gets null.
					if (callback != null)
						callback(async);
				}
			});
		}
		public static MessagingServerInfo GetMessagingServerInfo(OceanBase ocean)
		{
			MessagingServerInfo obj = null;
			try
			{
				var proxy = new MessagingServerProxy(ocean);
				obj = proxy.GetMessagingServerInfo();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return obj;
		}
	}
}
