/*
 * Binds the inherited Crypto routines to one Ocean session, supplying the session's symmetric key
 * and an IV derived from its client ID so that callers pass only the data. Key and client ID are
 * read from the session on every call rather than stored. The Base64 helpers wrap the byte methods
 * with UTF-8 conversion and return null after reporting any failure.
 */
using System.Security.Cryptography;
using System.IO;

using System;
using System.Text;
using System.Net.Http;
using System.IO.Compression;

using MineVik.Data.Core.Ocean;
using MineVik.Utility;

namespace MineVik.Data.Ocean
{
    public class OceanCrypto : Crypto
    {

        //********************************************
        // Private Procedures
        //********************************************
        OceanBase _Ocean = default(OceanBase);

        //********************************************
        // Public Procedures
        //********************************************

        public OceanCrypto(OceanBase ocean)
        {
            _Ocean = ocean;
        }
        
        public byte[] EncryptData(byte[] decrypted)
        {
            return EncryptData(_Ocean.SymmetricKey, GetInitializationVector(_Ocean.ClientID), decrypted);
        }

        public Stream EncryptDataToStream(byte[] decrypted)
        {
            return EncryptDataToStream(_Ocean.SymmetricKey, GetInitializationVector(_Ocean.ClientID), decrypted);
        }

        /// <summary>
        /// Builds the IV by passing the client ID through DataHelpers.InsertGUID, stripping braces
        /// and dashes, and hex-decoding what is left. An empty client ID gives a null IV.
        /// </summary>
        public byte[] GetInitializationVector(string clientID)
        {
            byte[] ba = null;
            if (string.Empty != clientID)
            {
                ba = HexToBytes(DataHelpers.InsertGUID(clientID).Replace("{", "").Replace("}", string.Empty).Replace("-", string.Empty));
            }
            return ba;
        }

        public string EncryptBase64DataString(string decrypted)
        {
            try
            {
                // Text is UTF-8 encoded before encryption and the ciphertext is returned as
                // Base64, so DecryptBase64DataString is its inverse.
                return Convert.ToBase64String(EncryptData(Encoding.UTF8.GetBytes(decrypted)));
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return null;
        }

        public string DecryptBase64DataString(string encrypted)
        {
            try
            {
                byte[] ba = DecryptData(Convert.FromBase64String(encrypted));
                // Decoding uses UTF-8, matching EncryptBase64DataString.
                return Encoding.UTF8.GetString(ba, 0, ba.Length);
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return null;
        }

        public byte[] DecryptData(byte[] encrypted)
        {
            return DecryptData(_Ocean.SymmetricKey, GetInitializationVector(_Ocean.ClientID), encrypted);
        }
    }
}
