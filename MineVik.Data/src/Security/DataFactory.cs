/*
 * Exposes the security service calls made through SecurityProxy, such as device info, client IDs,
 * user authentication, password changes, client activation, rights, badge scans and capture
 * sessions, as static methods, and holds the signed-in user's details in shared static state. Each
 * operation comes as a pair: a blocking method that builds a fresh SecurityProxy around the given
 * session, makes one call, and turns any exception into a default return value; and an Async
 * method that runs that blocking method on a thread-pool thread and hands the result to a
 * callback. The static authentication properties are not read or written by any of the service
 * methods here. Callers set them after a login and reset them with ClearAuthentication.
 * HasRightsTo checks a rights list, such as the one from GetAuthenticatedRights, for a single
 * right.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Settings;
using MineVik.Utility;
using System;
using System.Collections.Generic;

namespace MineVik.Data.Security
{
    /// <summary>
    /// Static, so every member here is shared by all callers in the process. There is no per-user
    /// or per-thread instance.
    /// </summary>
    public static class DataFactory
    {
        /// <summary>
        /// Backing fields for the authentication properties below. They start out at the same
        /// values that ClearAuthentication restores.
        /// </summary>
        private static string _AuthenticatedUsername = null;
        private static string _AuthenticatedPassword = null;
        private static string _AuthenticatedEmpID = null;
        /// <summary>
        /// DateTime.MinValue serves as the "no expiration date known" value, both here and after
        /// ClearAuthentication.
        /// </summary>
        private static DateTime _AuthenticatedEmployeePasswordExpirationDate = DateTime.MinValue;
        /// <summary>
        /// Stored on its own and never computed from the other fields. It can be true while the
        /// username is still null unless the caller sets both.
        /// </summary>
        private static bool _IsAuthenticated = false;
        private static string _LocationID = null;

        //trusted data
        public static string AuthenticatedUsername { get => _AuthenticatedUsername; set => _AuthenticatedUsername = value; }
        /// <summary>
        /// The properties only pass values through to the static fields, with no locking or checks.
        /// A value set on any thread is what every later reader sees, until it is set again or
        /// cleared.
        /// </summary>
        public static string AuthenticatedPassword { get => _AuthenticatedPassword; set => _AuthenticatedPassword = value; }
        public static string AuthenticatedEmpID { get => _AuthenticatedEmpID; set => _AuthenticatedEmpID = value; }
        public static DateTime AuthenticatedEmployeePasswordExpirationDate { get => _AuthenticatedEmployeePasswordExpirationDate; set => _AuthenticatedEmployeePasswordExpirationDate = value; }
        public static string LocationID { get => _LocationID; set => _LocationID = value; }
        public static bool IsAuthenticated { get => _IsAuthenticated; set => _IsAuthenticated = value; }

        /// <summary>
        /// Sets authentication information back to it's default values
        /// </summary>
        public static void ClearAuthentication()
        {
            // Resets all six authentication values, LocationID included, to the same defaults as
            // the field initializers. Any later read acts as if no one has signed in.
            AuthenticatedUsername = null;
            AuthenticatedPassword = null;
            AuthenticatedEmpID = null;
            AuthenticatedEmployeePasswordExpirationDate = DateTime.MinValue;
            LocationID = null;
            IsAuthenticated = false;
        }

        //security
        #region UpdateDeviceInfo
        public static void UpdateDeviceInfoAsync(OceanBase ocean, string platform, string clientVersion, OceanAsyncCallback<bool> callback)
        {
            // Runs the blocking UpdateDeviceInfo on a thread-pool thread and returns at once. The
            // result reaches the caller only through the callback, on that pool thread.
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<bool> data = null;
                // The blocking call catches its own exceptions. If building the result still
                // fails, data stays null.
                try { data = new OceanAsyncResult<bool>(UpdateDeviceInfo(ocean, platform, clientVersion)); }
                finally
                {
                    // The callback runs in finally, so it fires even when the try block throws,
                    // though it then gets null. A null callback is allowed, and the work still
                    // runs.
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// Returns false both when the service reports false and when the call throws, so a caller
        /// cannot tell those two apart from the return value.
        /// </summary>
        public static bool UpdateDeviceInfo(OceanBase ocean, string platform, string clientVersion)
        {
            bool data = false;
            try
            {
                // A new proxy is built around the passed session on every call. No proxy is cached
                // or shared between calls.
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.UpdateDeviceInfo(platform, clientVersion);
            }
            catch (Exception ex)
            {
                // The exception is passed to ExceptionHandler and not rethrown here. Control then
                // falls through to return the default set above.
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region GetNewClientID
        /// <summary>
        /// Same thread-pool and callback pattern as UpdateDeviceInfoAsync, for requesting a new
        /// client ID.
        /// </summary>
        public static void GetNewClientIDAsync(OceanBase ocean, string clientName, string clientDescription, string clientPlatform, string clientSelfID, OceanAsyncCallback<string> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<string> data = null;
                try { data = new OceanAsyncResult<string>(GetNewClientID(ocean, clientName, clientDescription, clientPlatform, clientSelfID)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        public static string GetNewClientID(OceanBase ocean, string clientName, string clientDescription, string clientPlatform, string clientSelfID)
        {
            // The failure value is an empty string rather than null. Callers checking only for
            // null would treat a failed call as a real ID.
            string data = string.Empty;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.GetNewClientID(clientName, clientDescription, clientPlatform, clientSelfID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region AuthenticateUser2
        /// <summary>
        /// Takes an OceanServerSession rather than the wider OceanBase taken by the device,
        /// password and activation calls.
        /// </summary>
        public static void AuthenticateUser2Async(OceanServerSession ocean, string userName, string password, OceanAsyncCallback<AuthenticationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<AuthenticationResult> data = null;
                try { data = new OceanAsyncResult<AuthenticationResult>(AuthenticateUser2(ocean, userName, password)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        public static AuthenticationResult AuthenticateUser2(OceanServerSession ocean, string userName, string password)
        {
            // Stays null when the proxy call throws, so a null result means the attempt failed
            // before any answer came back.
            AuthenticationResult data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.AuthenticateUser2(userName, password);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region AuthenticateUser2
        /// <summary>
        /// Overload that authenticates with a Passcode instead of a username and password.
        /// Otherwise it follows the same async pattern.
        /// </summary>
        public static void AuthenticateUser2Async(OceanServerSession ocean, Passcode passcode, OceanAsyncCallback<AuthenticationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<AuthenticationResult> data = null;
                try { data = new OceanAsyncResult<AuthenticationResult>(AuthenticateUser2(ocean, passcode)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// Null on any exception, as in the username and password overload.
        /// </summary>
        public static AuthenticationResult AuthenticateUser2(OceanServerSession ocean, Passcode passcode)
        {
            AuthenticationResult data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.AuthenticateUser2(passcode);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region AuthenticateUser3
        public static void AuthenticateUser3Async(OceanServerSession ocean, string userName, string password, OceanAsyncCallback<AuthenticationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<AuthenticationResult> data = null;
                try { data = new OceanAsyncResult<AuthenticationResult>(AuthenticateUser3(ocean, userName, password)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// This overload returns AuthenticationResult2, a different type from the Passcode overload
        /// of AuthenticateUser3, which returns AuthenticationResult.
        /// </summary>
        public static AuthenticationResult2 AuthenticateUser3(OceanServerSession ocean, string userName, string password)
        {
            AuthenticationResult2 data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.AuthenticateUser3(userName, password);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region AuthenticateUser3
        /// <summary>
        /// Passcode form of AuthenticateUser3 with the same thread-pool and callback pattern.
        /// </summary>
        public static void AuthenticateUser3Async(OceanServerSession ocean, Passcode passcode, OceanAsyncCallback<AuthenticationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<AuthenticationResult> data = null;
                try { data = new OceanAsyncResult<AuthenticationResult>(AuthenticateUser3(ocean, passcode)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// Returns AuthenticationResult, or null if the proxy throws.
        /// </summary>
        public static AuthenticationResult AuthenticateUser3(OceanServerSession ocean, Passcode passcode)
        {
            AuthenticationResult data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.AuthenticateUser3(passcode);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region ChangeEmployeePassword
        /// <summary>
        /// Asynchronous password change. The callback receives the service's Result, or null on
        /// failure.
        /// </summary>
        public static void ChangeEmployeePasswordAsync(OceanBase ocean, string userName, string oldPassword, string newPassword, OceanAsyncCallback<Result> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<Result> data = null;
                try { data = new OceanAsyncResult<Result>(ChangeEmployeePassword(ocean, userName, oldPassword, newPassword)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// The user name and both passwords are passed straight to the proxy, with no checks here.
        /// A null Result means the call threw.
        /// </summary>
        public static Result ChangeEmployeePassword(OceanBase ocean, string userName, string oldPassword, string newPassword)
        {
            Result data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.ChangeEmployeePassword(userName, oldPassword, newPassword);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region ChangeEmployeePasswordUnprotected
        /// <summary>
        /// Same async shape as ChangeEmployeePasswordAsync, but routed to the proxy's Unprotected
        /// variant.
        /// </summary>
        public static void ChangeEmployeePasswordUnprotectedAsync(OceanBase ocean, string userName, string oldPassword, string newPassword, OceanAsyncCallback<Result> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<Result> data = null;
                try { data = new OceanAsyncResult<Result>(ChangeEmployeePasswordUnprotected(ocean, userName, oldPassword, newPassword)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// Differs from ChangeEmployeePassword only in which proxy method it calls. The failure
        /// value is also null.
        /// </summary>
        public static Result ChangeEmployeePasswordUnprotected(OceanBase ocean, string userName, string oldPassword, string newPassword)
        {
            Result data = null;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.ChangeEmployeePasswordUnprotected(userName, oldPassword, newPassword);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region DeactivateClient
        /// <summary>
        /// The callback receives the deactivation result enum wrapped in OceanAsyncResult.
        /// </summary>
        public static void DeactivateClientAsync(OceanBase ocean, OceanAsyncCallback<DataModel.Core.enumClientDeactivationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<DataModel.Core.enumClientDeactivationResult> data = null;
                try { data = new OceanAsyncResult<DataModel.Core.enumClientDeactivationResult>(DeactivateClient(ocean)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        public static DataModel.Core.enumClientDeactivationResult DeactivateClient(OceanBase ocean)
        {
            // On failure this returns the enum's default, the member whose underlying value is
            // zero. Callers cannot tell that apart from a real result with that value.
            DataModel.Core.enumClientDeactivationResult data = default(DataModel.Core.enumClientDeactivationResult);
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.DeactivateClient();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region ActivateClient
        /// <summary>
        /// Async activation with a caller-supplied activation key, which is passed on unchanged.
        /// </summary>
        public static void ActivateClientAsync(OceanBase ocean, string activationKey, OceanAsyncCallback<DataModel.Core.enumClientActivationResult> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<DataModel.Core.enumClientActivationResult> data = null;
                try { data = new OceanAsyncResult<DataModel.Core.enumClientActivationResult>(ActivateClient(ocean, activationKey)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        public static DataModel.Core.enumClientActivationResult ActivateClient(OceanBase ocean, string activationKey)
        {
            // Falls back to the zero-valued enum member on any exception, as DeactivateClient
            // does.
            DataModel.Core.enumClientActivationResult data = default(DataModel.Core.enumClientActivationResult);
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.ActivateClient(activationKey);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region GetAuthenticatedRights
        /// <summary>
        /// The callback receives the list of numeric rights for the session.
        /// </summary>
        public static void GetAuthenticatedRightsAsync(OceanBase ocean, OceanAsyncCallback<List<int>> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<List<int>> data = null;
                try { data = new OceanAsyncResult<List<int>>(GetAuthenticatedRights(ocean)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        public static List<int> GetAuthenticatedRights(OceanBase ocean)
        {
            // Starts as an empty list, so a failed call yields no rights rather than null.
            // HasRightsTo then answers false for every right.
            List<int> data = new List<int>();
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                // The proxy's list replaces the empty default outright. Whatever it returns,
                // including null, is what the caller gets.
                data = securityProxy.GetAuthenticatedRights();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region SendBadgeScanData
        /// <summary>
        /// Async wrapper that sends badge scan data, given as a single string, and reports a bool
        /// to the callback.
        /// </summary>
        public static void SendBadgeScanDataAsync(OceanBase ocean, string entityData, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<bool> data = null;
                try { data = new OceanAsyncResult<bool>(SendBadgeScanData(ocean, entityData)); }
                finally
                {
                    if (callback != null)
                    {
                        callback(data);
                    }
                }
            }));
        }

        /// <summary>
        /// False means either that the service answered false or that the call threw.
        /// </summary>
        public static bool SendBadgeScanData(OceanBase ocean, string entityData)
        {
            bool data = false;
            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                data = securityProxy.SendBadgeScanData(entityData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return data;
        }
        #endregion
        #region Digital Ink Licensing
        /// <summary>
        /// Unlike the wrappers above, this one uses no try/finally and no null check. A caller must
        /// pass a non-null callback, or invoking it throws on the pool thread.
        /// </summary>
        public static void GetDICaptureSessionAsync(OceanBase ocean, string sessionId, OceanAsyncCallback<Session> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                // GetDICaptureSession catches its own exceptions, so the result here holds either
                // the service's Session or the empty Session made below.
                OceanAsyncResult<Session> data = new OceanAsyncResult<Session>(GetDICaptureSession(ocean, sessionId));

                callback(data);
            }));
        }

        /// <summary>
        /// Fetches the capture session for the given id from the service.
        /// </summary>
        public static Session GetDICaptureSession(OceanBase ocean, string sessionId)
        {
            // A fresh, empty Session is the failure value, so callers receive a non-null object
            // even when the call throws.
            Session session = new Session();

            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                session = securityProxy.GetDICaptureSession(sessionId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return session;
        }

        /// <summary>
        /// The async name says ReleaseDICaptureSession, while the blocking method it runs is
        /// ReleaseCaptureLicense. The callback must be non-null, as in GetDICaptureSessionAsync.
        /// </summary>
        public static void ReleaseDICaptureSessionAsync(OceanBase ocean, string sessionId, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem((Action)(() =>
            {
                OceanAsyncResult<bool> data = new OceanAsyncResult<bool>(ReleaseCaptureLicense(ocean, sessionId));

                callback(data);
            }));
        }

        /// <summary>
        /// Calls the proxy's ReleaseDICaptureSession for the session id. Returns false if the
        /// service declines or the call throws.
        /// </summary>
        public static bool ReleaseCaptureLicense(OceanBase ocean, string sessionId)
        {
            bool result = false;

            try
            {
                SecurityProxy securityProxy = new SecurityProxy(ocean);
                result = securityProxy.ReleaseDICaptureSession(sessionId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }
        #endregion

        #region Misc Helpers
        /// <summary>
        /// Scans the list in order for the enum's underlying integer and stops at the first match.
        /// For example, with rights [3, 7, 12] and a right whose value is 7, it matches on the
        /// second element and returns true. An empty list returns false, and duplicates make no
        /// difference.
        /// </summary>
        public static bool HasRightsTo(List<int> rights, DataModel.AppRights.AvailableRightsEnumerations.AvailableRights right)
        {
            bool hasAccess = false;

            try
            {
                // The enum is turned into its integer once, because the rights list holds plain
                // ints from GetAuthenticatedRights.
                int nRight = (int)right;

                // If rights is null, the foreach throws a NullReferenceException. The catch below
                // handles it, and the method returns false.
                foreach(int authRight in rights)
                {
                    if(authRight == nRight)
                    {
                        // The break stops the scan at the first match, so later entries are not
                        // examined.
                        hasAccess = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return hasAccess;
        }
        #endregion
    }
}
