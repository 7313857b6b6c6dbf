/*
 * Loads employee data through a command proxy or an employee proxy built from an OceanBase
 * connection. Each synchronous lookup catches exceptions, passes them to ExceptionHandler and
 * returns a fallback value. Each Async method runs its lookup on the thread pool and hands the
 * wrapped result to the callback from a finally block. Field mapping for a single employee is
 * delegated to Entities.DataFactory.LoadEntityInfo, while location rows are mapped here.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Employees;
using MineVik.Utility;
using MineVik.DataModel.Employees;
using MineVik.Data.Ocean;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Entities;
using MineVik.DataModel.Locations;

namespace MineVik.Data.Employees
{
    public class DataFactory
    {
        #region Methods
        /// <summary>
        /// Get an employee by id
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="employeeID"></param>
        /// <param name="callback"></param>
        public static void GetEmployeeAsync(OceanBase ocean, string employeeID, OceanAsyncCallback<IEmployee> callback)
        {
            // callback is called without a null check, so it must be non-null; if wrapping the
            // result throws, it receives null.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<IEmployee> asyncResult = null;
                try
                {
                    asyncResult = new OceanAsyncResult<IEmployee>(DataFactory.GetEmployee(ocean, employeeID));
                }
                finally
                {
                    callback(asyncResult);
                }
            });
        }

        /// <summary>
        /// Get an employee by id
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="employeeID"></param>
        public static IEmployee GetEmployee(OceanBase ocean, string employeeID)
        {
            // Created before the query, so the method always returns an employee object, either as
            // the factory built it or partly filled if the query or loading fails.
            IEmployee usr = MineVik.DataModel.Employees.DataModelFactory.GetEmployee();
            try
            {
                // Get Employee
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdParams = new CmdParams();
                CmdParam cmdParam = new CmdParam();
                cmdParam.Name = "EmployeeID";
                cmdParam.Value = employeeID;
                cmdParams.Add(cmdParam);
                // The Emp_UserInfo select takes a single EmployeeID parameter; the resulting
                // recordset and usr are both passed to Entities.DataFactory.LoadEntityInfo.
                Recordset rst = proxy.ExecuteSelectCommand(enumSelectCommandType.Emp_UserInfo, cmdParams);
                Entities.DataFactory.LoadEntityInfo(usr, rst);

                rst.Close();
                rst.Dispose();
                rst = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return usr;
        }

        /// <summary>
        /// Get a list of locations for an employee
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="employeeID"></param>
        /// <param name="callback"></param>
        public static void GetEmployeeLocationsAsync(OceanBase ocean, string employeeID, OceanAsyncCallback<List<Location>> callback)
        {
            // As with GetEmployeeAsync, a non-null callback is required and receives null if
            // wrapping throws.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<Location>> asyncResult = null;
                try
                {
                    asyncResult = new OceanAsyncResult<List<Location>>(DataFactory.GetEmployeeLocations(ocean, employeeID));
                }
                finally
                {
                    callback(asyncResult);
                }
            });
        }

        /// <summary>
        /// Get a list of locations for an employee
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="employeeID"></param>
        public static List<Location> GetEmployeeLocations(OceanBase ocean, string employeeID)
        {
            // Returned empty when no rows come back or when an error occurs before the first row
            // is added.
            List<Location> locations = new List<Location>();

            try
            {
                // Get Employee locations
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                
                CmdParams cmdParams = new CmdParams();
                CmdParam cmdParam = new CmdParam();
                cmdParam.Name = "EmployeeID";
                cmdParam.Value = employeeID;
                cmdParams.Add(cmdParam);
                
                Recordset rst = proxy.ExecuteSelectCommand(enumSelectCommandType.Emp_LocationsInfo, cmdParams);
                // Each row becomes one Location, taking ID from the LocationID column and Name
                // from the Name column when those columns exist; absent columns leave the factory
                // defaults.
                if (rst != null && !rst.EOF)
                {
                    while (!rst.EOF)
                    {
                        Location location = MineVik.DataModel.Locations.DataModelFactory.GetLocation();
                        if (rst.ContainsColumn("LocationID")) location.ID = rst["LocationID"].ValueString;
                        if (rst.ContainsColumn("Name")) location.Name = rst["Name"].ValueString;
                        locations.Add(location);

                        rst.MoveNext();
                    }
                }

                rst.Close();
                rst.Dispose();
                rst = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return locations;
        }

        /// <summary>
        /// Get employee list by specialty type
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="specialtyTypeId"></param>
        public static void GetEmployeesAsync(OceanBase ocean, int? specialtyTypeId, Guid? employeeTypeId
            , bool? isProvider, bool? isAssistant
            , OceanAsyncCallback<List<DapiEmployee>> callback)
        {
            // The nullable filters are passed through unchanged to EmployeeProxy.GetEmployees, and
            // callback must be non-null.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<DapiEmployee>> asyncResult = null;
                try
                {
                    asyncResult = new OceanAsyncResult<List<DapiEmployee>>(DataFactory.GetEmployees(ocean, specialtyTypeId, employeeTypeId, isProvider, isAssistant));
                }
                finally
                {
                    callback(asyncResult);
                }
            }
            );
        }

        /// <summary>
        /// Get employee list by specialty type
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="specialtyTypeId"></param>
        public static List<DapiEmployee> GetEmployees(OceanBase ocean, int? specialtyTypeId, Guid? employeeTypeId
            , bool? isProvider, bool? isAssistant)
        {
            // Null on failure, unlike GetEmployeeLocations, which returns an empty list.
            List<DapiEmployee> employees = null;
            try
            {
                // Get Employee list
                EmployeeProxy proxy = new EmployeeProxy(ocean);
                employees = proxy.GetEmployees(specialtyTypeId, employeeTypeId, isProvider, isAssistant);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return employees;
        }
        #endregion
    }
}
