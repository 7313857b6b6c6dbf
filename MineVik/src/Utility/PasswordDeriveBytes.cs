/*
 * Derives key bytes from a password and salt with BouncyCastle's PKCS #5 scheme 1 generator and
 * hands them out in consecutive slices, like reading a stream.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;

namespace MineVik.Utility
{
    public class PasswordDeriveBytes
    {
        private Pkcs5S1ParametersGenerator _Generator;
        /// <summary>
        /// Count of bytes already returned; each GetBytes call derives this many plus the request
        /// and skips them.
        /// </summary>
        private int _Position;

        /// <summary>
        /// The algorithm name must match one of the five cases exactly, including letter case; any
        /// other name throws before the generator is initialised.
        /// </summary>
        public PasswordDeriveBytes(string password, byte[] salt, string algorithm, int iterations)
        {
            switch (algorithm)
            {
                case "SHA1":
                    _Generator = new Pkcs5S1ParametersGenerator(new Sha1Digest());
                    break;
                case "SHA256":
                    _Generator = new Pkcs5S1ParametersGenerator(new Sha256Digest());
                    break;
                case "SHA384":
                    _Generator = new Pkcs5S1ParametersGenerator(new Sha384Digest());
                    break;
                case "SHA512":
                    _Generator = new Pkcs5S1ParametersGenerator(new Sha512Digest());
                    break;
                case "MD5":
                    _Generator = new Pkcs5S1ParametersGenerator(new MD5Digest());
                    break;
                default:
                    throw new NotImplementedException("Algorithm not recognized");
            }
            if( _Generator != null)
                _Generator.Init(PbeParametersGenerator.Pkcs5PasswordToBytes(password.ToCharArray()), salt, iterations);
        }
        public byte[] GetBytes(int cb)
        {
            // The generator takes a length in bits, so GetBytes(16) asks for 128 bits. Each call
            // returns the derived bytes that follow those of the calls before it.
            byte[] derived = ((KeyParameter)_Generator.GenerateDerivedParameters((_Position + cb) * 8)).GetKey();
            _Position += cb;
            // With _Position at 16 and cb 8, 24 bytes are derived, _Position becomes 24, and the
            // slice from index 16 returns the last 8.
            return derived[(_Position - cb)..];
        }
    }
}
