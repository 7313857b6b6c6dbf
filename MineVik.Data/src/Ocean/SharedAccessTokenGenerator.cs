/*
 * Builds a SharedAccessSignature header string. It encodes the resource, sets the expiry in Unix
 * seconds, and signs resource and expiry with the key through a SHA-256 routine.
 */
using System;

namespace MineVik.Data.Ocean 
{
    static class SharedAccessTokenGenerator
    {
        private static readonly long unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks;

        public static string GetSharedAccessToken(string keyName, string key, string resourceUri, TimeSpan tokenTimeToLive)
        {

            // Seconds since 1970 UTC plus the lifetime; for example now at 1,000,000 s with a
            // one-hour lifetime gives 1,003,600.
            long tokenExpirationTime = (long)(DateTime.UtcNow - new DateTime(unixEpoch, DateTimeKind.Utc) + tokenTimeToLive).TotalSeconds;
            string uriencodedResourceString = MineVik.Utility.NetHelpers.UrlEncode(resourceUri);
            // The encoded resource is both signed and sent as sr, so the two must match.
            string signature = GetSharedAccessTokenSignature(key, uriencodedResourceString, tokenExpirationTime);
         
            return string.Format(
                        "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                        uriencodedResourceString,
                        MineVik.Utility.NetHelpers.UrlEncode(signature),
                        MineVik.Utility.NetHelpers.UrlEncode(tokenExpirationTime.ToString()),
                        MineVik.Utility.NetHelpers.UrlEncode(keyName));
        }

        private static string GetSharedAccessTokenSignature(string key, string resourceUri, long expiry)
        {
            // The newline separator and the encoded form must match what the verifier rebuilds, or
            // the signature fails.
            string toSign = string.Format("{0}\n{1}", resourceUri, expiry);

            byte[] toSignBytes = System.Text.Encoding.UTF8.GetBytes(toSign);
            return Convert.ToBase64String(MineVik.Utility.Crypto.ComputeSha256Hash(System.Text.Encoding.UTF8.GetBytes(key), toSignBytes));
        }
    }
}
