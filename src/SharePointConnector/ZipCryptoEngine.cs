/*
 * Holds three 32-bit keys that InitializeKeys sets to fixed starting values and then advances once
 * per password byte through UpdateKeys. UpdateKeys chains key0 into key1 into key2 through
 * Crc32Table.s. GetKeyByte derives a byte from the low 16 bits of key2 without changing any key.
 */
namespace SharePointConnector
{
	internal sealed class ZipCryptoEngine
	{
		private uint key0;

		private uint key1;

		private uint key2;

		public ZipCryptoEngine()
		{
		}

		public ZipCryptoEngine(byte[] password)
		{
			InitializeKeys(password);
		}

		public void InitializeKeys(byte[] password)
		{
			key0 = 305419896u;
			key1 = 591751049u;
			key2 = 878082192u;
			UpdateKeysFromBytes(password);
		}

		public byte GetKeyByte()
		{
			uint temp = (key2 & 0xFFFFu) | 2u;
			return (byte)((temp * (temp ^ 1)) >> 8);
		}

		public void UpdateKeys(byte value)
		{
			key0 = Crc32Table.s(key0, value);
			key1 = (key1 + (key0 & 0xFFu)) * 134775813 + 1;
			key2 = Crc32Table.s(key2, (byte)(key1 >> 24));
		}

		public void UpdateKeysFromBytes(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				UpdateKeys(data[i]);
			}
		}
	}
}
