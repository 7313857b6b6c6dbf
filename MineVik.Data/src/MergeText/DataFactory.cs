/*
 * Runs MergeTextProxy.GetMergeTxt for a patient, with optional billing party, doctor and diTokens
 * values. It can run synchronously, with exceptions reported to ExceptionHandler, or through a
 * queued worker that hands the merged string to a callback.
 */
using System;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;

namespace MineVik.Data.MergeText
{
    /// <summary>
    /// All the methods to handle calls to the DataFactory for MergeText.  Available in the Data Assembly
    /// </summary>
    //------------------------------------------
    public class DataFactory
    {

        

         public static void GetMergeTxtAsync(OceanBase ocean, Guid patID, Guid? billID, Guid? docID, string text, bool? diTokens,
                                               OceanAsyncCallback<string> callback)
        {
            MineVik.Utility.ThreadPool.QueueUserWorkItem(new Action(delegate
            {
                OceanAsyncResult<string> toReturn = null;
                try
                {
                    // Any failure inside GetMergeTxt is already caught there, so the callback gets
                    // a wrapped empty or null string rather than an exception.
                    toReturn = new OceanAsyncResult<string>(DataFactory.GetMergeTxt(ocean, patID, billID, docID, text, diTokens));
                }
                finally
                {
                    if (callback != null)
                    {
                        callback(toReturn);
                    }
                }
            }));
        }

        //------------------------------------------

        public static string GetMergeTxt(OceanBase ocean, Guid patID, Guid? billID, Guid? docID, string text, bool? diTokens)
        {
            // Stays empty if creating the proxy throws, but the proxy returns null on its own
            // caught errors, so callers should treat both null and empty as no result.
            string returnString = string.Empty;
            try
            {
                MergeTextProxy proxy = new MergeTextProxy(ocean);
                returnString = proxy.GetMergeTxt(patID, billID, docID, text, diTokens);
            }
            catch (Exception exc)
            {
                MineVik.Utility.ExceptionHandler.HandleException(exc, true);
            }

            return returnString;
        }
    }
}
