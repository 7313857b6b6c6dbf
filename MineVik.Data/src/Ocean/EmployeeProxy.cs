/*
 * Queries the employee list at /dapi/Employees and turns the JSON reply into DapiEmployee objects.
 * The list can be narrowed by specialty type, employee type and the provider and assistant flags.
 * Only filters that carry a value are written into the query string, which is joined onto the path
 * and sent through the Ocean connection that ProxyBase holds.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Employees;
using Newtonsoft.Json;
using MineVik.Utility;

namespace MineVik.Data.Ocean
{
    public class EmployeeProxy : ProxyBase
    {
        public EmployeeProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET

        public List<DapiEmployee> GetEmployees(int? specialtyTypeId, Guid? employeeTypeId, bool? isProvider, bool? isAssistant)
        {
            // Starts empty, so a blank reply, or an exception the handler returns from, leaves the
            // caller an empty list rather than null.
            List<DapiEmployee> list = new List<DapiEmployee>();            
            try
            {
                string queryOptions = string.Empty;
                string employeePath = "/dapi/Employees";

                // Each filter is appended only when it has a value, and its placeholder is then
                // filled by name through ReplaceValue.
                if (specialtyTypeId.HasValue)
                {
                    queryOptions += "specialtyTypeId={specialtyTypeId}";
                    queryOptions = ReplaceValue(queryOptions, "specialtyTypeId", specialtyTypeId.Value);
                }
                if (employeeTypeId.HasValue)
                {
                    queryOptions += "&employeeTypeId={employeeTypeId}";
                    // The Guid is written in "B" format, which wraps it in braces.
                    queryOptions = ReplaceValue(queryOptions, "employeeTypeId", employeeTypeId.Value.ToString("B"));
                }
                if (isProvider.HasValue)
                {
                    queryOptions += "&isProvider={isProvider}";
                    // HasValue was checked, so the nullable bool's ToString yields "True" or
                    // "False".
                    queryOptions = ReplaceValue(queryOptions, "isProvider", isProvider.ToString());
                }
                if (isAssistant.HasValue)
                {
                    queryOptions += "&isAssistant={isAssistant}";
                    queryOptions = ReplaceValue(queryOptions, "isAssistant", isAssistant.ToString());
                }
                // With no filters the bare path is requested, with no trailing question mark.
                if (!string.IsNullOrEmpty(queryOptions))
                {
                    employeePath = employeePath + "?" + queryOptions;
                }
                Uri path = new Uri(Ocean.BaseURL + employeePath);
                // The reply is read as one string and only parsed when it is non-empty.
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<DapiEmployee>>(item);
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
