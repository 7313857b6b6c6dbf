/*
 * Encrypts with AES in CBC mode and PKCS7 padding through BouncyCastle, and decrypts block by
 * block into a MemoryStream, optionally reporting progress. Progress callbacks are throttled to
 * about one a second, take a rate from a ProgressInterpolator, and can cancel the work. Hashing is
 * handed to the platform ICrypto service from DependencyService, and hex text can be turned into
 * bytes.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Xamarin.Forms;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;

namespace MineVik.Utility
{
  public class Crypto
  {
    /// <summary>
    /// No hashing happens here; the ICrypto implementation registered with DependencyService
    /// produces the result.
    /// </summary>
    public static byte[] ComputeSha256Hash(byte[] key, byte[] data)
    {
      return DependencyService.Get<ICrypto>().ComputeSha256Hash(key, data);
    }

    public static byte[] EncryptData(byte[] key, byte[] IV, byte[] decrypted)
    {
      CbcBlockCipher cipher = new CbcBlockCipher(new AesEngine());

      // AesEngine accepts 16, 24 or 32-byte keys and CBC needs a 16-byte IV; other lengths make
      // Init throw.
      ParametersWithIV parms = new ParametersWithIV(new KeyParameter(key), IV);
      PaddedBufferedBlockCipher pbbc = new PaddedBufferedBlockCipher(cipher, new Pkcs7Padding());

      pbbc.Init(true, parms);

      // PKCS7 always adds padding, so the size rounds up to the next whole 16-byte block: 20 bytes
      // give 32, and 32 bytes give 48.
      byte[] encrypted = new Byte[pbbc.GetOutputSize(decrypted.Length)];
      int outputLen = pbbc.ProcessBytes(decrypted, 0, decrypted.Length, encrypted, 0);

      // Do the final block
      pbbc.DoFinal(encrypted, outputLen);

      return encrypted;
    }

    public static byte[] DecryptData(byte[] key, byte[] IV, byte[] encrypted)
    {
      ParametersWithIV parms = new ParametersWithIV(new KeyParameter(key), IV);
      PaddedBufferedBlockCipher pbbc = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());

      // In decryption mode the cipher holds the latest block back until DoFinal, so the padding is
      // stripped from the true last block.
      pbbc.Init(false, parms);

      using (MemoryStream ms = new MemoryStream())
      {
        using (BinaryWriter br = new BinaryWriter(ms))
        {
          int blockSize = pbbc.GetBlockSize();
          Byte[] outBytes = new Byte[blockSize];

          int outputLen = 0;
          int len = 0;

          // Process 1 block (aka 16 bytes) at a time. This will end up copying
          // 16 bytes of data into outBytes at a time.

          int blocks = encrypted.Length / blockSize;

          // Only whole 16-byte blocks are fed in, and a trailing partial block is not passed on.
          // For 48 bytes of ciphertext the three calls return 0, 16 and 16.
          for (int i = 0; i < blocks; i++)
          {
            len = pbbc.ProcessBytes(encrypted, i * blockSize, blockSize, outBytes, 0);

            outputLen += len;
            ms.Write(outBytes, 0, len);
          }

          // Do the final block
          len = pbbc.DoFinal(outBytes, 0);

          // DoFinal decrypted the held block and removed its padding; a full padding block yields
          // 0, giving 32 bytes for a 48-byte input. A wrong key or bad padding makes DoFinal
          // throw, and nothing here catches it.
          outputLen += len;
          ms.Write(outBytes, 0, len);

          return ms.ToArray();
        }
      }
    }

    public Stream EncryptDataToStream(byte[] key, byte[] iv, byte[] decrypted)
    {
      return new MemoryStream(EncryptData(key, iv, decrypted));
    }

    public static byte[] DecryptData(byte[] key, byte[] iv, byte[] encrypted, ProgressCallback progressCallback)
    {
      ParametersWithIV parms = new ParametersWithIV(new KeyParameter(key), iv);
      PaddedBufferedBlockCipher pbbc =
        new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());

      // Averages over 300 samples; 10,000,000 ticks is one second, so updates closer together than
      // that are ignored.
      ProgressInterpolator interpolator = new ProgressInterpolator(300);
      interpolator.MinSampleTicks = 10000000;

      pbbc.Init(false, parms);

      using (MemoryStream ms = new MemoryStream())
      {
        using (BinaryWriter br = new BinaryWriter(ms))
        {
          int blockSize = pbbc.GetBlockSize();
          Byte[] outBytes = new Byte[blockSize];
          int outputLen = 0;
          int len = 0;

          // Process 1 block (aka 16 bytes) at a time. This will end up copying
          // 16 bytes of data into outBytes at a time.

          int numBlocks = encrypted.Length / blockSize;
          DateTime lastCallback = DateTime.Now;

          for (int i = 0; i < numBlocks; i++)
          {
            len = pbbc.ProcessBytes(encrypted, i * blockSize, blockSize, outBytes, 0);

            outputLen += len;
            ms.Write(outBytes, 0, len);

            if ((progressCallback != null) && (DateTime.Now > lastCallback.AddSeconds(1)))
            {

              interpolator.Update(outputLen);
              ProgressEventArgs args = new ProgressEventArgs(outputLen, encrypted.Length,
                interpolator.ProgressPerSecond);

              progressCallback(args);

              // A cancelling callback gets an empty array, and DoFinal never runs.
              if (args.Cancel)
                return new byte[0];

              lastCallback = DateTime.Now;
            }


          }

          // Do the final block
          len = pbbc.DoFinal(outBytes, 0);

          outputLen += len;
          ms.Write(outBytes, 0, len);

          if (progressCallback != null)
          {
            // Max is the ciphertext length, while outputLen counts plaintext, which is shorter by
            // the padding, so progress is set to Max to end at 100 percent.
            outputLen = encrypted.Length;
            interpolator.Update(outputLen);

            ProgressEventArgs args = new ProgressEventArgs(outputLen, encrypted.Length,
              interpolator.ProgressPerSecond);

            progressCallback(args);
          }

          return ms.ToArray();
        }
      }
    }



    public byte[] HexToBytes(string hex)
    {
      byte[] res = null;

      try
      {
        // Two characters make each byte: "0A1F" gives {0x0A, 0x1F}. With an odd length the last
        // Substring throws, so "ABC" logs the error and returns {0xAB}; a null string returns
        // null.
        res = new byte[hex.Length / 2];

        for (int i = 0; i < hex.Length; i += 2)
          res[i / 2] = Byte.Parse(hex.Substring(i, 2),
            System.Globalization.NumberStyles.HexNumber);
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return res;
    }
  }
}
