/*
 * Computes HMAC for hash functions with a 64-byte block: PadKey prepares the key, and ComputeHmac
 * mixes it with the 0x36 and 0x5C pads and hashes twice.
 */
using System.Security.Cryptography;

namespace rxo220k {
  internal sealed class SigUtils
  {
    internal static byte[] ComputeHmac(System.Security.Cryptography.HashAlgorithm hash, byte[] paddedKey, byte[] data)
    {
      // The inner pad is the key XOR 0x36 and the outer pad the key XOR 0x5C; paddedKey needs at
      // least 64 bytes.
      byte[] innerPad = new byte[64];
      for (int i = 0; i < 64; i++) {
        innerPad[i] = (byte)(paddedKey[i] ^ 54);
      }

      byte[] outerPad = new byte[64];
      for (int j = 0; j < 64; j++) {
        outerPad[j] = (byte)(paddedKey[j] ^ 92);
      }

      byte[] innerData = new byte[64 + data.Length];
      Jly.N(innerPad, 0, innerData, 0, 64);
      Jly.N(data, 0, innerData, 64, data.Length);
      byte[] innerHash = hash.ComputeHash(innerData);
      byte[] outerData = new byte[64 + innerHash.Length];
      Jly.N(outerPad, 0, outerData, 0, 64);
      Jly.N(innerHash, 0, outerData, 64, innerHash.Length);
      return hash.ComputeHash(outerData);
    }

    internal static byte[] PadKey(System.Security.Cryptography.HashAlgorithm hash, byte[] key)
    {
      if (key.Length > 64) {
        // Keys over 64 bytes are hashed first; shorter ones are zero-filled to 64, since new
        // arrays start zeroed.
        key = hash.ComputeHash(key);
      }

      byte[] padded = new byte[64];
      Jly.N(key, 0, padded, 0, System.Math.Min(64, key.Length));
      return padded;
    }
  }
}
