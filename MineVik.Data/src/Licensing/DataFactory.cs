/*
 * Loads license items from a security proxy into a dictionary keyed by upper-cased code,
 * optionally on a pool thread with a callback, and checks whether a license point in that
 * dictionary is enabled and unexpired.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Licensing;
using MineVik.Utility;

namespace MineVik.Data.Licensing
{
	public class DataFactory
	{
		public static void GetDoliItemsAsync(OceanBase ocean, OceanAsyncCallback<Dictionary<string,IDoliItem>> callback)
		{
			// The callback runs in the finally block, so it fires even if building the result
			// throws, and then it receives null.
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<Dictionary<string,IDoliItem>> result = null;
				try
				{
					result = new OceanAsyncResult<Dictionary<string, IDoliItem>>(DataFactory.GetDoliItems(ocean));
				}
				finally
				{
					if (callback != null)
					{
						callback(result);
					}
				}
			});
		}

		public static Dictionary<string, IDoliItem> GetDoliItems(OceanBase ocean)
		{
			Dictionary<string, IDoliItem> result = new Dictionary<string, IDoliItem>();

			try
			{
				SecurityProxy proxy = new SecurityProxy(ocean);

				List<IDoliItem> items = proxy.GetDoliItems();

				if (items != null)
				{
					foreach (IDoliItem item in items)
					{
						// Upper-cased keys make lookups ignore case; when two items share a code,
						// the first is kept and the rest are skipped.
						if (!result.ContainsKey(item.Code.ToUpper()))
						{
							result.Add(item.Code.ToUpper(), item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure goes to ExceptionHandler, and the items added so far are still
				// returned.
				ExceptionHandler.HandleException(ex, true);
			}

			return result;
		}

        public static bool HasLicenseFor(Dictionary<string, IDoliItem> doliItems, DateTime today, enumMisarioLicensePoint item)
        {
            bool result = false;

            try
            {
                string key = item.ToString().ToUpper();

                if (doliItems != null && doliItems.ContainsKey(key))
                {   // Have the license before
                    IDoliItem doliItem = doliItems[key];
                    DateTime misarioDate = new DateTime(1899, 12, 30);

                    int intValue = 0;

                    // Any nonzero integer means enabled; other text is parsed as "true"/"false",
                    // and an unparsable value leaves result false.
                    if (int.TryParse(doliItem.Value, out intValue))
                    {
                        result = Convert.ToBoolean(intValue);
                    }
                    else
                    {
                        bool.TryParse(doliItem.Value, out result);
                    }

                    // An ExpDate of exactly 1899-12-30 counts as never expiring; otherwise it must
                    // be strictly after today, so ExpDate equal to today gives false.
                    result = result && (DateTime.Compare(misarioDate, doliItem.ExpDate) == 0 || doliItem.ExpDate > today);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }
	}
}
