/*
 * Wraps each PatientGPSProxy call in a synchronous method that builds a fresh proxy per call. That
 * method catches any exception, reports it to ExceptionHandler.HandleException, and returns the
 * default value instead: a null list or false. Each Async twin queues its synchronous partner
 * through ThreadPool.QueueUserWorkItem and delivers the outcome to the callback inside an
 * OceanAsyncResult. No state is shared between calls; the only inputs are the OceanBase connection
 * and the arguments passed through.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Ocean;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.GPS;
using MineVik.Utility;

namespace MineVik.Data.GPS
{
    public class DataFactory
    {
        // *********
        // ** GetGpsStatuses()
        // *********

        public static void GetGpsStatusesAsync(OceanBase ocean, OceanAsyncCallback<List<GpsStatus>> callback)
        {
            // The work is queued through the ThreadPool from MineVik.Utility, so the caller
            // receives the list only through the callback, never as a return value.
            ThreadPool.QueueUserWorkItem(new Action(delegate
            {
                OceanAsyncResult<List<GpsStatus>> toReturn = null;
                try
                {
                    // GetGpsStatuses already swallows service errors, so a failed fetch arrives as
                    // a wrapped null list rather than as an exception.
                    toReturn = new OceanAsyncResult<List<GpsStatus>>(GetGpsStatuses(ocean));
                }
                finally
                {
                    // The callback is invoked in finally so it fires even if building the result
                    // throws; in that case it receives null instead of an OceanAsyncResult, so
                    // callbacks must check for both.
                    callback?.Invoke(toReturn);
                }

            }));
        }

        public static List<GpsStatus> GetGpsStatuses(OceanBase ocean)
        {
            List<GpsStatus> o = null;
            try
            {
                PatientGPSProxy proxy = new PatientGPSProxy(ocean);
                o = proxy.GetGpsStatuses();
            }
            catch(Exception x)
            {
                // The exception is reported and not rethrown, so o stays null; the proxy also
                // returns null for an empty response, so callers cannot tell the two apart.
                ExceptionHandler.HandleException(x, true);
            }

            return o;
        }


        // *********
        // ** PostGpsStatusApptCounts()
        // *********

        public static void PostGpsStatusApptCountsAsync(OceanBase ocean, List<Guid> locationIds, OceanAsyncCallback<List<GpsStatusApptCount>> callback)
        {
            ThreadPool.QueueUserWorkItem(new Action(delegate
            {
                OceanAsyncResult<List<GpsStatusApptCount>> toReturn = null;
                try
                {
                    toReturn = new OceanAsyncResult<List<GpsStatusApptCount>>(PostGpsStatusApptCounts(ocean, locationIds));
                }
                finally
                {
                    callback?.Invoke(toReturn);
                }

            }));
        }

        public static List<GpsStatusApptCount> PostGpsStatusApptCounts(OceanBase ocean, List<Guid> locationIds)
        {
            List<GpsStatusApptCount> o = null;
            try
            {
                PatientGPSProxy proxy = new PatientGPSProxy(ocean);
                // The location ids are sent as the JSON body of the request.
                o = proxy.PostGpsStatusApptCounts(locationIds);
            }
            catch (Exception x)
            {
                ExceptionHandler.HandleException(x, true);
            }

            return o;
        }

        // *********
        // ** PostGpsStatusAppointments()
        // *********

        public static void PostGpsStatusAppointmentsAsync(OceanBase ocean, Guid gpsStatusId, List<Guid> locationIds, OceanAsyncCallback<GpsAppointmentsWithStatus> callback)
        {
            ThreadPool.QueueUserWorkItem(new Action(delegate
            {
                OceanAsyncResult<GpsAppointmentsWithStatus> toReturn = null;
                try
                {
                    List<GpsAppointment> o = PostGpsStatusAppointments(ocean, gpsStatusId, locationIds);
                    // The requested status id is paired with the list so the callback knows which
                    // status the appointments belong to; Appts is null when the fetch failed.
                    toReturn = new OceanAsyncResult<GpsAppointmentsWithStatus>(new GpsAppointmentsWithStatus {StatusID = gpsStatusId, Appts = o});
                }
                finally
                {
                    callback?.Invoke(toReturn);
                }

            }));
        }

        public static List<GpsAppointment> PostGpsStatusAppointments(OceanBase ocean, Guid gpsStatusId, List<Guid> locationIds)
        {
            List<GpsAppointment> o = null;
            try
            {
                PatientGPSProxy proxy = new PatientGPSProxy(ocean);
                o = proxy.PostGpsStatusAppointments(gpsStatusId, locationIds);
            }
            catch (Exception x)
            {
                ExceptionHandler.HandleException(x, true);
            }

            return o;
        }

        // *********
        // ** PutAppointmentGpsStatus
        // *********
        public static void PutAppointmentGpsStatusAsync(OceanBase ocean, Guid appointmentId, Guid gpsStatusId, bool deleteHistory, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(new Action(delegate
            {
                OceanAsyncResult<bool> toReturn = null;
                try
                {
                    toReturn = new OceanAsyncResult<bool>(PutAppointmentGpsStatus(ocean, appointmentId, gpsStatusId, deleteHistory));
                }
                finally
                {
                    callback?.Invoke(toReturn);
                }

            }));
        }

        public static bool PutAppointmentGpsStatus(OceanBase ocean, Guid appointmentId, Guid gpsStatusId, bool deleteHistory)
        {
            // Starts false, so a failed call and a server answer of false look the same to the
            // caller.
            bool o = false;
            try
            {
                PatientGPSProxy proxy = new PatientGPSProxy(ocean);
                o = proxy.PutAppointmentGpsStatus(appointmentId, gpsStatusId, deleteHistory);
            }
            catch (Exception x)
            {
                ExceptionHandler.HandleException(x, true);
            }

            return o;
        }
    }
}
