/*
 * Loads balance summary lines for a patient or for a billing party. It runs a select command
 * through a CommandExecutorProxy on the given OceanBase and maps each recordset row into an
 * IBalanceSummaryLine. The synchronous methods build the list. Each Async variant runs the
 * matching synchronous method on a thread-pool work item and passes the wrapped list to the
 * callback. Exceptions are caught and handed to ExceptionHandler.HandleException, and if that
 * returns, the list built so far is returned.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Financial;
using MineVik.DataModel.Financial;
using MineVik.Utility;

namespace MineVik.Data.Financials
{
    public class DataFactory
    {
        #region Balance Summary

        /// <summary>
        /// The callback is invoked on the thread-pool thread, not on the caller's thread, so a
        /// receiver that needs its own thread must switch back itself.
        /// </summary>
        public static void GetBalanceSummaryForPatientAsync(OceanBase ocean, string patientID, OceanAsyncCallback<List<IBalanceSummaryLine>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                // Failures inside GetBalanceSummaryForPatient are handled there, so the result
                // wraps whatever list came back, which may be empty.
                OceanAsyncResult<List<IBalanceSummaryLine>> result = new OceanAsyncResult<List<IBalanceSummaryLine>>(GetBalanceSummaryForPatient(ocean, patientID));

                callback(result);
            });
        }

        public static List<IBalanceSummaryLine> GetBalanceSummaryForPatient(OceanBase ocean, string patientID)
        {
            List<IBalanceSummaryLine> balanceList = new List<IBalanceSummaryLine>();

            try
            {
                CommandExecutorProxy cmdProxy = new CommandExecutorProxy(ocean);

                CmdParams cmdParams = new CmdParams();
                CmdParam param = new CmdParam();
                param.Name = "PatientID";
                param.Value = patientID;
                cmdParams.Add(param);

                Recordset rs = cmdProxy.ExecuteSelectCommand(enumSelectCommandType.Financial_BalanceSummaryByPatientID, cmdParams);

                // A null recordset is treated as having no rows, giving an empty list.
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        // A row that fails to map comes back null and is skipped, and MoveNext
                        // still runs for it, so one bad row does not end the loop.
                        IBalanceSummaryLine item = GetBalanceSummaryLine(rs);

                        if (item != null)
                        {
                            balanceList.Add(item);
                        }

                        rs.MoveNext();
                    }

                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception exp)
            {
                // If the handler returns, rows added before the failure are still returned to the
                // caller.
                ExceptionHandler.HandleException(exp, true);
            }

            return balanceList;
        }

        public static void GetBalanceSummaryForBillingPartyAsync(OceanBase ocean, string billingPartyID, OceanAsyncCallback<List<IBalanceSummaryLine>> callback)
        {
            // Same pattern as the patient variant, keyed by billing party, with the callback on
            // the pool thread.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IBalanceSummaryLine>> result = new OceanAsyncResult<List<IBalanceSummaryLine>>(GetBalanceSummaryForBillingParty(ocean, billingPartyID));

                callback(result);
            });
        }

        public static List<IBalanceSummaryLine> GetBalanceSummaryForBillingParty(OceanBase ocean, string billingPartyID)
        {
            List<IBalanceSummaryLine> balanceList = new List<IBalanceSummaryLine>();

            try
            {
                CommandExecutorProxy cmdProxy = new CommandExecutorProxy(ocean);

                CmdParams cmdParams = new CmdParams();
                CmdParam param = new CmdParam();
                // This command takes its key under the name "BillingID".
                param.Name = "BillingID";
                param.Value = billingPartyID;
                cmdParams.Add(param);

                Recordset rs = cmdProxy.ExecuteSelectCommand(enumSelectCommandType.Financial_BalanceSummaryByBillingPartyID, cmdParams);

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IBalanceSummaryLine item = GetBalanceSummaryLine(rs);

                        if (item != null)
                        {
                            balanceList.Add(item);
                        }

                        rs.MoveNext();
                    }

                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception exp)
            {
                ExceptionHandler.HandleException(exp, true);
            }

            return balanceList;
        }

        /// <summary>
        /// Maps only the current row and never advances the cursor; the caller's loop calls
        /// MoveNext. Returns null at EOF.
        /// </summary>
        private static IBalanceSummaryLine GetBalanceSummaryLine(Recordset rs)
        {
            IBalanceSummaryLine result = null;

            try
            {
                if (rs != null && !rs.EOF)
                {
                    result = DataModelFactory.GetBalanceSummaryLine();

                    result.Description = rs["Description"].ValueString;
                    result.PatientBalance = rs["PatAmount"].ValueDecimal;
                    result.InsuranceBalance = rs["InsAmount"].ValueDecimal;
                    // The total is read from its own column, not summed here: a row with PatAmount
                    // 40, InsAmount 60 and TotalAmount 100 maps those three values as they are.
                    result.TotalBalance = rs["TotalAmount"].ValueDecimal;
                }
            }
            catch (Exception exp)
            {
                ExceptionHandler.HandleException(exp, true);
                // Resetting to null drops a partly filled line, which the callers' null check then
                // skips.
                result = null;
            }

            return result;
        }
        #endregion
    }
}
