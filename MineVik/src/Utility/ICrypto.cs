/*
 * Platform service contract that Crypto.ComputeSha256Hash resolves through DependencyService.
 */
using Org.BouncyCastle.Crypto.Digests;

namespace MineVik.Utility
{
  public interface ICrypto
  {
    byte[] ComputeSha256Hash(byte[] key, byte[] data);
  }
}
