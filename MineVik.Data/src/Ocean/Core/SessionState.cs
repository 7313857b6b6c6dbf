/*
 * Holds the values of one session and carries them to and from HTTP headers. Load reads the token
 * and numeric status from response headers. Save writes the client ID, the token and, when one is
 * set, the SaS token as Authorization onto request headers. SymmetricKey derives a 128-bit key
 * from the server's activation key and client ID, and keeps it until the activation key changes or
 * a new Server is assigned. Server must be set before SymmetricKey, ClientID, Save or ToString is
 * used, because each of them reads through it.
 */
using System;
using System.Text;

using System.Net;

using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

namespace MineVik.Data.Ocean.Core
{
    public class SessionState
    {
        #region Data Members
        string _Token = String.Empty;
        enumSessionStatus _Status;
        Server _Server;
        /// <summary>
        /// Cached derived key; an empty array means the next read of SymmetricKey derives it again.
        /// </summary>
        byte[] _SymmetricKey = new byte[0];
        /// <summary>
        /// Activation key the cached key was derived from; each read of SymmetricKey compares it
        /// with the current one to detect a change.
        /// </summary>
        private string _LastActivationKey = String.Empty;
        private string _ACSToken = String.Empty;
        private string _SaSToken = String.Empty;
        #endregion

        #region Constants
        /// <summary>
        /// Derived key length in bits; 128 / 8 gives the 16 bytes requested from
        /// PasswordDeriveBytes.
        /// </summary>
        const int KEY_SIZE_BITS = 128;
        #endregion

        #region Constructor
        public SessionState()
        {
        }
        #endregion

        #region Properties
        public string ACSToken
        {
            get { return _ACSToken; }
            set { _ACSToken = value; }
        }
        public string SaSToken
        {
            get { return _SaSToken; }
            set { _SaSToken = value; }
        }
        public enumSessionStatus Status
        {
            get { return _Status; }
        }
        public string Token
        {
            get { return _Token; }
        }
        public Server Server
        {
            get { return _Server; }
            // Clearing the cached key makes the next SymmetricKey read derive it again from the
            // new server's client ID and activation key.
            set { _Server = value; _SymmetricKey = new byte[0]; }
        }
        public string ClientID
        {
            get { return _Server.ClientID; }
        }
        public byte[] SymmetricKey
        {
            get
            {
                // Derives again when nothing is cached or the server's activation key differs from
                // the one used last time; otherwise the same array is returned.
                if (_SymmetricKey == null || _SymmetricKey.Length == 0 || _LastActivationKey != _Server.ActivationKey)
                {

                    // The salt is the UTF-8 bytes of the upper-cased DataHelpers.InsertGUID result
                    // for the client ID, and the password is the upper-cased activation key, so
                    // the key's letter case does not change the derived bytes.
                    byte[] saltBytes = UTF8Encoding.UTF8.GetBytes(DataHelpers.InsertGUID(_Server.ClientID).ToUpper());
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(
                        _Server.ActivationKey.ToUpper(),
                        saltBytes,
                        "SHA1",
                        1024); // iterations

                    _SymmetricKey = pdb.GetBytes(KEY_SIZE_BITS / 8);
                    _LastActivationKey = _Server.ActivationKey;

                }
                return _SymmetricKey;
            }
        }
        #endregion

        #region Functions
        private string GetHeaderValue(WebHeaderCollection headers, string name)
        {

            // Returns an empty string for a null collection or a missing header, so callers never
            // get null.
            if (headers != null && headers[name] != null)
                return headers[name];

            return String.Empty;

        }
        public bool Load(WebHeaderCollection headers)
        {
            bool result = false;

            try
            {
                if (headers != null)
                {
                    _Token = GetHeaderValue(headers, "DOMO-Token");

                    _Status = enumSessionStatus.SessionUnknown;
                    int status = 0;
                    // A missing or non-numeric status header leaves status at 0, and any integer
                    // is cast to the enum even if no member has that value.
                    Int32.TryParse(GetHeaderValue(headers, "DOMO-Status"), out status);
                    _Status = (enumSessionStatus)status;

                    // False comes back only when headers is null or reading throws.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        public static bool SaveHeader(WebHeaderCollection headers, string name, string value)
        {
            // The indexer setter replaces any value already stored under the name.
            headers[name] = value;

            return true;
        }
        public bool Save(WebHeaderCollection headers)
        {
            bool result = false;

            try
            {
                if (headers != null)
                {

                    SaveHeader(headers, "DOMO-ClientID", _Server.ClientID);
                    SaveHeader(headers, "DOMO-Token", _Token);

                    // Authorization is written only when a SaS token is set; ACSToken is never
                    // written here.
                    if (!string.IsNullOrEmpty(_SaSToken))
                    {
                        SaveHeader(headers, "Authorization", _SaSToken);
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // The three lines are separated by CRLF.
            return "ClientID: " + _Server.ClientID + "\r\nToken: " + _Token + "\r\nStatus: " + _Status.ToString();
        }
        #endregion
    }
}
