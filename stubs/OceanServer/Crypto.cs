// Stands in for the server half of the client's OceanCrypto: AES-128-CBC/PKCS7, the key PBKDF1-SHA1
// (1024 rounds) of the activation code issued for the ClientID, salted with the ClientID as
// {UPPER-GUID}, the IV the ClientID's hex digits. The primitives are MineVik's.
using System;
using System.Text;
using MineVik.Utility;

namespace OceanServer
{
    public static class SessionCrypto
    {
        public static byte[] Key(string activationCode, string clientId)
        {
            byte[] salt = Encoding.UTF8.GetBytes(DataHelpers.InsertGUID(clientId).ToUpper());
            return new PasswordDeriveBytes(activationCode.Replace("-", string.Empty).ToUpper(), salt, "SHA1", 1024).GetBytes(16);
        }

        public static byte[] IV(string clientId)
        {
            return new Crypto().HexToBytes(DataHelpers.InsertGUID(clientId).Trim('{', '}').Replace("-", string.Empty));
        }

        /// <summary>Decrypts a Base64 value the client encrypted; null when it can't be read.</summary>
        public static string Decrypt(Client client, string encrypted)
        {
            try
            {
                byte[] plain = Crypto.DecryptData(Key(client.ActivationCode, client.ClientID), IV(client.ClientID), Convert.FromBase64String(encrypted));
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string Encrypt(Client client, string plain)
        {
            return Convert.ToBase64String(Crypto.EncryptData(Key(client.ActivationCode, client.ClientID), IV(client.ClientID), Encoding.UTF8.GetBytes(plain)));
        }
    }
}
