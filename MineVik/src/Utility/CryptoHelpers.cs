/*
 * Derives a Base64 string from text with PasswordDeriveBytes, "SHA1" and 1024 passes, salted by
 * the UTF-8 bytes of a salt; the shorter overload supplies a fixed upper-cased salt.
 */
using System;
using System.Text;
using MineVik.Utility;
using Org.BouncyCastle.Crypto.Digests;

namespace MineVik.Utility
{
    public class CryptoHelpers
    {
        public static string GetHash(string data, int length)
        {
            return GetHash("HASH_SALT_PLACEHOLDER".ToUpper(), data, length);
        }

      public static string GetHash(string salt, string data, int length)
		{
			string ret = String.Empty;

			try
			{
				//Generate our secure hash using our simple string
				byte[] secret = Encoding.UTF8.GetBytes(salt);

				PasswordDeriveBytes password = new PasswordDeriveBytes(data, secret, "SHA1", 1024);
				ret = Convert.ToBase64String(password.GetBytes(length));
			}
			catch (Exception ex)
			{
				// After logging, the caller gets String.Empty instead of an exception.
				ExceptionHandler.HandleException(ex, true);
			}

			return ret;
		}

	}
}
