/*
 * Holds one archive entry's metadata and converts times between Unix milliseconds and Windows file
 * time.
 */
using System;

namespace SharePointConnector {
	/// <summary>
	/// ファイル情報。
	/// </summary>
	internal sealed class FileEntry {
		private static long diff;

		public bool isAnti;
		public int attributes;
		public bool isEmptyStream;
		public long size;
		public int crcIndex;
		public bool hasCreationTime;
		public bool hasAttributes;
		public ByteSource stream;
		public long creationTime;
		public int accessTimeIndex;
		public long accessTime;
		public long writeTime;
		public long modifiedTime;
		public long crc;

		public bool HasContent() {
			return !isEmptyStream && size > 0;
		}

		/// <summary>
		/// Adds the 1601-to-1970 offset in milliseconds and scales to 100-nanosecond ticks, so 0
		/// becomes 116444736000000000. FromFileTime reverses this and truncates sub-millisecond
		/// ticks.
		/// </summary>
		public static long ToFileTime(long p) {
			long diff = GetDiffInMillis();
			return (p + diff) * 10000;
		}

		public static long FromFileTime(long p) {
			long diff = GetDiffInMillis();
			return p / 10000 - diff;
		}

		/// <summary>
		/// The offset is computed once and cached in the static field, where 0 means not yet
		/// computed.
		/// </summary>
		private static long GetDiffInMillis() {
			if (diff == 0) {
				int month = 1;
				DateTime oct1 = new DateTime(1970, month, 1);
				DateTime windows = new DateTime(1601, month, 1);
				diff = (long) (oct1 - windows).TotalMilliseconds;
			}
			return diff;
		}

		public string name = "";
	}
}
