/*
 * Wraps the server's /Security endpoints: device info, user authentication, password changes,
 * client ID issue and activation, item and rights lookups, badge scans and capture sessions. Each
 * method builds an action path, appends it to Ocean.BaseURL and gets the reply through
 * Ocean.GetResponseString. The reply is decoded as XML when Ocean.IsOceanServerSession() is true
 * and as JSON otherwise, though some calls always use JSON. User names and passwords are encrypted
 * with OceanCrypto or hashed before they go into the query string. Most methods catch exceptions,
 * pass them to ExceptionHandler and return the default value they started with, which is also what
 * an empty reply gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;
using System.Xml.Linq;

using MineVik.Utility;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Licensing;
using MineVik.DataModel;
using MineVik.Data.Ocean.Core;

using Result = MineVik.DataModel.Result;

namespace MineVik.Data.Ocean
{
    public class SecurityProxy: ProxyBase
    {
        #region Constructror
        public SecurityProxy(OceanBase ocean): base(ocean)
        {
        }
        #endregion

        #region Device
        /// <summary>
        /// Sends platform and client version as a serialized parameter list and returns the
        /// server's boolean, or false on an empty reply. There is no exception handling here, so
        /// failures in serialization, the request or parsing reach the caller.
        /// </summary>
        public bool UpdateDeviceInfo(string platform, string clientVersion)
        {
            bool result = false;

            string action = "/Security/UpdateDeviceInfo";
            // BaseURL is turned into a string and the action is appended directly, so every action
            // starts with a slash and carries its own query string.
            Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

            CmdParams cmdParams = new CmdParams();
            CmdParam cmdParam = new CmdParam();
            cmdParam.Name = "platform";
            cmdParam.Value = platform;
            cmdParams.Add(cmdParam);
            CmdParam cmdParam2 = new CmdParam();
            cmdParam2.Name = "clientVersion";
            cmdParam2.Value = clientVersion;
            cmdParams.Add(cmdParam2);

            // The body format follows the session type, matching how the reply is decoded below.
            string data = (this.Ocean.IsOceanServerSession() ? SerializationHelpers.SerializeObjectToXmlString(cmdParams) : JsonConvert.SerializeObject(cmdParams));

            // This overload takes the serialized body as its second argument; most other calls
            // here pass only the URL.
            string responseString = this.Ocean.GetResponseString(url, data);

            if(!string.IsNullOrEmpty(responseString))
            {
                if(this.Ocean.IsOceanServerSession())
                {
                    // An empty reply skips decoding and leaves false.
                    result = SerializationHelpers.DeserializeObjectFromXmlString<bool>(responseString);
                }
                else
                {
                    result = JsonConvert.DeserializeObject<bool>(responseString);
                }
            }

            return result;
        }
        #endregion

        #region Authentication
        /// <summary>
        /// Authenticates with the user name encrypted by OceanCrypto and the password replaced by a
        /// hash. Returns an empty AuthenticationResult when the reply is empty or any step throws.
        /// </summary>
        public AuthenticationResult AuthenticateUser(string userName, string password)
        {
            // Starts as a new empty object so callers get an object rather than null when the call
            // fails.
            AuthenticationResult result = new AuthenticationResult();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                userName = ocnCrypto.EncryptBase64DataString(userName);
                // Only the hash from CryptoHelpers.GetHash goes into the URL; the password as
                // given does not.
                password = CryptoHelpers.GetHash(password, 20);

                string action = "/Security/AuthenticateUser?userNameEnc={userNameEnc}&passwordHash={passwordHash}";
                // Each placeholder in the template gets its own ReplaceValue call, and the name
                // passed must match the text inside the braces.
                action = ReplaceValue(action, "userNameEnc", userName);
                action = ReplaceValue(action, "passwordHash", password);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if(!string.IsNullOrEmpty(responseString))
                {
                    if(this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<AuthenticationResult>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<AuthenticationResult>(responseString);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the passcode's password as it stands, together with the encrypted user name, to
        /// the AuthenticateUser2 endpoint.
        /// </summary>
        public AuthenticationResult AuthenticateUser2(DataModel.Settings.Passcode passcode)
        {
            AuthenticationResult result = new AuthenticationResult();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string userNameEnc = ocnCrypto.EncryptBase64DataString(passcode.Username);
                // These shared credentials are stored before the request, so they stay set even
                // when authentication fails or throws.
                Security.DataFactory.AuthenticatedUsername = passcode.Username;
                Security.DataFactory.AuthenticatedPassword = passcode.Password;

                //----- passcode is already encrypted

                string action = "/Security/AuthenticateUser2?userNameEnc={userNameEnc}&passwordEnc={passwordEnc}";
                action = ReplaceValue(action, "userNameEnc", userNameEnc);
                action = ReplaceValue(action, "passwordEnc", passcode.Password);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<AuthenticationResult>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<AuthenticationResult>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Overload for plain credentials: both the user name and the password are encrypted here,
        /// then sent the same way as in the passcode overload.
        /// </summary>
        public AuthenticationResult AuthenticateUser2(string userName, string password)
        {
            AuthenticationResult result = new AuthenticationResult();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string userNameEnc = ocnCrypto.EncryptBase64DataString(userName);
                password = ocnCrypto.EncryptBase64DataString(password);
                // The encrypted password is stored, not the one given, so AuthenticatedPassword
                // holds the same form the request sends.
                Security.DataFactory.AuthenticatedUsername = userName;
                Security.DataFactory.AuthenticatedPassword = password;


                string action = "/Security/AuthenticateUser2?userNameEnc={userNameEnc}&passwordEnc={passwordEnc}";
                action = ReplaceValue(action, "userNameEnc", userNameEnc);
                action = ReplaceValue(action, "passwordEnc", password);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<AuthenticationResult>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<AuthenticationResult>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Same flow as AuthenticateUser2 with a passcode, but it calls AuthenticateUser3 and
        /// decodes into AuthenticationResult2.
        /// </summary>
        public AuthenticationResult2 AuthenticateUser3(DataModel.Settings.Passcode passcode)
        {
            AuthenticationResult2 result = new AuthenticationResult2();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string userNameEnc = ocnCrypto.EncryptBase64DataString(passcode.Username);
                Security.DataFactory.AuthenticatedUsername = passcode.Username;
                Security.DataFactory.AuthenticatedPassword = passcode.Password;

                //----- passcode is already encrypted

                string action = "/Security/AuthenticateUser3?userNameEnc={userNameEnc}&passwordEnc={passwordEnc}";
                action = ReplaceValue(action, "userNameEnc", userNameEnc);
                action = ReplaceValue(action, "passwordEnc", passcode.Password);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<AuthenticationResult2>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<AuthenticationResult2>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Plain-credential variant of AuthenticateUser3; it encrypts both values and stores the
        /// plain user name with the encrypted password.
        /// </summary>
        public AuthenticationResult2 AuthenticateUser3(string userName, string password)
        {
            AuthenticationResult2 result = new AuthenticationResult2();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string userNameEnc = ocnCrypto.EncryptBase64DataString(userName);
                password = ocnCrypto.EncryptBase64DataString(password);
                Security.DataFactory.AuthenticatedUsername = userName;
                Security.DataFactory.AuthenticatedPassword = password;


                string action = "/Security/AuthenticateUser3?userNameEnc={userNameEnc}&passwordEnc={passwordEnc}";
                action = ReplaceValue(action, "userNameEnc", userNameEnc);
                action = ReplaceValue(action, "passwordEnc", password);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<AuthenticationResult2>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<AuthenticationResult2>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Chooses one of three encodings for the credentials before filling the template; the
        /// reply is decoded by session type into a Result, which stays empty on failure.
        /// </summary>
        public Result ChangeEmployeePassword(string userName, string oldPassword, string newPassword)
        {
            Result result = new Result();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string action = "/Security/ChangeEmployeePassword?userNameEnc={userNameEnc}&oldPasswordEnc={oldPasswordEnc}&newPasswordEnc={newPasswordEnc}";
                // Server sessions encrypt all three values with EncryptData and Base64-encode the
                // resulting bytes.
                if (this.Ocean.IsOceanServerSession())
                {
                    userName = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(userName)));
                    oldPassword = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(oldPassword)));
                    newPassword = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(newPassword)));
                }
                else if (!this.Ocean.FeatureSupported(OceanFeature.ChangeEmployeePasswordUnprotected))
                {
                    // When the server lacks ChangeEmployeePasswordUnprotected, both passwords are
                    // hashed and the user name is sent as given.
                    oldPassword = CryptoHelpers.GetHash(oldPassword, 20);
                    newPassword = CryptoHelpers.GetHash(newPassword, 20);
                }
                else
                {
                    // When the feature is supported, the plain values go under the parameter names
                    // userName, oldPassword and newPassword. The placeholder names stay the same,
                    // so the ReplaceValue calls below serve both templates.
                    action = "/Security/ChangeEmployeePassword?userName={userNameEnc}&oldPassword={oldPasswordEnc}&newPassword={newPasswordEnc}";
                }

                action = ReplaceValue(action, "userNameEnc", userName);
                action = ReplaceValue(action, "oldPasswordEnc", oldPassword);
                action = ReplaceValue(action, "newPasswordEnc", newPassword);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<Result>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<Result>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Calls the unprotected endpoint with plain credentials and the client ID; the reply is
        /// always decoded as JSON.
        /// </summary>
        public Result ChangeEmployeePasswordUnprotected(string userName, string oldPassword, string newPassword)
        {
            Result result = new Result();

            try
            {
                OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);

                string action = "/Security/ChangeEmployeePasswordUnprotected?clientId={clientId}&userName={userName}&oldPassword={oldPassword}&newPassword={newPassword}";
                // Guid.Parse throws on a client ID that is not a GUID, which is caught below and
                // returns an empty Result. The "B" format writes the id with braces and hyphens.
                action = ReplaceValue(action, "clientId", Guid.Parse(this.Ocean.ClientID).ToString("B"));
                action = ReplaceValue(action, "userName", userName);
                action = ReplaceValue(action, "oldPassword", oldPassword);
                action = ReplaceValue(action, "newPassword", newPassword);
                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    result = JsonConvert.DeserializeObject<Result>(responseString);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region ClientID & Activation
        /// <summary>
        /// Asks the server for a new client ID and returns it as a lowercase, hyphenated GUID
        /// string, or an empty string on an empty reply or error.
        /// </summary>
        public string GetNewClientID(string clientName, string clientDescription, string clientPlatform, string clientSelfID)
        {
            string result = string.Empty;

            try
            {
                // Logs the inputs before the request; the URL and the raw reply are logged as
                // well.
                Debug.WriteLine(String.Format("clientName:{0}, clientDescription:{1}, clientPlatform:{2}, clientSelfID:{3}", clientName, clientDescription, clientPlatform, clientSelfID));

                // Checks the runtime type rather than IsOceanServerSession, so only
                // OceanServerSession instances run SetSaSTokenIfNeeded before the request.
                if (this.Ocean is OceanServerSession)
                {
                    (this.Ocean as OceanServerSession).SetSaSTokenIfNeeded();
                }

                string action = "/Security/GetNewClientID?clientName={clientName}&clientDescription={clientDescription}&clientPlatform={clientPlatform}&clientSelfID={clientSelfID}";

                action = ReplaceValue(action, "clientName", clientName);
                action = ReplaceValue(action, "clientDescription", clientDescription);
                action = ReplaceValue(action, "clientPlatform", clientPlatform);
                action = ReplaceValue(action, "clientSelfID", clientSelfID);

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);
                Debug.WriteLine(url.ToString());

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    Debug.WriteLine("Response: {0}", responseString);

                    // The reply is always read as a JSON GUID, whatever the session type.
                    result = JsonConvert.DeserializeObject<Guid>(responseString).ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        /// <summary>
        /// Stores the activation key on the server settings, then sends the client ID as the
        /// activation request and returns the server's answer.
        /// </summary>
        public enumClientActivationResult ActivateClient(string activationKey)
        {
            
            // The enum default is what callers get on an empty reply or error.
            enumClientActivationResult result = default(enumClientActivationResult);

            try
            {
                // The key stays on Server even when activation fails or throws; nothing here
                // restores the previous value.
                this.Ocean.Server.ActivationKey = activationKey;    //  Try it out for encryption.

                //  Generate Request
                activationKey = this.Ocean.ClientID;
                // The parameter now holds the request: server sessions send the client ID
                // encrypted and Base64-encoded, and other sessions send it plain.
                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);
                    activationKey = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(this.Ocean.ClientID)));
                }

                string action = "/Security/ActivateClient?activationRequest={activationRequest}";

                action = ReplaceValue(action, "activationRequest", activationKey);

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // A reply that TryParse cannot read as a member name or number leaves the
                        // enum's default value.
                        Enum.TryParse<enumClientActivationResult>(responseString, out result);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<enumClientActivationResult>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        /// <summary>
        /// Follows ActivateClient without changing the activation key: the client ID, encrypted for
        /// server sessions, is the request.
        /// </summary>
        public enumClientDeactivationResult DeactivateClient()
        {
            enumClientDeactivationResult result = default(enumClientDeactivationResult);

            try
            {
                string clientToken = this.Ocean.ClientID;
                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);
                    clientToken = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(this.Ocean.ClientID)));
                }

                string action = "/Security/DeactivateClient?deactivationRequest={deactivationRequest}";

                action = ReplaceValue(action, "deactivationRequest", clientToken);

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // Here the XML reply is deserialized, whereas ActivateClient parses the
                        // raw text.
                        result = SerializationHelpers.DeserializeObjectFromXmlString<enumClientDeactivationResult>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<enumClientDeactivationResult>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region DoliItem
        /// <summary>
        /// Returns the items, or an empty list on an empty reply or error.
        /// </summary>
        public List<IDoliItem> GetDoliItems()
        {
            List<IDoliItem> result = new List<IDoliItem>();

            try
            {
                string action = "/Security/GetDoliItems";

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if(!string.IsNullOrEmpty(responseString))
                {
                    if(this.Ocean.IsOceanServerSession())
                    {
                        // XDocument.Parse throws on malformed XML before any item is added, so the
                        // catch below returns the empty list.
                        XDocument doc = XDocument.Parse(responseString);
                        // Every DoliItem element under the root, at any depth, is deserialized;
                        // items that come back null are skipped.
                        foreach (XElement item in doc.Root.Descendants("DoliItem").ToList())
                        {
                            IDoliItem newItem = SerializationHelpers.DeserializeObjectFromXElement<DoliItem>(item);
                            if (newItem != null)
                                result.Add(newItem);
                        }
                    }
                    else
                    {
                        // A JSON reply is a DoliItem array, appended as a whole.
                        result.AddRange(JsonConvert.DeserializeObject<DoliItem[]>(responseString));
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region Rights
        /// <summary>
        /// Returns the rights as integers; the list is empty on an empty reply or error.
        /// </summary>
        public List<int> GetAuthenticatedRights()
        {
            List<int> result = new List<int>();

            try
            {
                string action = "/Security/GetAuthenticatedRights";

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if(!string.IsNullOrEmpty(responseString))
                {
                    if(this.Ocean.IsOceanServerSession())
                    {
                        // XML sessions get a bracketed list as text. For example, " [3,7] " is
                        // trimmed to "[3,7]", cutting the first and last characters gives "3,7",
                        // and splitting gives 3 and 7. "[]" gives an empty string and therefore an
                        // empty list.
                        string trimmedResponse = responseString.Trim();
                        // A reply shorter than two characters makes Substring throw, which also
                        // ends in the empty list.
                        string trimmed = trimmedResponse.Substring(1, trimmedResponse.Length - 2);
                        if (!string.IsNullOrEmpty(trimmed) && !string.IsNullOrWhiteSpace(trimmed))
                        {
                            // int.Parse accepts spaces around each item; any other non-numeric
                            // item throws, and the caught exception leaves the list empty.
                            result = trimmed.Split(',').Select(int.Parse).ToList(); 
                        }
                    }
                    else
                    {
                        // A JSON reply is a plain integer array.
                        result = JsonConvert.DeserializeObject<List<int>>(responseString);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region BadgeScan
        /// <summary>
        /// Sends the badge data in the query string and returns the server's boolean, or false on
        /// an empty reply or error.
        /// </summary>
        public bool SendBadgeScanData(string entityData)
        {
            bool result = false;

            try
            {
                string action = "/Security/SendBadgeScanData?data={entityData}";
                action = ReplaceValue(action, "entityData", entityData);

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                // Uses the longer GetResponseString overload with an explicit GET, the session's
                // format and the default timeout, and blocks on its task through Result.
                string responseString = this.Ocean.GetResponseString(url, "GET", null, false,null, this.Ocean.XMLorJSON(), OceanBase.DEFAULT_TIMEOUT).Result;

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<bool>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<bool>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region DI Capture
        /// <summary>
        /// Requests a capture session for the given id; the reply is always read as JSON, and null
        /// is returned on an empty reply or error.
        /// </summary>
        public Session GetDICaptureSession(string sessionId)
        {
            Session result = null;

            try
            {
                // A null or empty id is replaced by Guid.Empty in braces format, so the query
                // always carries a value.
                if (String.IsNullOrEmpty(sessionId))
                {
                    Guid guid = Guid.Empty;
                    sessionId = guid.ToString("B");        
                }

                string action = "/Security/GetDICaptureSession?sessionId={sessionId}&programName={programName}";
                action = ReplaceValue(action, "sessionId", sessionId);
                // The program name is a fixed literal, not taken from settings.
                action = ReplaceValue(action, "programName", "Misario Mobile");

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    result = JsonConvert.DeserializeObject<Session>(responseString);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        /// <summary>
        /// Releases the named session, sending the id as given; returns the JSON boolean reply, or
        /// false on an empty reply or error.
        /// </summary>
        public bool ReleaseDICaptureSession(string sessionId)
        {
            bool result = false;

            try
            {
                string action = "/Security/ReleaseDICaptureSession?sessionId={sessionId}";
                action = ReplaceValue(action, "sessionId", sessionId);

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                string responseString = this.Ocean.GetResponseString(url);

                if (!string.IsNullOrEmpty(responseString))
                {
                    result = JsonConvert.DeserializeObject<bool>(responseString);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion
    }
}
