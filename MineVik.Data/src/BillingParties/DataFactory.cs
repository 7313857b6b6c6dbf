/*
 * Loads one billing party by its ID. A select command with a single BillingPartyID parameter runs
 * through CommandExecutorProxy, and the returned recordset fills an object that the data model
 * factory created. The async variant runs the same load on a thread-pool thread and passes the
 * wrapped result to the callback.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Entities;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.BillingParties;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.BillingParties;
using MineVik.Utility;
using System;

namespace MineVik.Data.BillingParties
{
    public class DataFactory
    {
        #region "获取付费单位资料"

        /// <summary>
        /// The callback runs on the pool thread rather than the caller's thread, is not
        /// null-checked, and is reached only when GetBillingParty returns normally.
        /// </summary>
        public static void GetBillingPartyAsync(OceanBase ocean,
            String billingPartyID,
            OceanAsyncCallback<IBillingParty> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<IBillingParty> result
                    = new OceanAsyncResult<IBillingParty>(GetBillingParty(ocean, billingPartyID));
                callback(result);
            });
        }

        public static IBillingParty GetBillingParty(OceanBase ocean,
            String billingPartyID)
        {
            // The object is created before the query, so it is the value returned even when the
            // query or the load fails.
            IBillingParty billingParty = DataModel.BillingParties.DataModelFactory.GetBillingParty();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parameters = new CmdParams();
                CmdParam parameter = new CmdParam();
                parameter.Name = "BillingPartyID";
                parameter.Value = billingPartyID;
                parameters.Add(parameter);

                Recordset r = proxy.ExecuteSelectCommand(
                    enumSelectCommandType.GetBillingPartyInfo, parameters);
                Entities.DataFactory.LoadEntityInfo(billingParty, r);

                r.Close();
                r.Dispose();
                r = null;
            }
            catch (Exception e)
            {
                // Any exception is handed to ExceptionHandler here, and the method then returns
                // the object, filled as far as loading got.
                ExceptionHandler.HandleException(e, true);
            }

            return billingParty;
        }

        #endregion

    }
}
