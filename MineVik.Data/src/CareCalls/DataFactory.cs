/*
 * Synchronous and thread-pool wrappers over CareCallsProxy for four jobs: reading contact phone
 * numbers for an entity, listing care calls filtered by date range, status, record type and
 * employee, fetching one care call, and saving one. Each synchronous method builds a fresh proxy
 * from the given ocean, forwards its arguments, and routes any exception to ExceptionHandler
 * instead of letting it escape. Each async method queues its synchronous twin on the thread pool
 * and passes the outcome to the callback, wrapped in OceanAsyncResult, so callbacks run on a pool
 * thread. The read methods pass the progress callback through to the proxy; the save path takes
 * none.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.CareCalls;
using MineVik.Utility;
using System;
using System.Collections.Generic;

namespace MineVik.Data.CareCalls
{
    public class DataFactory
    {
        #region "查询病人/主治医生/检验医生的联系电话"

        /// <summary>
        /// The progress callback is not called here; it is handed down through
        /// GetCareCallPhoneNumbers to the proxy.
        /// </summary>
        public static void GetCareCallPhoneNumbersAsync(
            OceanBase ocean,
            String entityID,
            enumEntityType entityType,
            OceanAsyncCallback<List<CareCallPhoneNumber>> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<CareCallPhoneNumber>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<CareCallPhoneNumber>>(
                        GetCareCallPhoneNumbers(ocean, entityID, entityType, progress));
                }
                finally
                {
                    // Because this sits in finally, the callback runs even if
                    // GetCareCallPhoneNumbers throws, and then it receives a null result. A null
                    // callback is skipped.
                    if (callback != null)
                        callback(result);
                }
            });
        }

        public static List<CareCallPhoneNumber> GetCareCallPhoneNumbers(
            OceanBase ocean,
             String entityID,
            enumEntityType entityType,
            OceanProgressCallback progress)
        {
            // The list starts out empty, so a failed proxy call leaves the caller with an empty
            // list, not null.
            List<CareCallPhoneNumber> careCallPhoneNumbers
                = new List<CareCallPhoneNumber>();
            try
            {
                // A new proxy is built on every call; no proxy is kept between calls.
                CareCallsProxy proxy = new CareCallsProxy(ocean);
                careCallPhoneNumbers
                    = proxy.GetCareCallPhoneNumbers(entityID, entityType, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return careCallPhoneNumbers;
        }

        #endregion

        #region "获取Care CallsVoice Call Backs列表"

        /// <summary>
        /// The filter values pass through unchanged to CareCallsProxy.GetCareCalls; this layer
        /// checks neither the date order nor the empty values.
        /// </summary>
        public static void GetCareCallsAsync(
            OceanBase ocean,
            DateTime startDate,
            DateTime endDate,
            eCareCallStatus careCallStatus,
            eRecType recType,
            String empID,
            OceanAsyncCallback<List<CareCallInfo>> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<CareCallInfo>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<CareCallInfo>>(
                        GetCareCalls(ocean, startDate, endDate, careCallStatus, recType, empID, progress));
                }
                finally
                {
                    // Same pattern as the phone-number lookup: the callback runs from finally,
                    // gets null if the query threw, and is skipped when null.
                    if (callback != null)
                        callback(result);
                }
            });
        }

        public static List<CareCallInfo> GetCareCalls(
            OceanBase ocean,
            DateTime startDate,
            DateTime endDate,
            eCareCallStatus careCallStatus,
            eRecType recType,
            String empID,
            OceanProgressCallback progress)
        {
            // The empty list is returned when the proxy throws.
            List<CareCallInfo> careCalls = new List<CareCallInfo>();
            try
            {
                CareCallsProxy proxy = new CareCallsProxy(ocean);
                careCalls = proxy.GetCareCalls(startDate, endDate, careCallStatus, recType,
                    empID, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return careCalls;
        }

        #endregion

        #region "获取关爱呼地单"

        public static void GetCareCallAsync(OceanBase ocean,
           String careCallID,
            OceanAsyncCallback<CareCallInfo> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<CareCallInfo> result = null;
                try
                {
                    result = new OceanAsyncResult<CareCallInfo>(
                        GetCareCall(ocean, careCallID, progress));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        public static CareCallInfo GetCareCall(OceanBase ocean,
            String careCallID,
            OceanProgressCallback progress)
        {
            // A blank CareCallInfo is the fallback result, so after a failure the caller gets an
            // empty object rather than null.
            CareCallInfo careCall = new CareCallInfo();
            try
            {
                CareCallsProxy proxy = new CareCallsProxy(ocean);
                careCall = proxy.GetCareCall(careCallID, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return careCall;
        }

        #endregion

        #region "保存关爱呼地单"

        public static void SetCareCallAsync(OceanBase ocean,
           CareCall careCall,
            OceanAsyncCallback<CareCallInfo> callback)
        {
            // Unlike the read wrappers, this has no try/finally and no null check, so the callback
            // is reached only when SetCareCall returns normally.
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<CareCallInfo> result = new
                    OceanAsyncResult<CareCallInfo>(SetCareCall(ocean, careCall));
                callback(result);
            });
        }

        public static CareCallInfo SetCareCall(OceanBase ocean,
             CareCall careCall)
        {
            // Starts null, unlike the read methods, so a failed save returns null; callers can use
            // that to tell it from a saved record.
            CareCallInfo careCallInfo = null;
            try
            {
                CareCallsProxy proxy = new CareCallsProxy(ocean);
                // The proxy's returned CareCallInfo, not the input CareCall, is what callers
                // receive.
                careCallInfo = proxy.SetCareCall(careCall);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return careCallInfo;
        }

        #endregion
    }
}
