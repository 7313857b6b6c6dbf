/*
 * Fetches specialty data from the Ocean service. Each method builds a path under /dapi, appends it
 * to Ocean.BaseURL, reads the reply string and deserializes it with Json.NET. An exception is
 * passed to ExceptionHandler.HandleException and the method then returns null, the same as for an
 * empty reply.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Specialties;
using Newtonsoft.Json;
using MineVik.Utility;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Specialty lookups. Unlike the comments proxy, these return null, not an empty list, on
    /// failure.
    /// </summary>
    public class SpecialtyProxy : ProxyBase
    {
        public SpecialtyProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET

        public List<SpecialtyType> GetSpecialtyTypes()
        {
            // Stays null for an empty reply string; a JSON "null" body also yields null.
            List<SpecialtyType> list = null;
            
            try
            {
                string path = "/dapi/SpecialtyTypes";
                Uri uri = new Uri(Ocean.BaseURL + path);
                string item = Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<SpecialtyType>>(item);
                }
            }
            catch (Exception ex)
            {
                // If DeserializeObject throws, the assignment never happens, so the return below
                // still hands back null.
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        public List<DapiPatientSpecialty> GetPatientSpecialties(Guid patientId)
        {
            List<DapiPatientSpecialty> list = null;
            try
            {
                string patientPath = "/dapi/PatientSpecialties/{patientId}";
                // The patient id goes into the path segment, not the query, in "B" format with
                // braces.
                patientPath = ReplaceValue(patientPath, "patientId", patientId.ToString("B"));
                Uri path = new Uri(Ocean.BaseURL + patientPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    // A reply of "[]" gives an empty list, which callers can tell apart from the
                    // null of a failure.
                    list = JsonConvert.DeserializeObject<List<DapiPatientSpecialty>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        #endregion
    }
}
