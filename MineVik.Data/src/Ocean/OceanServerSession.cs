/*
 * Wraps OceanBase with a server session: it keeps the key name and key for shared-access tokens
 * and a SessionState that tracks status, token and SaS token. BeginSession first makes a SaS token
 * when the server connects that way, then calls /Security/BeginSession and parses the reply into
 * enumBeginSessionResult. The retry overrides start a new session and reissue a failed request
 * once when the reply was null or the session is not Active. The async wrappers run the blocking
 * calls on the utility thread pool and hand the result to a callback. GetFullEnrollmentNumber
 * replaces Server.CustomerID with the full number the server returns.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean.Core;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;
using MineVik.DataModel.Core.Settings;
using MineVik.Utility;
using ThreadPool = MineVik.Utility.ThreadPool;

namespace MineVik.Data.Ocean
{
    public class OceanServerSession : OceanBase
    {
        #region Variables

        /// <summary>
        /// Key name and key used only to sign the SaS token in GetSasAuthenticationToken.
        /// </summary>
        string _Key;
        string _KeyName;
        /// <summary>
        /// Created with the object and kept for its lifetime, so header loads, saves and SaS tokens
        /// all act on the same state.
        /// </summary>
        SessionState _SessionState = new SessionState();

        #endregion Variables

        #region Properties

        /// <summary>
        /// True only for Active; every other status, including the one a new state starts with,
        /// counts as invalid.
        /// </summary>
        public bool IsSessionValid
        {
            get 
            {
                return _SessionState.Status == enumSessionStatus.Active;
            }
        }

        public enumSessionStatus SessionStatus 
        {
            get 
            {
                return _SessionState.Status;
            }
        }

        public string Token
        {
            get { return _SessionState.Token; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The server is also placed on the session state so that the state knows which server it
        /// belongs to.
        /// </summary>
        public OceanServerSession(Server server, string key_name, string key) : base(server)
        {
            try
            {
                _Key = key;
                _KeyName = key_name;
                _SessionState.Server = server;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion Constructors

        #region Session processing

        public override void SaveHeaders(WebHeaderCollection headers)
        {
            _SessionState.Save(headers);
        }

        public override void LoadHeaders(WebHeaderCollection headers)
        {
            _SessionState.Load(headers);
        }

        /// <summary>
        /// Retries only when retry is true and the reply was null or the session is not Active. The
        /// reissued request passes retry as false, so one call starts at most one new session. The
        /// BeginSession result is not checked, and the original responseBody is returned when no
        /// retry happens.
        /// </summary>
        public override byte[] RetryGetResponseBinary(bool nullResponse, bool retry, byte[] responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
        {
            if ((nullResponse || _SessionState.Status != enumSessionStatus.Active) && retry)
            {
                BeginSession();
                responseBody = GetResponseBinary(uri, method, body, false, progressCallback, contentType);
            }
            return responseBody;
        }

        public override async Task<string> RetryGetResponseString(bool nullResponse, bool retry, string responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
        {
            if ((nullResponse || _SessionState.Status != enumSessionStatus.Active) && retry)
            {
                BeginSession();
                responseBody = await GetResponseString(uri, method, body, false, progressCallback, contentType, DEFAULT_TIMEOUT);
            }
            return responseBody;
        }

        /// <summary>
        /// Overload for a binary body. The caller's timeout is passed through instead of
        /// DEFAULT_TIMEOUT.
        /// </summary>
        public override async Task<string> RetryGetResponseString(bool nullResponse, bool retry, string responseBody, Uri uri, byte[] body, OceanProgressCallback progressCallback, int timeout)
        {
            if ((nullResponse || _SessionState.Status != enumSessionStatus.Active) && retry)
            {
                BeginSession();
                responseBody = await GetResponseString(uri, body, false, progressCallback, timeout);
            }
            return responseBody;
        }

        public void BeginSessionAsync(OceanAsyncCallback<enumBeginSessionResult> callback)
        {
            // The callback runs in a finally block, so it is still called if building the result
            // throws, and in that case it gets null.
            ThreadPool.QueueUserWorkItem(() =>
                {
                    OceanAsyncResult<enumBeginSessionResult> result = null;
                    try
                    {
                        result = new OceanAsyncResult<enumBeginSessionResult>(BeginSession());
                    }
                    finally
                    {
                        callback(result);
                    }
                });
        }

        /// <summary>
        /// IsCancellationRequested is read only after BeginSession returns and is stored in the
        /// result. It does not stop the session request.
        /// </summary>
        public void BeginSessionAsync(OceanAsyncCallback<enumBeginSessionResult> callback, CancellationTokenSource source)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<enumBeginSessionResult> result = null;

                try
                {
                    result = new OceanAsyncResult<enumBeginSessionResult>(BeginSession(), source.IsCancellationRequested);
                }
                finally
                {
                    callback(result);
                }
            });
        }

        public enumBeginSessionResult BeginSession()
        {
            // Stays SessionExpired only if an exception is caught before the reply is parsed.
            enumBeginSessionResult result = enumBeginSessionResult.SessionExpired;

            try
            {
                // If a SaS token can't be made, the method returns SessionError without a network
                // call.
                if (!SetSaSTokenIfNeeded())
                {
                    result = enumBeginSessionResult.SessionError;
                    return result;
                }

                string query = "/Security/BeginSession";
                var uri = new Uri(BaseURL + query);
                // .Result blocks the calling thread until the request finishes, which is why the
                // async wrappers move this call onto a pool thread.
                string resultText = GetResponseString(uri, "GET", null, false, null, "text/xml", DEFAULT_TIMEOUT).Result;

                // The reply text must match an enumBeginSessionResult name or value. If it
                // doesn't, TryParse writes the enum's default value into result, so the
                // SessionExpired default is not kept.
                System.Enum.TryParse(resultText, out result);
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        public void GetFullEnrollmentNumberAsync(OceanAsyncCallback<string> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<string> result = null;
                
                try
                {
                    result = new OceanAsyncResult<string>(GetFullEnrollmentNumber());
                }
                finally
                {
                    callback(result);
                }
            });
        }

        public string GetFullEnrollmentNumber()
        {
            string fullEnrollmentNumber = string.Empty;

            try
            {
                //If the server is SaS and it didn't have a shortEnrollmentNumber, we cannot continue so return nothing.
                if (string.IsNullOrEmpty(Server.CustomerID) || !SetSaSTokenIfNeeded())
                {
                    // Returns string.Empty when CustomerID is null or empty, or when a required
                    // SaS token could not be made.
                    return fullEnrollmentNumber;
                }

                string query = "/Utility/GetFullEnrollmentNumber?shortEnrollmentNumber=" + Server.CustomerID;
                var uri = new Uri(BaseURL + query);
                fullEnrollmentNumber = GetResponseString(uri, "GET", null, false, null, XMLorJSON(), DEFAULT_TIMEOUT).Result;

                // The reply may be wrapped in quotes, as a JSON string is. For example, "\"ABC\""
                // becomes ABC. CustomerID is overwritten only if something is left after the
                // quotes are removed.
                if (!string.IsNullOrEmpty(fullEnrollmentNumber) && !string.IsNullOrEmpty(fullEnrollmentNumber.Replace("\"", string.Empty)))
                {
                    //Updating the server configured customer ID to the full enrollment number dynamically here allows all Ocean calls to seamlessly work
                    //on SaS servers where the developer configured the server's customer ID to be the short enrollment number.
                    fullEnrollmentNumber = fullEnrollmentNumber.Replace("\"", string.Empty);
                    Server.CustomerID = fullEnrollmentNumber;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return fullEnrollmentNumber;
        }

        private string GetSasAuthenticationToken()
        {
            string token = null;

            try
            {
                string resource = new UriBuilder("https", string.Format("{0}.servicebus.windows.net", Server.AZURE_NAMESPACE))
                {
                    Path = Server.GetRootPath()
                }
                .Uri.ToString();
                token = SharedAccessTokenGenerator.GetSharedAccessToken(_KeyName, _Key, resource, TimeSpan.FromHours(3));
            }
            catch(System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return token;
        }

        /// <summary>
        /// For SaS servers a new token is made on every call and stored on the session state, and
        /// false means it came back null or empty. Other connection types return true and leave the
        /// stored token unchanged.
        /// </summary>
        public bool SetSaSTokenIfNeeded()
        {
            if(Server.ConnectionType == ServerConnectionType.SaS)
            {
                _SessionState.SaSToken = GetSasAuthenticationToken();
                return !String.IsNullOrEmpty(_SessionState.SaSToken);
            }

            return true;
        }

        #endregion Session processing
    }
}
