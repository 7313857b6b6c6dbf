/*
 * Obtains and refreshes OAuth bearer tokens for the web API and keeps them in a TokenState that
 * SaveHeaders turns into an Authorization header. Password login and refresh both clear the old
 * state, post a form-style body to the token endpoint, classify the reply, and on success decode
 * the JWT payload for the employee id and password expiry. The Retry overrides and
 * RefreshTokenCheck use that state to fetch a new token with the stored credentials.
 * FeatureMinimumVersion maps each feature to the lowest server version that offers it.
 */
using System;
using System.Globalization;
using MineVik.Utility;
using System.Net;
using System.Net.Http;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Security;
using MineVik.MobileShared.Interfaces;

namespace MineVik.Data.Ocean
{
	public class OceanWebApi : OceanBase
	{
		/// <summary>
		/// Single shared holder of the current token; login and refresh reset it before requesting
		/// a new one, so a failed attempt leaves no token behind.
		/// </summary>
		private TokenState _TokenState = new TokenState();
		public string RefreshToken { get { return _TokenState.RefreshToken; } }
		public string EmployeeId { get { return _TokenState.EmployeeId; } }
		public DateTime PasswordPasswordExpirationDate { get { return _TokenState.PasswordExpiration; } }
		public string CloudWebApiBaseURL { get { return Server.GetCloudWebApiUri (); } }

		public OceanWebApi (Server server) : base (server)
		{
		}

		public override void SaveHeaders (WebHeaderCollection headers)
		{
			_TokenState.Save (headers);
		}

		public void ClearTokenState ()
		{
			_TokenState.Reset ();
		}

		/// <summary>
		/// Refreshes only inside the last half minute before expiry. TokenExpirationDate returns
		/// the current time once the token is past or unset, so minutes is then 0 and no refresh
		/// runs. Example: expiry 20 s ahead gives 0.33 minutes and a refresh.
		/// </summary>
		public override void RefreshTokenCheck ()
		{
			base.RefreshTokenCheck ();
			var minutes = (_TokenState.TokenExpirationDate - DateTime.UtcNow).TotalMinutes;
			if (minutes > 0 && minutes <= 0.5)
			{
				GetRefreshAccessToken ();
			}
		}

		/// <summary>
		/// Gets a new token and repeats the request once when the first attempt gave no response or
		/// the token has expired, but only if retry is set. The repeated call passes false as its
		/// fourth argument; otherwise the original responseBody is returned unchanged.
		/// </summary>
		public override byte[] RetryGetResponseBinary (bool nullResponse, bool retry, byte[] responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
		{
			if ((nullResponse || _TokenState.TokenExpired) && retry)
			{
				GetAccessToken ();
				responseBody = GetResponseBinary (uri, method, body, false, progressCallback, contentType);
			}
			return responseBody;
		}

		public async override Task<string> RetryGetResponseString (bool nullResponse, bool retry, string responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
		{
			if ((nullResponse || _TokenState.TokenExpired) && retry)
			{
				GetAccessToken ();
				responseBody = await GetResponseString (uri, method, body, false, progressCallback, contentType, DEFAULT_TIMEOUT);
			}
			return responseBody;
		}

		public async override Task<string> RetryGetResponseString(bool nullResponse, bool retry, string responseBody, Uri uri, byte[] body, OceanProgressCallback progressCallback, int timeout)
		{
			if ((nullResponse || _TokenState.TokenExpired) && retry)
			{
				GetAccessToken ();
				responseBody = await GetResponseString (uri, body, false, progressCallback, timeout);
			}
			return responseBody;
		}

		/// <summary>
		/// Rebuilds the login from the stored username and the base64 encrypted password,
		/// decrypting it before use; the overload below encrypts and stores it again.
		/// </summary>
		private void GetAccessToken ()
		{
			var username = DataFactory.AuthenticatedUsername;
			var crypto = new OceanCrypto(this);
			var password = crypto.DecryptBase64DataString (DataFactory.AuthenticatedPassword);
			GetAccessToken (username, password);
		}

        /// <summary>
        /// Expects the password already encrypted and base64 encoded, and decrypts it on a pool
        /// thread. The callback runs in the finally block, so it still runs if decryption or login
        /// throws, and then receives null.
        /// </summary>
        public void GetAccessTokenWithEncryptPasswordAsync(string username, string password, OceanAsyncCallback<AuthenticationResult> callback)
        {
            ThreadPool.QueueUserWorkItem(
               () =>
               {
                   OceanAsyncResult<AuthenticationResult> asyncResult = null;

                   try
                   {
                       var crypto = new OceanCrypto(this);
                       password = crypto.DecryptBase64DataString(password);
                       asyncResult = new OceanAsyncResult<AuthenticationResult>(GetAccessToken(username, password));
                   }
                   finally
                   {
                       if (callback != null)
                           callback(asyncResult);
                   }
               });
        }

		/// <summary>
		/// Same as the method above but with a plain password. A thrown exception still reaches the
		/// callback as a null result.
		/// </summary>
		public void GetAccessTokenAsync (string username, string password, OceanAsyncCallback<AuthenticationResult> callback)
		{
			ThreadPool.QueueUserWorkItem (
				() =>
				{
					OceanAsyncResult <AuthenticationResult> asyncResult = null;

					try
					{
						asyncResult = new OceanAsyncResult<AuthenticationResult> (GetAccessToken (username, password));
					}
					finally
					{
						if (callback != null)
							callback (asyncResult);
					}
				});
		}

		/// <summary>
		/// Stores the username and encrypted password before the request, so later token renewals
		/// can reuse them. An empty reply or a caught exception returns the default result with
		/// error None. The literal words AccessDenied and PasswordExpired map straight to errors.
		/// Any other text goes to ProcessToken. The call blocks on the async request through
		/// Result.
		/// </summary>
		public AuthenticationResult2 GetAccessToken (string userName, string password)
		{
			AuthenticationResult2 output = new AuthenticationResult2{ AuthenticationError = enumAuthenticationError.None };
			try
			{
				ClearTokenState ();
				DataFactory.AuthenticatedUsername = userName;
				OceanCrypto crypto = new OceanCrypto (this);
				DataFactory.AuthenticatedPassword = Convert.ToBase64String (crypto.EncryptData (System.Text.Encoding.UTF8.GetBytes(password)));

                string relativeUri = "/wsc/oauth/token";
				Uri uri = new Uri (CloudWebApiBaseURL + relativeUri); 
				// Form-style body with each value URL-encoded; the client id and activation key
				// from Server act as the OAuth client credentials.
				string body = "grant_type=password&username=" + WebUtility.UrlEncode(userName) + "&password=" + WebUtility.UrlEncode(password) + "&client_id=" + WebUtility.UrlEncode(Server.ClientID) + "&client_secret=" + WebUtility.UrlEncode(Server.ActivationKey) + "&scope=minevik";

                Debug.WriteLine ("Request Uri: {0}, Content-Length: {1} \r\n", uri ==null? "null" : uri.ToString(), body==null? 0 : body.Length);
                string responseString = GetAuthResponseString(uri, body).Result;
				if (!string.IsNullOrEmpty (responseString))
				{
					if (responseString.Equals ("AccessDenied"))
					{
						output.AuthenticationError = enumAuthenticationError.AccessDenied;
					}
					else if (responseString.Equals ("PasswordExpired"))
					{
						output.AuthenticationError = enumAuthenticationError.PasswordExpired;
					}
					else
					{
						return ProcessToken (responseString);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException (e, true);
			}
			return output;
		}

		/// <summary>
		/// Does nothing when the server is already in direct-connect mode, and in that case the
		/// callback is never called.
		/// </summary>
		public void ConvertToDirectConnect (OceanAsyncCallback<OceanServerInfo> callback)
		{
			if (!Server.DirectConnectWebApi)
			{
				GetSecureOceanServerInfoAsync (callback);
			}
		}

		public void GetSecureOceanServerInfoAsync (OceanAsyncCallback<OceanServerInfo> callback)
		{
			ThreadPool.QueueUserWorkItem (
				() =>
				{
					OceanAsyncResult <OceanServerInfo> asyncResult = null;

					try
					{
						asyncResult = new OceanAsyncResult<OceanServerInfo> (GetSecureOceanServerInfo ());
					}
					finally
					{
						if (callback != null)
							callback (asyncResult);
					}
				});
		}

		/// <summary>
		/// Uses BaseURL rather than the cloud API address. Returns null when the reply is empty or
		/// any exception is handled.
		/// </summary>
		public OceanServerInfo GetSecureOceanServerInfo ()
		{
			OceanServerInfo output = null;
			try
			{
                string relativeUri = "/WebServiceInfo/GetSecureOceanServerInfo";
				Uri uri = new Uri (this.BaseURL.ToString() + relativeUri);
				string responseString = GetResponseString (uri);
				if (!string.IsNullOrEmpty (responseString))
				{
					output = Newtonsoft.Json.JsonConvert.DeserializeObject<OceanServerInfo> (responseString);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException (e, true);
			}
			return output;
		}

		public void GetRefreshAccessTokenAsync (OceanAsyncCallback<AuthenticationResult> callback)
		{
			ThreadPool.QueueUserWorkItem (
				() =>
				{
					OceanAsyncResult <AuthenticationResult> asyncResult = null;

					try
					{
						asyncResult = new OceanAsyncResult<AuthenticationResult> (GetRefreshAccessToken ());
					}
					finally
					{
						if (callback != null)
							callback (asyncResult);
					}
				});
		}

		/// <summary>
		/// Reads the refresh token before ClearTokenState empties it; the order matters because the
		/// body needs the old value. Replies are classified the same way as in password login.
		/// </summary>
		public AuthenticationResult2 GetRefreshAccessToken ()
		{
			AuthenticationResult2 output = new AuthenticationResult2{ AuthenticationError = enumAuthenticationError.None };
			try
			{
				string refreshToken = RefreshToken;
				ClearTokenState ();

                string relativeUri = "/wsc/oauth/token";
				Uri uri = new Uri (CloudWebApiBaseURL + relativeUri);
				string body = "grant_type=refresh_token&refresh_token=" + WebUtility.UrlEncode(refreshToken) + "&client_id=" + WebUtility.UrlEncode(Server.ClientID) + "&client_secret=" + WebUtility.UrlEncode(Server.ActivationKey) + "&scope=minevik";

                Debug.WriteLine ("Request Uri: {0}, Content-Length: {1} \r\n", uri ==null? "null" : uri.ToString(), body==null? 0 : body.Length);

                string responseString = GetAuthResponseString(uri, body).Result;
				if (!string.IsNullOrEmpty (responseString))
				{
					if (responseString.Equals ("AccessDenied"))
					{
						output.AuthenticationError = enumAuthenticationError.AccessDenied;
					}
					else if (responseString.Equals ("PasswordExpired"))
					{
						output.AuthenticationError = enumAuthenticationError.PasswordExpired;
					}
					else
					{
						return ProcessToken (responseString);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException (e, true);
			}
			return output;
		}

		/// <summary>
		/// Builds an HttpClient with only scheme and host, adding the port only in direct-connect
		/// mode, and posts to the path alone, so any query string in uri is dropped. A 200 reply
		/// returns the body. A 400 or 401 reply returns the JSON "error" field, for example
		/// invalid_client. Any other status, or any exception, including a missing "error" field,
		/// returns an empty string.
		/// </summary>
		private async Task <string> GetAuthResponseString(Uri uri, string body)
		{
			string result = string.Empty;
			try
			{
				HttpClient hc = new HttpClient();
				if (Server.DirectConnectWebApi)
				{
					hc.BaseAddress= new Uri(uri.Scheme + "://" + uri.DnsSafeHost + ":" + uri.Port.ToString());
				}
				else
				{
					hc.BaseAddress= new Uri(uri.Scheme + "://" + uri.DnsSafeHost);
				}
				var requestMsg = new HttpRequestMessage(HttpMethod.Post, uri.AbsolutePath);

				if(!string.IsNullOrEmpty(body))
					requestMsg.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

				var response = await hc.SendAsync(requestMsg);

				if (response != null)
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						result = response.Content.ReadAsStringAsync ().Result;
					}
					else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
					{
						var jo = JObject.Parse (response.Content.ReadAsStringAsync ().Result);
						result = jo ["error"].ToString ();
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHandler.HandleException (e, true);
			}
			return result;
		}

		/// <summary>
		/// Starts from AccessDenied so unknown error codes stay AccessDenied. Success needs both
		/// error and description empty; only then is the token parsed into _TokenState and the
		/// employee id and password expiry copied out. Example: a bare "invalid_client" is not
		/// JSON, so it becomes the error and maps to ClientIDOrSecretKeyInvalid.
		/// </summary>
		private AuthenticationResult2 ProcessToken (string response)
		{
			AuthenticationResult2 output = new AuthenticationResult2 {AuthenticationError = enumAuthenticationError.AccessDenied};
			WebApiAccessToken accessToken = response.TrimStart ().StartsWith ("{") ? Newtonsoft.Json.JsonConvert.DeserializeObject<WebApiAccessToken> (response) : null;
			// A bare error word from a 400 or 401 answer is taken as the error code.
			string error = accessToken != null ? accessToken.Error : response;
			string errorDescription = accessToken != null ? accessToken.ErrorDescription : null;

			if (string.IsNullOrEmpty (error) && string.IsNullOrEmpty (errorDescription))
			{
				_TokenState.ParseToken (accessToken);

				output.AuthenticatedEmpID = EmployeeId;
				output.IsAuthenticated = true;
				output.AuthenticationError = enumAuthenticationError.None;
				output.PasswordExpirationDate = PasswordPasswordExpirationDate;
			}
			else
			{
				if(string.Compare(error, "invalid_client") == 0)
				{
					output.AuthenticationError = enumAuthenticationError.ClientIDOrSecretKeyInvalid;
				}
				else if(string.Compare(error, "invalid_request") == 0)
				{
					output.AuthenticationError = enumAuthenticationError.AccessDenied;
				}
				else if(string.Compare(error, "unauthorized_client") == 0)
				{
					output.AuthenticationError = enumAuthenticationError.AccessRevoked;
				}
			}
			return output;
		}

		/// <summary>
		/// Features not listed in the switch return null. Several groups share one version, so
		/// moving a feature means moving its case label to another group.
		/// </summary>
		public override Version FeatureMinimumVersion (OceanFeature feature)
		{
			Version minimumVersion = null;

			switch (feature)
			{
                // Minimum version 5.0.4380.0
                case OceanFeature.MineVik_Android:
                case OceanFeature.Authenticate_User_2:
                case OceanFeature.Entity_Images:
                case OceanFeature.Appointment_Counts_For_Location_And_Date_Range:
                case OceanFeature.Image_Info_By_Time_Point:
                case OceanFeature.Employee_List:
                case OceanFeature.Non_Patient_List:
                case OceanFeature.Aquarium:
                case OceanFeature.Super_Questionnaire:
					minimumVersion = new Version (5, 0, 4380, 0);
					break;

				// Minimum version 5.5.2717.0
				case OceanFeature.Aquarium3:
					minimumVersion = new Version (5, 5, 2717, 0);
					break;

				// Minimum version 5.5.4735.0
				case OceanFeature.Update_DeviceInfo:
					minimumVersion = new Version (5, 5, 4735, 0);
					break;

				// Minimum version 5.5.4497.0
				case OceanFeature.Treatment_Card_Field_Lookup_Items:
				case OceanFeature.Treatment_Card_Add_Comment_Entry:
				case OceanFeature.Treatment_Card_Layout_Fields2:
                case OceanFeature.Treatment_Card_Colors:
					minimumVersion = new Version (5, 5, 4497, 0);
					break;

				// Minimum version 5.5.4985.0
				case OceanFeature.Care_Calls:
					minimumVersion = new Version (5, 5, 4985, 0);
					break;

				//  Minimum version 7.0.5567.0
				case OceanFeature.Treatment_Card_Image_Capture:
					minimumVersion = new Version (7, 0, 5567, 0);
					break;

				// Minimum version 8.0.5900.22587
				case OceanFeature.Treatment_Card_Most_Recent:
					minimumVersion = new Version (8, 0, 5900, 22587);
					break;


                // Minimum version 8.0.0.0
                case OceanFeature.Capture_Signature:
                    minimumVersion = new Version(8, 0, 0, 0);
                    break;
                // Minimum version 8.0.6296.0
                case OceanFeature.PhoneNumbers_For_PersonID2:
                    minimumVersion = new Version(8, 0, 6296, 0);
                    break;

                // Minimum version 9.0.0.0
                case OceanFeature.Authenticate_User_3:
                case OceanFeature.Voice_Command:
                case OceanFeature.Aquarium_Share:
                case OceanFeature.Ceph_Tracing:
                case OceanFeature.Tooth_Chart_View_List:
                case OceanFeature.TwoWay_Questionnaire:
                case OceanFeature.ScanPatientBadge:
                    minimumVersion = new Version(9, 0, 0, 0);
                    break;

				// Minimum version 10.0.0.0
				case OceanFeature.PatientComments:
				case OceanFeature.MultiSpecialty:
				case OceanFeature.SigningDocuments:
				case OceanFeature.UploadingDocuments:
				case OceanFeature.PatientSignIn:
				case OceanFeature.PatientImageCapture:
				case OceanFeature.DoctorHistoryContactsExtraInfo:
					minimumVersion = new Version (10, 0, 0, 0);
					break;

				case OceanFeature.DirectConnectApi:
					minimumVersion = new Version (10, 1, 0, 0);
					break;

				case OceanFeature.ChangeEmployeePasswordUnprotected:
					minimumVersion = new Version (10, 1, 7235, 0);
					break;

				case OceanFeature.PatientProgressImageCapture:
                case OceanFeature.PatientSignInFacialRecognition:
				case OceanFeature.SchedulePatientAppointment:
                case OceanFeature.LightBarChair:
                case OceanFeature.SecureMessage:
					minimumVersion = new Version (10, 5, 0, 0);
					break;
			}
			return minimumVersion;
		}
	}
	/// <summary>
	/// Claim names read from the decoded JWT payload; the JsonProperty strings must match the claim
	/// keys exactly or the properties stay at their defaults.
	/// </summary>
	public class WebApiTokenPayload
	{
		[Newtonsoft.Json.JsonProperty("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid")]
		public string Sid { get; set; } 	//EmployeeID

		[Newtonsoft.Json.JsonProperty("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")]
		public string Name { get; set; }

		[Newtonsoft.Json.JsonProperty("passwordexpiration")]
		public DateTime PasswordExpiration { get; set; }

		[Newtonsoft.Json.JsonProperty("as:client_id")]
		public string ClientId { get; set; }

        [Newtonsoft.Json.JsonProperty("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")]
        public System.Collections.Generic.List<string> Roles { get; set; }

		[Newtonsoft.Json.JsonProperty("tokentype")]
		public string TokenType { get; set; }

		[Newtonsoft.Json.JsonProperty("scope")]
		public string Scope { get; set; }

		/// <summary>
		/// In the JWT standard, nbf and exp are Unix-time seconds.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("nbf")]
		public int NBF { get; set; }

		[Newtonsoft.Json.JsonProperty("exp")]
		public int EXP { get; set; }

		[Newtonsoft.Json.JsonProperty("iss")]
		public string Issuer { get; set; }

		[Newtonsoft.Json.JsonProperty("aud")]
		public string Audience { get; set; }
	}

	/// <summary>
	/// Holds the current access token and values taken from it; a default DateTime in
	/// _ExpirationUTC means no token has been parsed since the last Reset.
	/// </summary>
	public class TokenState
	{
		private string _Token = string.Empty;
		private string _TokenType = string.Empty;
		private string _RefreshToken = string.Empty;
		private string _EmployeeId = string.Empty;
		private DateTime _ExpirationUTC;
		private DateTime _PasswordExpiration;

		/// <summary>
		/// Leaves _PasswordExpiration as it was; only the token fields and expiry are cleared.
		/// </summary>
		public void Reset ()
		{
			_Token = string.Empty;
			_TokenType = string.Empty;
			_RefreshToken = string.Empty;
			_EmployeeId = string.Empty;
			_ExpirationUTC = new DateTime ();
		}

		public string Token { get { return _Token; } }
		public string RefreshToken { get { return _RefreshToken; } }
		public string EmployeeId { get { return _EmployeeId; } }
		public DateTime PasswordExpiration { get { return _PasswordExpiration; } }

		/// <summary>
		/// False while no expiry is set, so an unset token never counts as expired; true only once
		/// the current UTC time is past the expiry.
		/// </summary>
		public bool TokenExpired
		{
			get
			{
				if (_ExpirationUTC != new DateTime () && DateTime.Compare (DateTime.UtcNow, _ExpirationUTC) > 0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Returns the real expiry only while it is set and not yet passed; otherwise it returns
		/// now, which makes the remaining time zero for RefreshTokenCheck.
		/// </summary>
		public DateTime TokenExpirationDate
		{
			get
			{
				if (_ExpirationUTC != new DateTime () && DateTime.Compare (DateTime.UtcNow, _ExpirationUTC) <= 0)
					return _ExpirationUTC;
				return DateTime.UtcNow;
			}
		}

		/// <summary>
		/// A null token leaves all state unchanged. The token type gets a capital first letter, so
		/// bearer becomes Bearer for the Authorization header. The expiry string is parsed with the
		/// current culture and converted to UTC. The access token must hold at least two
		/// dot-separated parts, since the second is decoded as the payload.
		/// </summary>
		public void ParseToken (WebApiAccessToken token)
		{
			if (token != null)
			{
				_Token = token.AccessToken;
				if (!string.IsNullOrEmpty(token.TokenType))
					_TokenType = token.TokenType.Substring(0, 1).ToUpper() + token.TokenType.Substring(1);
				_RefreshToken =  token.RefreshToken;
				_ExpirationUTC = DateTime.Parse (token.ExpiresDateTime).ToUniversalTime ();

				string[] base64URLArray = _Token.Split (new char[] { '.' });
				// JWT segments are base64url without padding. This maps '-' and '_' back to '+'
				// and '/' and pads to a multiple of 4: a length of 10 gets two '='.
				string payloadSegment = base64URLArray [1].Replace ('-', '+').Replace ('_', '/');
				// Throws a FormatException if the segment is still not valid base64 after padding.
				byte[] base64Array = Convert.FromBase64String (payloadSegment.PadRight (payloadSegment.Length + (4 - payloadSegment.Length % 4) % 4, '='));
				string payloadJson = System.Text.Encoding.UTF8.GetString (base64Array, 0, base64Array.Length);

				WebApiTokenPayload payload = new WebApiTokenPayload ();
                try
                {
                    // A JsonReaderException here, as with a passwordexpiration text DateTime
                    // cannot read, sends parsing down the fallback path below.
                    payload = Newtonsoft.Json.JsonConvert.DeserializeObject<WebApiTokenPayload>(payloadJson);
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    // it may contains format like this: "passwordexpiration" : "9/22/2015 2:17:00 PM"
                    // we used to JObject to parse it
                    var joToken = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(payloadJson);
                    // Takes the expiry text out, parses the rest of the payload, then tries every
                    // date pattern from ILocalize with the invariant culture; if none matches,
                    // PasswordExpiration keeps its default.
                    var passwordExpiration =  joToken.Property("passwordexpiration").Value.ToString();
                    joToken.Property("passwordexpiration").Remove();
                    payloadJson = joToken.ToString();
                    payload = Newtonsoft.Json.JsonConvert.DeserializeObject<WebApiTokenPayload>(payloadJson);
                    DateTime parsePasswordExpiration;
                    var formats = DependencyService.Get<ILocalize>().GetAllDateTimePatterns();
                    if (DateTime.TryParseExact(passwordExpiration, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsePasswordExpiration))
                    {
                        payload.PasswordExpiration = parsePasswordExpiration;
                    }
                }
				// A year of 1999 is rewritten to 9999, keeping month, day and time of day; for
				// example 1999-12-31 23:59:00 becomes 9999-12-31 23:59:00.
				if (payload.PasswordExpiration.Year == 1999)
				{
					payload.PasswordExpiration = new DateTime (9999, payload.PasswordExpiration.Month, payload.PasswordExpiration.Day, payload.PasswordExpiration.Hour, payload.PasswordExpiration.Minute, payload.PasswordExpiration.Second);
				}

				_EmployeeId = payload.Sid;
				_PasswordExpiration = payload.PasswordExpiration;
			}
		}

		/// <summary>
		/// Sets the header by indexer, so an existing header of that name is replaced; always
		/// returns true.
		/// </summary>
		public static bool SaveHeader (WebHeaderCollection headers, string name, string value)	//where value can be "Authorization", "Bearer " + _Token
		{
			headers [name] = value;
			return true;
		}

		/// <summary>
		/// Writes "Type token", for example "Bearer abc", only when headers is not null and a token
		/// exists. Returns whether the header was written; exceptions are handled and give false.
		/// </summary>
		public bool Save (WebHeaderCollection headers)
		{
			bool output = false;
			try
			{
				if (headers != null && !string.IsNullOrEmpty (_Token))
				{
					SaveHeader (headers, "Authorization", _TokenType + " " + _Token);
					output = true;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException (e, true);
			}
			return output;
		}
	}
}
