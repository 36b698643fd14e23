/*
 * Holds the metadata of one ZIP entry, with plain accessors and a few derived rules.
 * encryptionKind selects the scheme: 0 together with encrypted means ZipCrypto, 2 means AES, and 1
 * with an aesStrength of 1 to 3 means the legacy form. The two parse methods fill these fields
 * from extra-field bytes, and AppendAesExtraData appends an 11-byte record. Timestamps live either
 * as a packed DOS value in dosTime or as lastWriteTicks, and a nonzero dosTime takes precedence in
 * both getters.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class ZipEntry
	{
		private string fileName;

		private string passwordSalt = "";

		private string password = "";

		private int aesStrength;

		private int crc32;

		private int encryptionKind;

		private int compressionMethod = 8;

		private int keyLength = 4;

		private int versionMadeBy;

		private bool dataDescriptor;

		/// <summary>
		/// The sizes and the header offset start at -1 until a setter assigns them.
		/// </summary>
		private long compressedSize = -1L;

		private long uncompressedSize = -1L;

		private long localHeaderOffset = -1L;

		private bool encrypted;

		private bool partialEntry;

		private bool utf8;

		private int diskNumber = -1;

		private int versionNeeded = 20;

		private byte[] extraData = new byte[0];

		private string comment = "";

		private long lastWriteTicks;

		public long dataOffset = -1L;

		/// <summary>
		/// Zero means no DOS value is set, so SetDosTime(0) makes the getters fall back to
		/// lastWriteTicks.
		/// </summary>
		private int dosTime;

		private bool zip64;

		private int externalAttributes = -1;

		private byte[] encryptionSalt = Defaults.N;

		private byte[] encryptionHeader;

		private int aesVersion;

		public ZipEntry()
		{
		}

		public ZipEntry(string name)
		{
			fileName = name;
		}

		public bool GetZip64()
		{
			return zip64;
		}

		public void SetZip64(bool value)
		{
			zip64 = value;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public int GetCompressionMethod()
		{
			return compressionMethod;
		}

		public void SetCompressionMethod(int value)
		{
			compressionMethod = value;
		}

		public int GetKeyLength()
		{
			return keyLength;
		}

		public void SetKeyLength(int value)
		{
			keyLength = value;
		}

		public int GetEffectiveCompressionMethod()
		{
			// For AES entries this returns 99 while the stored compressionMethod is left
			// unchanged.
			if (!IsAes())
			{
				return compressionMethod;
			}
			return 99;
		}

		public byte[] GetEncryptionSalt()
		{
			return encryptionSalt;
		}

		public void SetEncryptionSalt(byte[] value)
		{
			encryptionSalt = value;
		}

		public long GetCompressedSize()
		{
			return compressedSize;
		}

		public void SetCompressedSize(long value)
		{
			compressedSize = value;
		}

		public bool IsUtf8()
		{
			return utf8;
		}

		public void SetUtf8(bool value)
		{
			utf8 = value;
		}

		public long GetUncompressedSize()
		{
			return uncompressedSize;
		}

		public void SetUncompressedSize(long value)
		{
			uncompressedSize = value;
		}

		public long GetLocalHeaderOffset()
		{
			return localHeaderOffset;
		}

		public void SetLocalHeaderOffset(long value)
		{
			localHeaderOffset = value;
		}

		public bool IsEncrypted()
		{
			return encrypted;
		}

		public void SetEncrypted(bool value)
		{
			encrypted = value;
		}

		public bool IsAes()
		{
			return encryptionKind == 2;
		}

		public bool IsAesVersion2()
		{
			if (encryptionKind == 2)
			{
				return aesVersion == 2;
			}
			return false;
		}

		public bool IsZipCrypto()
		{
			// Unlike IsAes, this also requires the encrypted flag.
			if (encrypted)
			{
				return encryptionKind == 0;
			}
			return false;
		}

		public void SetAes(bool value)
		{
			// Passing false sets kind 0, which also clears the legacy kind 1.
			encryptionKind = ((!value) ? 
				0
				: 2);
		}

		public bool IsStrongEncrypted()
		{
			if (!IsAes())
			{
				return IsLegacyAes();
			}
			return true;
		}

		public bool IsLegacyAes()
		{
			if (encryptionKind == 1 && (aesStrength == 1 || aesStrength == 2 || aesStrength == 3))
			{
				return true;
			}
			return false;
		}

		public void SetAesStrength(int strength)
		{
			// Always switches to kind 2; a strength outside 1 to 3 leaves aesStrength as it was.
			encryptionKind = 2;
			if (strength == 1)
			{
				aesStrength = 1;
			}
			else if (strength == 2)
			{
				aesStrength = 2;
			}
			else if (strength == 3)
			{
				aesStrength = 3;
			}
		}

		public int GetAesStrength()
		{
			return aesStrength;
		}

		public bool HasDataDescriptor()
		{
			return dataDescriptor;
		}

		public void SetDataDescriptor(bool value)
		{
			dataDescriptor = value;
		}

		public byte[] GetEncryptionHeader()
		{
			return encryptionHeader;
		}

		public void SetEncryptionHeader(byte[] value)
		{
			encryptionHeader = value;
		}

		public void SetPasswordSalt(string value)
		{
			passwordSalt = value;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public byte[] DeriveKey()
		{
			// An empty password yields an empty array whatever the salt; the salt is used only
			// with a nonempty password.
			if (password.Equals(""))
			{
				return new byte[0];
			}
			if (passwordSalt.Equals(""))
			{
				return ByteArrayHelper.vC(password);
			}
			return ByteArrayHelper.KU(password, passwordSalt);
		}

		public void SetDiskNumber(int value)
		{
			diskNumber = value;
		}

		public int GetDiskNumber()
		{
			return diskNumber;
		}

		public byte[] GetExtraData()
		{
			return extraData;
		}

		public void SetExtraData(byte[] value)
		{
			extraData = value;
		}

		public void SetExternalAttributes(int value)
		{
			externalAttributes = value;
		}

		public long GetDataOffset()
		{
			return dataOffset;
		}

		public void SetDataOffset(long value)
		{
			dataOffset = value;
			// Example: 4294967295 turns zip64 on. Nothing here turns it off again when a smaller
			// offset is set later.
			if (dataOffset > 4294967294L)
			{
				SetZip64(value: true);
			}
		}

		public int GetCrc32()
		{
			return crc32;
		}

		public void SetCrc32(int value)
		{
			crc32 = value;
		}

		public bool IsPartial()
		{
			return partialEntry;
		}

		public void SetPartial(bool value)
		{
			partialEntry = value;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		public int GetVersionNeeded()
		{
			// When zip64 is set, 45 overrides any stored value.
			if (zip64)
			{
				return 45;
			}
			return versionNeeded;
		}

		public void SetVersionNeeded(int value)
		{
			versionNeeded = value;
		}

		public void SetVersionMadeBy(int value)
		{
			versionMadeBy = value;
		}

		public void ParseAesExtraData(byte[] data)
		{
			// Needs exactly 7 bytes. ArchiveReader.D at offset 0 gives aesVersion, which must be 1
			// or 2; the value at offset 2 is discarded; byte 4 is the strength; ArchiveReader.D at
			// offset 5 replaces compressionMethod.
			if (data.Length != 7)
			{
				throw new IOException("AES: Unrecognized format for extra data.");
			}
			aesVersion = ArchiveReader.D(data, 0);
			if (aesVersion != 1 && aesVersion != 2)
			{
				throw new IOException("AES: Unknown specification. [" + aesVersion + "]");
			}
			ArchiveReader.D(data, 2);
			aesStrength = data[4];
			SetCompressionMethod(ArchiveReader.D(data, 5));
		}

		public void ParseLegacyAesExtraData(byte[] data)
		{
			int format = ArchiveReader.D(data, 0);
			int algorithm = ArchiveReader.D(data, 2);
			ArchiveReader.D(data, 4);
			ArchiveReader.D(data, 6);
			// Only format 2 changes anything. Example: algorithm 26127 gives kind 1 and strength
			// 2, so IsLegacyAes is true; an unlisted algorithm sets kind 1 but keeps the old
			// strength.
			if (format == 2)
			{
				encryptionKind = 1;
				if (algorithm == 26126)
				{
					aesStrength = 1;
				}
				else if (algorithm == 26127)
				{
					aesStrength = 2;
				}
				else if (algorithm == 26128)
				{
					aesStrength = 3;
				}
			}
		}

		public void AppendAesExtraData()
		{
			// The first eight bytes are fixed, followed by aesStrength and then the low and high
			// bytes of compressionMethod; each call appends another record after the existing
			// extra data.
			byte[] aesData = new byte[11]
			{
				1, 153, 7, 0, 2, 0, 65, 69, (byte)aesStrength, (byte)(compressionMethod & 0xFF),
				(byte)((uint)(compressionMethod >> 8) & 0xFFu)
			};
			byte[] combined = new byte[extraData.Length + 11];
			ArrayCopier.D(extraData, 0, combined, 0, extraData.Length);
			ArrayCopier.D(aesData, 0, combined, extraData.Length, 11);
			extraData = combined;
		}

		public int GetDosTime()
		{
			if (dosTime != 0)
			{
				return dosTime;
			}
			// lastWriteTicks goes through FileTimeConverter.y to build the DateTime.
			DateTime dateTime = new DateTime(FileTimeConverter.y(lastWriteTicks));
			if (dateTime.Year < 1980)
			{
				return 0;
			}
			// Packs year minus 1980 from bit 25, month from bit 21, day from bit 16, hour from bit
			// 11, minute from bit 5, and seconds halved in the low 5 bits, so odd seconds round
			// down.
			return ((dateTime.Year - 1980) & 0x7F) << 25 | (dateTime.Month << 21) | (dateTime.Day << 16) | (dateTime.Hour << 11) | (dateTime.Minute << 5) | (dateTime.Second >> 1);
		}

		public void SetLastWriteTimeToNow()
		{
			// Clears dosTime so that the new ticks are the value the getters use.
			dosTime = 0;
			lastWriteTicks = FileTimeConverter.D(DateTime.Now.Ticks);
		}

		public void SetLastWriteTicks(long value)
		{
			dosTime = 0;
			lastWriteTicks = value;
		}

		public void SetDosTime(int value)
		{
			dosTime = value;
		}

		public long GetLastWriteTicks()
		{
			if (dosTime != 0)
			{
				return ConvertDosTime(dosTime);
			}
			return lastWriteTicks;
		}

		public long ConvertDosTime(int value)
		{
			int second = 2 * (value & 0x1F);
			int minute = (value >> 5) & 0x3F;
			int hour = (value >> 11) & 0x1F;
			int day = (value >> 16) & 0x1F;
			int month = (value >> 21) & 0xF;
			int year = ((value >> 25) & 0x7F) + 1980;
			try
			{
				// A seconds field of 30 or 31 gives 60 or 62 after doubling, and the modulo maps
				// these to 0 or 2.
				second %= 60;
				DateTime dateTime = new DateTime(year, month, day, hour, minute, second);
				return FileTimeConverter.D(dateTime.Ticks);
			}
			catch
			{
				return lastWriteTicks;
			}
		}
	}
}
