using System.Security.Cryptography;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.Utility.Droid.Crypto))]
namespace MineVik.Utility.Droid
{
	/// <summary>
	/// HMACSHA256 - hash algorithm for Android app
	/// </summary>
    public class Crypto : ICrypto
	{
        /// <summary>
		/// Create Hmac SHA256 hash
		/// </summary>
		/// <param name="key">the secret key used to hash the data</param>
		/// <param name="data">the data to hash</param>
		/// <returns>a hash</returns>
        public byte[] ComputeSha256Hash(byte[] key, byte[] data)
        {
            // The key may be any length; HMAC hashes keys longer than the block size and pads
            // shorter ones.
            using (var shaM = new HMACSHA256(key))
            {
                // Always returns 32 bytes, whatever the size of the data.
                return shaM.ComputeHash(data);
            }
        }

		/// <summary>
		/// Create Hmac SHA256 hash
		/// </summary>
		/// <param name="key">the secret key used to hash the data</param>
		/// <param name="data">the data to hash</param>
		/// <returns>a hash</returns>
		public byte[] ComputeSha256Hash(string key, string data)
		{
            // Both strings are UTF-8 encoded, so any other system checking the hash must encode
            // them the same way to match.
            return this.ComputeSha256Hash(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data));
		}
    }
}
