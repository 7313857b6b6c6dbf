/*
 * Offers blocking and thread-pool callback versions of two lookups on SpecialtyProxy: all
 * specialty types, and the specialties of one patient. Each blocking method builds a new proxy,
 * hands any exception to ExceptionHandler and returns null. Each async method queues its blocking
 * twin and passes the wrapped list to the callback on the pool thread.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Specialties;
using MineVik.Utility;

namespace MineVik.Data.Specialties
{ 
    public static class DataFactory
    {
        /// <summary>
        /// The finally block still runs the callback, with a null result, if building the result
        /// throws. A null callback is skipped.
        /// </summary>
        public static void GetSpecialtyTypesAsync(OceanBase ocean, OceanAsyncCallback<List<SpecialtyType>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<SpecialtyType>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<SpecialtyType>>(GetSpecialtyTypes(ocean));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
			});
		}
		
         public static List<SpecialtyType> GetSpecialtyTypes(OceanBase ocean)
        {
            // Returns null rather than an empty list after any exception, so callers must check
            // for null.
            List<SpecialtyType> patientSpecialties = null;
            try
            {
                SpecialtyProxy proxy = new SpecialtyProxy(ocean);
				patientSpecialties = proxy.GetSpecialtyTypes();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return patientSpecialties;
	    }
	
        /// <summary>
        /// patientId goes to the proxy unchanged; Guid.Empty gets no special handling here.
        /// </summary>
        public static void GetPatientSpecialtiesAsync(OceanBase ocean, Guid patientId, OceanAsyncCallback<List<DapiPatientSpecialty>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<DapiPatientSpecialty>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<DapiPatientSpecialty>>(GetPatientSpecialties(ocean, patientId));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
			});
		}
		
         public static List<DapiPatientSpecialty> GetPatientSpecialties(OceanBase ocean, Guid patientId)
        {
            // As with the types lookup, null is what a failed call leaves.
            List<DapiPatientSpecialty> patientSpecialties = null;
            try
            {
                SpecialtyProxy proxy = new SpecialtyProxy(ocean);
				patientSpecialties = proxy.GetPatientSpecialties(patientId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return patientSpecialties;
	    }	
	}

}
