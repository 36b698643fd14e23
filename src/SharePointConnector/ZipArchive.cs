/*
 * Manages a zip archive as a list of entries (hem) together with a reader or writer over an
 * archive file, stream or byte array. OpenArchive picks a source, builds an ArchiveReader in
 * Archive, and LoadEntries mirrors its entries into hem by index; extraction and testing then rely
 * on that index match. SaveToStream chooses a writer, and SaveEntry and WriteEntry turn each
 * chosen item into a ZipEntry header followed by its data, settling compression, encryption, Zip64
 * and an optional hash per entry. AppendToArchive loads the current file into a second ZipArchive
 * to resolve name clashes before adding entries, while DeleteEntries and TestEntries work through
 * the reopened reader. ApplyOption reads or writes most of these settings by name.
 */
using System;
namespace SharePointConnector
{
	
	internal class ZipArchive : ArchiveBase, EncoderProps
	{
		/// <summary>
		/// Holds the ArchiveReader made by OpenArchive; AppendToArchive swaps in ArchiveWriter
		/// instances on the same path, and CloseStream acts on whichever is present.
		/// </summary>
		protected internal ArchiveReader Archive;
		/// <summary>
		/// Bytes that OpenArchive reads when no hfa stream is set. While this array is non-empty,
		/// append and delete take their in-memory error path, and SetArchiveName clears it so that
		/// the path is used again.
		/// </summary>
		private byte[] inMemoryArchive;
		/// <summary>
		/// Passed to ZipEntry.SetPartial for every entry WriteEntry builds.
		/// </summary>
		internal bool MarkAsText;
		/// <summary>
		/// When the archive password is set and output goes to a stream (hfl or hez), SaveToStream
		/// takes error path 106 unless this flag is set.
		/// </summary>
		internal bool EnableStreamingEncryption;
		/// <summary>
		/// Used as the entry's data descriptor flag instead of the per-entry value whenever the
		/// archive-wide password is set.
		/// </summary>
		internal bool AesGenerateUniqueKeys;
		/// <summary>
		/// Handed to each ArchiveReader that OpenArchive creates.
		/// </summary>
		private bool ignoreVersion;
		/// <summary>
		/// For encrypted entries with a size hint of 0, true selects SetUtf8(true), while false
		/// makes WriteEntry first read the whole input once through ComputeCrc.
		/// </summary>
		private bool useFileModifiedByte;
		private bool inheritPermissions;
		/// <summary>
		/// Replaces the per-entry size hint whenever the archive-wide password is set.
		/// </summary>
		private int sizeHint;
		/// <summary>
		/// Given to the writer's gY before any entry is written.
		/// </summary>
		private long startingOffset;
		/// <summary>
		/// Values 0, 1 or 2 select both the codec in CreateCompressor and the method code
		/// WriteEntry stores.
		/// </summary>
		private int compressionMethod;
		/// <summary>
		/// Sets Zip64 on each non-directory entry WriteEntry builds and on the writer SaveToStream
		/// creates.
		/// </summary>
		private bool forceZip64Format;
		/// <summary>
		/// Set by LoadEntries and cleared by ResetState; TestEntries opens the archive first when
		/// it is false.
		/// </summary>
		private bool isOpen;
		private bool enableDeleteFileEvents;
		/// <summary>
		/// Passed to Archive.y right after each open.
		/// </summary>
		private bool usePlatformCompressionApi;
		/// <summary>
		/// The writer SaveToStream uses; it is kept across calls while writerState is WriterOpen.
		/// </summary>
		internal IArchiveTarget activeWriter;

		public void  ReportProgress(byte[] data, int offset, int count)
		{
			this.L(data, count, hfo, hfm);
		}
		public void  SetStartingOffset(long offset)
		{
			startingOffset = offset;
		}
		public long GetStartingOffset()
		{
			return startingOffset;
		}
		public bool GetInheritPermissions()
		{
			return inheritPermissions;
		}
		public void  SetInheritPermissions(bool value)
		{
			inheritPermissions = value;
		}
		public virtual void  SetPassword(string value)
		{
			// A null password becomes empty, and the new value is passed through gO to every entry
			// already in the list.
			password = value == null?"":value;
			for (int i = 0; i < hem.Count; i++)
			{
				((ArchiveItem) hem[i]).gO(password);
			}
		}
		public bool GetEnableDeleteFileEvents()
		{
			return enableDeleteFileEvents;
		}
		public bool GetCloseArchiveAfterCompress()
		{
			return this.closeArchiveAfterCompress;
		}
		public void  SetCloseArchiveAfterCompress(bool value)
		{
			this.closeArchiveAfterCompress = value;
		}
		public int GetCompressionMethod()
		{
			return this.compressionMethod;
		}
		public void  SetCompressionMethod(int method)
		{
			this.compressionMethod = method;
		}
		public int GetSubAllocSize()
		{
			return subAllocSize;
		}
		public void  SetSubAllocSize(int size)
		{
			subAllocSize = size;
		}
		public int GetMaximumModelOrder()
		{
			return maximumModelOrder;
		}
		public void  SetMaximumModelOrder(int order)
		{
			maximumModelOrder = order;
		}
		public void  SetSizeHint(int size)
		{
			sizeHint = size;
		}
		public string GetComment()
		{
			return comment;
		}
		public void  SetComment(string value)
		{
			if (value == null)
			{
				value = "";
			}
			comment = value;
		}
		public override CertificateList GetEntries()
		{
			return hem;
		}
		protected internal override void  AddEntry()
		{
			hem.Add(new ArchiveEntry());
		}
		/// <summary>
		/// An empty password gives an empty array; otherwise ByteArrayHelper encodes the text,
		/// taking hew as an extra argument whenever hew is non-empty.
		/// </summary>
		private byte[] EncodePassword(string value)
		{
			if (value.Equals(""))
			{
				return new byte[0];
			}
			if (hew.Equals(""))
			{
				return ByteArrayHelper.vC(value);
			}
			return ByteArrayHelper.KU(value, hew);
		}
		public void  SetMarkAsText(bool value)
		{
			MarkAsText = value;
		}
		public bool GetMarkAsText()
		{
			return MarkAsText;
		}
		public void  SetEnableStreamingEncryption(bool value)
		{
			this.EnableStreamingEncryption = value;
		}
		public bool GetEnableStreamingEncryption()
		{
			return this.EnableStreamingEncryption;
		}
		public void  SetAesGenerateUniqueKeys(bool value)
		{
			AesGenerateUniqueKeys = value;
			// Like SetPassword, this also passes the flag to each entry already in the list.
			for (int i = 0; i < hem.Count; i++)
			{
				((ArchiveItem) hem[i]).K(value);
			}
		}
		public bool GetAesGenerateUniqueKeys()
		{
			return AesGenerateUniqueKeys;
		}
		public override void  SetArchiveName(string name)
		{
			base.SetArchiveName(name);
			// Clearing the in-memory bytes makes the next OpenArchive read the named path instead.
			this.inMemoryArchive = null;
		}
		/// <summary>
		/// Option names are matched through option.D. For each known name, when option.x() is true
		/// the current value is returned as text; otherwise the value carried by option is stored
		/// and an empty string is returned. Unlisted names go to the base class.
		/// </summary>
		protected internal override System.String ApplyOption(EdiSettingKey option)
		{
			if (option.D("StartingOffset"))
			{
				if (option.x())
				{
					return System.Convert.ToString(this.GetStartingOffset());
				}
				SetStartingOffset(option.r());
			}
			else if (option.D("markastext"))
			{
				if (option.x())
				{
					return GetMarkAsText().ToString();
				}
				this.SetMarkAsText(option.f());
			}
			else if (option.D("writetoprogressevent"))
			{
				if (option.x())
				{
					return base.Z().ToString();
				}
				i(option.f());
			}
			else if (option.D("enablestreamingencryption"))
			{
				if (option.x())
				{
					return GetEnableStreamingEncryption().ToString();
				}
				SetEnableStreamingEncryption(option.f());
			}
			else if (option.D("aesgenerateuniquekeys"))
			{
				if (option.x())
				{
					return GetAesGenerateUniqueKeys().ToString();
				}
				SetAesGenerateUniqueKeys(option.f());
			}
			else if (option.D("ignoreversion"))
			{
				if (option.x())
				{
					return ignoreVersion.ToString();
				}
				ignoreVersion = option.f();
			}
			else if (option.D("Files.CompressionLevel"))
			{
				// Files.* options address the entry at index option.L() in the list.
				if (option.x() && option.L() < hem.Count)
				{
					return System.Convert.ToString(((ArchiveEntry) hem[option.L()]).y());
				}
				((ArchiveEntry) hem[option.L()]).i(option.D());
			}
			else if (option.D("Files.Salt"))
			{
				byte[] salt;
				if (option.x() && option.L() < hem.Count)
				{
					salt = ((ArchiveEntry) hem[option.L()]).Ul();
					return ByteArrayHelper.vX(ByteArrayHelper.v(8, salt));
				}
				byte[] saltBytes = ByteArrayHelper.T(8, ByteArrayHelper.vQ(option.n()));
				((ArchiveEntry) hem[option.L()]).gM(saltBytes);
			}
			else if (option.D("UseFileModifiedByte"))
			{
				if (option.x())
				{
					return useFileModifiedByte.ToString();
				}
				useFileModifiedByte = option.f();
			}
			else if (option.D("InheritPermissions"))
			{
				if (option.x())
				{
					return inheritPermissions.ToString();
				}
				inheritPermissions = option.f();
			}
			else if (option.D("CompressionMethod"))
			{
				if (option.x())
				{
					return System.Convert.ToString(GetCompressionMethod());
				}
				SetCompressionMethod(option.D());
			}
			else if (option.D("SubAllocSize"))
			{
				if (option.x())
				{
					return System.Convert.ToString(this.GetSubAllocSize());
				}
				SetSubAllocSize(option.D());
			}
			else if (option.D("MaximumModelOrder"))
			{
				if (option.x())
				{
					return System.Convert.ToString(GetMaximumModelOrder());
				}
				this.SetMaximumModelOrder(option.D());
			}
			else if (option.D("BlockSize"))
			{
				if (option.x())
				{
					return System.Convert.ToString(blockSize);
				}
				blockSize = option.D();
			}
			else if (option.D("CloseArchiveAfterCompress"))
			{
				if (option.x())
				{
					return this.GetCloseArchiveAfterCompress().ToString();
				}
				SetCloseArchiveAfterCompress(option.f());
			}
			else if (option.D("Files.FileHash"))
			{
				// Files.FileHash can only be read; a write falls through and returns an empty
				// string.
				if (option.x() && option.L() < hem.Count)
				{
					return ((ArchiveEntry) hem[option.L()]).Ut();
				}
			}
			else if (option.D("forceZip64Format"))
			{
				if (option.x())
				{
					return forceZip64Format.ToString();
				}
				forceZip64Format = option.f();
			}
			else if (option.D("usePlatformCompressionApi"))
			{
				if (option.x())
				{
					return usePlatformCompressionApi.ToString();
				}
				usePlatformCompressionApi = option.f();
			}
			else if (option.D("EnableDeleteFileEvents"))
			{
				if (option.x())
				{
					return enableDeleteFileEvents.ToString();
				}
				enableDeleteFileEvents = option.f();
			}
			else if (option.D("VerifyPassword"))
			{
				if (option.x())
				{
					// A negative index makes TestEntries check every entry; any other index checks
					// just that one.
					int index = option.L();
					return TestEntries(index).ToString();
				}
			}
			else if (option.D("UseIBM437AsDefaultEncoding"))
			{
				if (option.x())
				{
					return useIbm437AsDefaultEncoding.ToString();
				}
				useIbm437AsDefaultEncoding = option.f();
			}
			else
			{
				return base.ApplyOption(option);
			}
			// Options that were set, and read-only options that were not read, all end here.
			return "";
		}
		protected internal System.String comment = "";
		private System.String password = "";
		/// <summary>
		/// Passed with maximumModelOrder to ModelCodec when compressionMethod is 1.
		/// </summary>
		private int subAllocSize = 64;
		private int maximumModelOrder = 16;
		/// <summary>
		/// Passed to DeflateCodec when compressionMethod is 2.
		/// </summary>
		private int blockSize = 9;
		/// <summary>
		/// When true, SaveToStream finishes and releases the writer after one pass; when false, it
		/// keeps activeWriter for later calls.
		/// </summary>
		private bool closeArchiveAfterCompress = true;
		/// <summary>
		/// Stays WriterIdle until SaveToStream sets up a writer that is to stay open; any failure
		/// in SaveToStream and any call to ResetState put it back to WriterIdle.
		/// </summary>
		private int writerState = WriterIdle;
		/// <summary>
		/// Makes GetNameEncoding fall back to IBM437 for entry names.
		/// </summary>
		private bool useIbm437AsDefaultEncoding = true;

        public ZipArchive(object listener, object owner):base(owner)
        {
            // A listener that is not an IEventListener is not stored here.
            if (listener is IEventListener)
            {
                base.hfe = (IEventListener)listener;
            }
        }
        /// <summary>
        /// Reads the whole input in hfd-sized chunks until WX returns -1, feeding each chunk to a
        /// Crc32Table, and returns its result. With no source, the file at filePath is opened and
        /// read. With a source, the negated byte total is passed to Nz, and CodecException 106 is
        /// thrown when source.tH() is false.
        /// </summary>
        private long ComputeCrc(System.String filePath, ByteSource source)
		{
			if (source == null)
			{
				ReadableFile file = new ReadableFile(filePath);
				byte[] buffer = new byte[ArchiveComponent.hfd];
				int read = 0;
				Crc32Table crc = new Crc32Table();
				while ((read = file.WX(buffer, 0, ArchiveComponent.hfd)) != (- 1))
				{
					crc.Su(buffer, 0, read);
				}
				file.XA();
				return crc.Ql();
			}
			long total = 0;
			byte[] data = new byte[ArchiveComponent.hfd];
			int count = 0;
			Crc32Table checksum = new Crc32Table();
			while ((count = source.WX(data, 0, ArchiveComponent.hfd)) != (- 1))
			{
				total += count;
				checksum.Su(data, 0, count);
			}
			source.Nz(- total);
			if (!source.tH())
			{
				throw new CodecException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}
			return checksum.Ql();
		}
		/// <summary>
		/// Builds the ZipEntry for one item, gives it to target, then copies the input data to
		/// target chunk by chunk. It returns the entry, or null when base.l is set after the data
		/// loop.
		/// </summary>
		public ZipEntry WriteEntry(System.String entryName, System.String filePath, int attributes, System.String entryComment, ByteSource source, long lastWriteTicks, IArchiveTarget target, int entrySizeHint, System.String entryPassword, bool generateUniqueKeys, int compressionLevel, bool readFromFile, byte[] encryptionHeader)
		{
			// Per-chunk progress calls are made only for these two writer types.
			bool reportProgress = target is StreamArchiveWriter || target is ArchiveWriter;
			ZipEntry entry = new ZipEntry(entryName);
			// The given timestamp is used for stream input or when not reading from a file;
			// otherwise the timestamp comes from PathHelper on filePath.
			if (source != null || !readFromFile)
			{
				entry.SetLastWriteTicks(lastWriteTicks);
			}
			else
			{
				entry.SetLastWriteTicks(new PathHelper(filePath).i());
			}
			// Attributes are stored through SetCrc32. ExtractEntry later tests bit 16 of GetCrc32
			// to treat an entry as a directory, and LoadEntries reads the value back the same way.
			entry.SetCrc32(attributes);
			entry.SetComment(entryComment);
			entry.SetPartial(GetMarkAsText());
			// Directories (AJ true or attribute bit 16 set) get a header only: method 0, version
			// 10, zero offset and size, no data and no closing target.gO call.
			if (AJ(filePath) || (attributes & 16) == 16)
			{
				entry.SetCompressionMethod(0);
				entry.SetVersionNeeded(10);
				entry.SetLocalHeaderOffset(0L);
				entry.SetUncompressedSize(0L);
				target.gV(entry);
			}
			else
			{
				if (compressionLevel < 0)
				{
					// A negative level means the default hfk.
					compressionLevel = hfk;
				}
				entry.SetKeyLength(compressionLevel);
				// Level 0 stores the data with method 0, whatever compressionMethod says.
				if (compressionLevel == 0)
				{
					entry.SetCompressionMethod(0);
					entry.SetVersionNeeded(10);
				}
				else
				{
					// compressionMethod 0 writes method code 8 and passes the level to the target,
					// 1 writes 98, and 2 writes 12; any other value leaves the method unset.
					switch (this.compressionMethod)
					{
						
						case 0: 
							entry.SetCompressionMethod(8);
							target.gH(compressionLevel);
							break;
						
						case 1: 
							entry.SetCompressionMethod(98);
							break;
						
						case 2: 
							entry.SetCompressionMethod(12);
							break;
						
					}
				}
				// An entry is encrypted when either password is set, and the archive-wide one
				// wins: archive "" with entry "x" uses "x", while archive "a" with entry "x" uses
				// "a". The unique-keys flag and the size hint follow the same choice.
				if (!password.Equals("") || !entryPassword.Equals(""))
				{
					entry.SetPasswordSalt(hew);
					entry.SetPassword(password.Equals("")?entryPassword:password);
					entry.SetEncrypted(true);
					entry.SetDataDescriptor(password.Equals("")?generateUniqueKeys:AesGenerateUniqueKeys);
					entry.SetEncryptionHeader(encryptionHeader);
					entrySizeHint = password.Equals("")?entrySizeHint:sizeHint;
					// A zero hint needs either a full pre-read of the input through ComputeCrc or,
					// with useFileModifiedByte, SetUtf8(true); a non-zero hint goes to
					// SetAesStrength.
					if (entrySizeHint == 0)
					{
						if (!useFileModifiedByte)
						{
							entry.SetCompressedSize(ComputeCrc(filePath, source));
						}
						else
						{
							entry.SetUtf8(true);
						}
					}
					else
					{
						entry.SetAesStrength(entrySizeHint);
					}
				}
				if (source != null)
				{
					// 4,200,000,000 lies below 2^32 = 4,294,967,296, so inputs near the 32-bit
					// limit also get Zip64. Stream inputs are measured by source.A.Length and
					// files by PathHelper.T().
					if (source.A.Length > 4200000000L)
					{
						entry.SetZip64(true);
					}
				}
				else if (new PathHelper(filePath).T() > 4200000000L)
				{
					entry.SetZip64(true);
				}
				if (forceZip64Format)
				{
					entry.SetZip64(true);
				}
				// The header goes to target.gV only after every field above is final; the data
				// follows it.
				target.gV(entry);
				if (source == null & readFromFile)
				{
					// With readFromFile and no stream, the file is opened here and then read like
					// any other source.
					source = new ReadableFile(filePath);
				}
				if (source != null)
				{
					System.Security.Cryptography.HashAlgorithm hash = null;
					// When ByteArrayHelper.fA does not hold for the algorithm name from T(), the
					// data is hashed as it is written; a name CryptoFactory rejects becomes
					// CodecException 300.
					if (!ByteArrayHelper.fA(((ArchiveComponent) this).T()))
					{
						try
						{
							hash = CryptoFactory.a(((ArchiveComponent) this).T());
						}
						catch (System.Security.Cryptography.CryptographicException)
						{
							throw new CodecException(300, "Not supported hash algorithm:" + ((ArchiveComponent) this).T());
						}
					}
					byte[] buffer = new byte[ArchiveComponent.hfd];
					int read = 0;
					try
					{
						byte[] hashOutput = new byte[ArchiveComponent.hfd];
						// Reading stops when WX returns -1 or base.l is set. Each chunk is added
						// to hfm, hashed when a hash is active, written with target.WH, and
						// followed by OX(0).
						while ((read = source.WX(buffer, 0, ArchiveComponent.hfd)) != (- 1) && !base.l)
						{
							hfm += read;
							if (reportProgress)
							{
								this.L(null, 0, hfo, hfm);
							}
							if (read > 0 && hash != null)
							{
								try
								{
									hash.TransformBlock(buffer, 0, read, hashOutput, 0);
								}
								catch (System.Security.Cryptography.CryptographicException e)
								{
									throw new CodecException(301, "Error computing hash:" + CodecException.D(e));
								}
							}
							target.WH(buffer, 0, read);
							OX(0);
						}
						if (hash != null)
						{
							try
							{
								hash.TransformFinalBlock(ProtocolBase.N, 0, 0);
							}
							catch (System.Security.Cryptography.CryptographicException e)
							{
								throw new CodecException(301, "Error computing hash:" + CodecException.D(e));
							}
							// The finished digest is stored on the entry with SetEncryptionSalt,
							// and SaveEntry copies it back to the item.
							entry.SetEncryptionSalt(hash.Hash);
						}
					}
					finally
					{
						// source.XA() runs here so that it happens even when hashing or writing
						// throws.
						source.XA();
					}
				}
				if (base.l)
				{
					// The entry is left without target.gO and null is returned; callers check
					// base.l before using the result.
					return null;
				}
				target.gO();
			}
			return entry;
		}
		protected internal virtual void  SaveEntry(int index, IArchiveTarget target)
		{
			// skip is a one-element array so that w and the checks below can change the decision
			// in place; it starts from D applied to the item's path.
			bool[] skip = new bool[]{D(((ArchiveItem) hem[index]).C(), index)};
			// Items whose relative path leaves the root folder are always skipped, with message
			// 136.
			if (!U(index))
			{
				skip[0] = true;
				T("File has relative path outside the root folder.", 136, index, ((ArchiveItem) hem[index]).n(), true);
			}
			w(index, skip);
			if (skip[0])
			{
				return ;
			}
			int attributes;
			string entryPassword;
			string[] passwordArgs;
			ZipEntry entry;
			// For items without a source stream whose path passes AJ, the attributes are refreshed
			// from the path before writing.
			if (((ArchiveItem) hem[index]).Ui() == null && AJ(((ArchiveItem) hem[index]).C()))
			{
				int newAttributes = T(new PathHelper(((ArchiveItem) hem[index]).C()), true);
				((ArchiveItem) hem[index]).C(newAttributes);
			}
			attributes = ((ArchiveItem) hem[index]).i();
			entryPassword = ((ArchiveItem) hem[index]).Up();
			if (entryPassword == null)
			{
				entryPassword = "";
			}
			// The listener may replace args[0], and its reply becomes the entry password.
			passwordArgs = new System.String[]{entryPassword};
			this.RaiseMessage(index, passwordArgs);
			if (!entryPassword.Equals(passwordArgs[0]))
			{
				entryPassword = passwordArgs[0];
			}
			entry = WriteEntry(((ArchiveItem) hem[index]).n(), ((ArchiveItem) hem[index]).C(), attributes, ((ArchiveItem) hem[index]).m(), ((ArchiveItem) hem[index]).Ui(), FileTimeConverter.D(((ArchiveItem) hem.e(index)).o()), target, ((ArchiveItem) hem[index]).a(), entryPassword, ((ArchiveItem) hem[index]).K(), ((ArchiveItem) hem[index]).y(), ((ArchiveItem) hem[index]).p(), ((ArchiveItem) hem[index]).Ul());
			// Results are copied back only when base.l is not set, because WriteEntry returns null
			// otherwise.
			if (!base.l)
			{
				((ArchiveItem) hem[index]).q(entry.GetCompressedSize());
				((ArchiveItem) hem[index]).U(entry.GetLocalHeaderOffset());
				((ArchiveItem) hem[index]).gg(entry.GetUncompressedSize());
				((ArchiveItem) hem[index]).v(true);
				((ArchiveItem) hem[index]).gv(entry.GetEncryptionSalt());
				((ArchiveComponent) this).p(index);
			}
		}
		public bool ContainsEntry(System.String name)
		{
			// A linear scan that compares names with exact, case-sensitive string.Equals.
			for (int i = 0; i < hem.Count; i++)
			{
				if (((ArchiveItem) hem[i]).n().Equals(name))
				{
					return true;
				}
			}
			return false;
		}
		public void  AppendToArchive()
		{
			if (base.D())
			{
				base.y(125, "Component is busy.");
			}
			// Only an on-disk archive can be appended to: in-memory bytes, a stream source or an
			// empty path each take an error path.
			if (this.inMemoryArchive != null && this.inMemoryArchive.Length != 0)
			{
				base.y(121, "Append not supported for in-memory archives.");
			}
			else if (hfa != null)
			{
				base.y(121, "Append not supported for streamed archives.");
			}
			else if (hfo.Length == 0)
			{
				base.y(121, "Append not supported for in-memory archives.");
			}
			else if (!new PathHelper(hfo).n())
			{
				base.y(119, "A valid archive filename must be specified.");
			}
			bool completed = false;
			try
			{
				// A separate ZipArchive loads the file's current entries, so name clashes can be
				// checked without touching this instance's list.
				ZipArchive existing = new ZipArchive(hfe, new System.Object());
				existing.SetInheritPermissions(this.GetInheritPermissions());
				existing.L(this.L());
				existing.SetArchiveName(base.gA());
				if (base.D())
				{
					base.y(125, "Component is busy.");
				}
				// Both branches open a fresh ArchiveWriter on hfo and load existing from it; they
				// differ only in that the second also sets A to 1.
				if (((ArchiveComponent) this).A == 1 && !Archive.x())
				{
					Archive = new ArchiveWriter(hfo, CreateCompressor(), hew, hfe);
					existing.LoadEntries(Archive);
				}
				else
				{
					((ArchiveComponent) this).A = 1;
					Archive = new ArchiveWriter(hfo, CreateCompressor(), hew, hfe);
					existing.LoadEntries(Archive);
				}
				// selected is indexed like this list and marks the items to add; replaced is
				// indexed like the file's entries and marks those to drop before adding.
				bool[] selected = new bool[hem.Count];
				bool[] replaced = new bool[Archive.hnx];
				bool replaceExisting = false;
				int count = 0;
				// hfn will total the bytes to add, which drives the Zip64 decision below; hfm
				// restarts for progress.
				hfn = 0L;
				hfm = 0L;
				for (int i = 0; i < hem.Count; i++)
				{
					selected[i] = false;
					if (!r(i))
					{
						ArchiveItem item = (ArchiveItem) hem[i];
						bool add;
						// Items with no source stream, an empty path and U() false get a(false).
						// Among them, a name ending in a slash or backslash gets attribute bit 16,
						// which WriteEntry treats as a directory, and a zero timestamp is replaced
						// with ArrayCopier.D converted by FileTimeConverter.y.
						if (!item.U() && ByteArrayHelper.fA(item.C()) && item.Ui() == null)
						{
							item.a(false);
							if (item.n().EndsWith("/", StringComparison.Ordinal) || item.n().EndsWith("\\", StringComparison.Ordinal))
							{
								item.C(item.i() | 16);
							}
							if (item.o() == 0)
							{
								long ticks = ArrayCopier.D();
								ticks = FileTimeConverter.y(ticks);
								item.y(ticks);
							}
						}
						else
						{
							item.a(true);
						}
						add = !item.p();
						// A name already in the file goes to f with hfh as the default overwrite
						// choice. A rename wins over an overwrite; if neither is chosen, the item
						// is not added and D is called with message 133.
						if (!item.U() && !D(item.C(), i))
						{
							if (!existing.ContainsEntry(item.n()))
							{
								add = true;
							}
							else
							{
								string name = item.n();
								string[] names = new string[]{name};
								bool[] overwriteArgs = new bool[]{hfh};
								f(names, overwriteArgs);
								bool renamed = !name.Equals(names[0]);
								bool overwrite = overwriteArgs[0];
								if (overwrite | renamed)
								{
									if (renamed)
									{
										add = true;
										item.e(names[0]);
									}
									else if (overwrite)
									{
										add = true;
										// Only the first file entry with that name is marked for
										// removal.
										for (int j = 0; j < Archive.hnx; j++)
										{
											if (name.Equals(Archive.J(j).GetFileName()))
											{
												replaced[j] = true;
												break;
											}
										}
										replaceExisting = true;
									}
								}
							}
							if (!add)
							{
								D("File already exists in the archive.", 133, i, item.n());
							}
						}
						if (add)
						{
							selected[i] = true;
							// Stream items add their source length to hfn, and other items add the
							// value of s().
							if (item.Ui() != null)
							{
								hfn += item.Ui().A.Length;
							}
							else
							{
								hfn += item.s();
							}
							count++;
						}
					}
				}
				// When any entry was marked, Archive.T receives the marks and existing; the writer
				// is then closed and reopened on hfo before new entries are added.
				if (replaceExisting)
				{
					((ArchiveComponent) this).A = 2;
					Archive.T(replaced, existing);
					CloseStream();
					Archive = new ArchiveWriter(hfo, CreateCompressor(), hew, hfe);
					((ArchiveComponent) this).A = 1;
				}
				if (count > 0)
				{
					((ArchiveWriter) Archive).gM(GetComment());
					// Zip64 is switched on when the current file size plus the bytes to add passes
					// the same 4,200,000,000 limit that WriteEntry uses.
					if (new PathHelper(hfo).T() + hfn > 4200000000L)
					{
						((ArchiveWriter) Archive).gt(true);
					}
					// Entries already in the archive plus the new ones are checked against the
					// 16-bit count limit.
					if (Archive.hnx + count > 65534)
					{
						((ArchiveWriter) Archive).gt(true);
					}
					((ArchiveComponent) this).A = 2;
					// The root-folder check and w run again for each selected item. Unlike
					// SaveEntry, the entry comment is written empty and the item's own password is
					// used without asking the listener.
					for (int i = 0; i < hem.Count; i++)
					{
						if (selected[i])
						{
							bool[] skip = new bool[1];
							if (!U(i))
							{
								skip[0] = true;
								T("File has relative path outside the root folder.", 136, i, ((ArchiveItem) hem[i]).n(), true);
							}
							w(i, skip);
							if (!skip[0])
							{
								ArchiveItem item = (ArchiveItem) hem[i];
								int attributes = item.i();
								WriteEntry(item.n(), item.C(), attributes, "", item.Ui(), FileTimeConverter.D(item.o()), (IArchiveTarget) Archive, item.a(), item.Up(), item.K(), item.y(), item.p(), item.Ul());
								if (!base.l)
								{
									item.v(true);
									((ArchiveComponent) this).p(i);
								}
							}
						}
					}
					if (base.l)
					{
						((ArchiveWriter) Archive).J();
					}
					else
					{
						((ArchiveWriter) Archive).gA();
					}
				}
				// Setting completed stops the finally block from closing a second time. The
				// archive is then reopened to refresh the list unless base.l is set, and base.l is
				// cleared.
				CloseStream();
				completed = true;
				((ArchiveComponent) this).A = 0;
				if (!base.l)
				{
					this.OpenArchive();
				}
				base.l = false;
				return ;
			}
			catch (System.IO.IOException e)
			{
				J(e);
				return ;
			}
			finally
			{
				// A is reset to 0 on every exit unless it is 1.
				if (((ArchiveComponent) this).A != 1)
				{
					((ArchiveComponent) this).A = 0;
				}
				if (!completed)
				{
					try
					{
						CloseStream();
					}
					catch (System.IO.IOException e)
					{
						J(e);
					}
				}
			}
		}
		public void  DeleteEntries(System.String pattern)
		{
			if (base.D())
			{
				base.y(125, "Component is busy.");
			}
			if (this.inMemoryArchive != null && this.inMemoryArchive.Length != 0)
			{
				base.y(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				// Reopening makes list indexes match the file. An entry is marked when p matches
				// its name against pattern and does not match it against I, and the marks go to
				// Archive.T; the list is reloaded afterwards unless base.l is set.
				this.OpenArchive();
				Archive.L();
				((ArchiveComponent) this).A = 2;
				bool[] selected = new bool[hem.Count];
				for (int i = 0; i < hem.Count; i++)
				{
					selected[i] = p(((ArchiveItem) hem[i]).n(), pattern, false) && !p(((ArchiveItem) hem[i]).n(), I, false);
				}
				Archive.T(selected, this);
				((ArchiveComponent) this).A = 1;
				if (!base.l)
				{
					this.OpenArchive();
				}
				base.l = false;
			}
			catch (System.IO.IOException e)
			{
				J(e);
			}
		}
		/// <summary>
		/// Maps 0 to StoreCodec, 1 to ModelCodec, 2 to DeflateCodec, and any other value to
		/// StoreCodec; WriteEntry stores method codes 8, 98 and 12 for the same three values.
		/// </summary>
		public ICodec CreateCompressor()
		{
			ICodec codec;
			switch (this.compressionMethod)
			{
				
				case 0: 
					codec = new StoreCodec();
					break;
				
				case 1: 
					codec = new ModelCodec(GetMaximumModelOrder(), this.GetSubAllocSize());
					break;
				
				case 2: 
					codec = new DeflateCodec(blockSize);
					break;
				
				default: 
					codec = new StoreCodec();
					break;
				
			}
			return codec;
		}
		public override void  SaveToStream()
		{
			try
			{
				// The first call, or any call after the writer was released, sets up a new writer;
				// when CloseArchiveAfterCompress is false, later calls skip this setup and call
				// w() instead.
				if (writerState == WriterIdle)
				{
					if (!this.BS())
					{
						return ;
					}
					((ArchiveComponent) this).A = 2;
					// An empty hfo leaves path null.
					PathHelper path = hfo.Equals("")?null:new PathHelper(hfo);
					ICodec codec = CreateCompressor();
					// An output stream hez wins, with this instance as EncoderProps only when hfl
					// is set. Otherwise hfl writes through StreamWriter to a new file, or to no
					// stream when there is no path, and the default is StreamArchiveWriter opening
					// the path read-write.
					if (hfl && hez != null)
					{
						activeWriter = new StreamWriter(hez, codec, hew, (EncoderProps) this);
					}
					else if (hez != null)
					{
						activeWriter = new StreamWriter(hez, codec, hew, (EncoderProps) null);
					}
					else if (hfl && path == null)
					{
						activeWriter = new StreamWriter((ByteSource) null, codec, hew, (EncoderProps) this);
					}
					else if (hfl)
					{
						activeWriter = new StreamWriter((ByteSource) new WritableFile(path), codec, hew, (EncoderProps) this);
					}
					else
					{
						activeWriter = new StreamArchiveWriter(new FileAccessor(path, "rw"), codec, hew);
					}
					activeWriter.gY(this.GetStartingOffset());
					activeWriter.gQ(true);
					activeWriter.gM(comment);
					// Zip64 is forced when the total to add passes the limit, when
					// forceZip64Format is set, or when the list holds 65534 or more entries.
					if (hfn > 4200000000L || forceZip64Format)
					{
						activeWriter.gt(true);
					}
					if (hem.Count >= 65534)
					{
						activeWriter.gt(true);
					}
					if (!password.Equals(""))
					{
						if (hfl || hez != null)
						{
							if (!this.EnableStreamingEncryption)
							{
								base.y(106, "Streaming not supported while encrypting zip files.");
							}
						}
					}
					if (!this.GetCloseArchiveAfterCompress())
					{
						writerState = WriterOpen;
					}
				}
				else
				{
					w();
				}
				for (int i = 0; i < hem.Count; i++)
				{
					// Items are written when their base.A flag is set, and skipped once base.l is
					// set.
					if (base.A[i] && !base.l)
					{
						SaveEntry(i, activeWriter);
					}
				}
				if (this.GetCloseArchiveAfterCompress())
				{
					// The writer is finished only when base.l is not set. It is released when hez
					// is null or hex is true, and then dropped so that the next call starts over.
					if (!base.l)
					{
						activeWriter.gA();
					}
					if (hez == null || hex)
					{
						activeWriter.XA();
					}
					activeWriter = null;
					writerState = WriterIdle;
				}
			}
			catch (System.Exception e)
			{
				// On any failure the writer state is reset and the writer released on a
				// best-effort basis, with that release's own errors dropped. IOExceptions go to J,
				// CodecExceptions are rethrown, and others are wrapped as code 700, e.g. "Unknown
				// exception type (NullReferenceException): ...".
				writerState = WriterIdle;
				try
				{
					if (hez == null || hex)
					{
						if (activeWriter != null)
						{
							activeWriter.XA();
						}
					}
				}
				catch (System.Exception)
				{
				}
				((ArchiveComponent) this).A = 0;
				if (e is System.IO.IOException)
				{
					J((System.IO.IOException) e);
				}
				else
				{
					if ((System.Object) e is CodecException)
					{
						throw (CodecException) e;
					}
					System.String typeName = e.GetType().Name;
					System.String message = "Unknown exception type (" + typeName + "): " + CodecException.D(e);
					throw new CodecException(700, message);
				}
			}
			((ArchiveComponent) this).A = 0;
			// When base.l is set, f() is called on the archive path with errors ignored, and then
			// ResetState runs.
			if (base.l)
			{
				try
				{
					new PathHelper(hfo).f();
				}
				catch (System.Exception)
				{
				}
				ResetState();
			}
		}
		private string GetNameEncoding()
		{
			// Returns hew unless ByteArrayHelper.fA holds for it; in that case it returns IBM437
			// when useIbm437AsDefaultEncoding is true, and hew unchanged otherwise.
			if (!ByteArrayHelper.fA(hew))
			{
				return hew;
			}
			if (useIbm437AsDefaultEncoding)
			{
				return "IBM437";
			}
			return hew;
		}
		private void  LoadEntries(ArchiveReader reader)
		{
			// The list is cleared and rebuilt so that hem[i] and reader entry i describe the same
			// file; ExtractEntry, TestEntries and DeleteEntries depend on this.
			hem.Clear();
			for (int i = 0; i < reader.hnx; i++)
			{
				ZipEntry entry = reader.J(i);
				// AddEntry appends, so entry i lands at index i. The lines below copy the reader's
				// fields, turn U+00A0 no-break spaces in names into 'á', set the archive password
				// on each entry, and store the AES strength only for strong-encrypted entries.
				AddEntry();
				((ArchiveItem) hem.e(i)).y(FileTimeConverter.y(entry.GetLastWriteTicks()));
				((ArchiveItem) hem[i]).e(((ArchiveComponent) this).K(entry.GetFileName()).Replace('\u00A0', 'á'));
				((ArchiveItem) hem[i]).gX(m(entry.GetFileName()).Replace('\u00A0', 'á'));
				((ArchiveItem) hem[i]).U(entry.GetLocalHeaderOffset());
				((ArchiveItem) hem[i]).gg(entry.GetUncompressedSize());
				((ArchiveItem) hem[i]).C(entry.GetCrc32());
				((ArchiveItem) hem[i]).T(entry.GetComment());
				((ArchiveItem) hem[i]).gO(password);
				((ArchiveItem) hem[i]).gH(entry.IsEncrypted());
				((ArchiveItem) hem[i]).q(entry.GetCompressedSize());
				((ArchiveItem) hem[i]).gd(entry.IsStrongEncrypted()?entry.GetAesStrength():0);
				((ArchiveItem) hem[i]).v(true);
			}
			// The archive comment comes from reader.B, and isOpen records that a load has
			// happened.
			comment = reader.B;
			this.isOpen = true;
		}
		public override void  OpenArchive()
		{
			if (base.D())
			{
				base.y(125, "Component is busy.");
			}
			((ArchiveComponent) this).A = 1;
			try
			{
				// Any reader from an earlier open is closed first.
				if (Archive != null)
				{
					CloseStream();
				}
				// Source priority is the hfa stream, then the hfo path when there are no in-memory
				// bytes, then inMemoryArchive.
				if (hfa != null)
				{
					Archive = new ArchiveReader(hfa, GetNameEncoding(), hfe, ignoreVersion);
				}
				else if (this.inMemoryArchive == null || this.inMemoryArchive.Length == 0)
				{
					if (hfo.Equals(""))
					{
						base.y(119, "A valid archive filename must be specified.");
					}
					Archive = new ArchiveReader(hfo, GetNameEncoding(), hfe, ignoreVersion);
				}
				else
				{
					Archive = new ArchiveReader(this.inMemoryArchive, GetNameEncoding(), hfe, ignoreVersion);
				}
				Archive.y(usePlatformCompressionApi);
				LoadEntries(Archive);
				// This is the same call that ReleaseArchive makes.
				Archive.i();
			}
			catch (System.Exception e)
			{
				// On any failure the list is emptied before the error is handed to J.
				hem.Clear();
				((ArchiveComponent) this).J();
				J(e);
			}
		}
		protected internal override void  SetEntryPassword(int index)
		{
			System.String entryPassword = ((ArchiveItem) hem[index]).Up();
			// An empty entry password sends nothing to the reader.
			if (!entryPassword.Equals(""))
			{
				Archive.D(EncodePassword(entryPassword));
			}
		}
		protected internal override void  PrepareArchive()
		{
			Archive.L();
		}
		protected internal override void  ReleaseArchive()
		{
			Archive.i();
		}
		protected internal void  CloseStream()
		{
			if (Archive != null)
			{
				Archive.D();
			}
		}
		protected internal override void  ExtractEntry(int index)
		{
			try
			{
				// Bit 16 of the stored attributes, read through GetCrc32, marks a directory and
				// nothing is read. When its path is non-empty, c is set and Um() is null, a
				// failing PathHelper n() and qE() check leads to error 113.
				if ((Archive.J(index).GetCrc32() & 16) != 0)
				{
					if (((ArchiveItem) hem[index]).C().Length > 0 && c && ((ArchiveItem) hem[index]).Um() == null)
					{
						System.String directory = base.Y + ((ArchiveItem) hem[index]).C();
						if (!new PathHelper(directory).n() && !new PathHelper(directory).qE())
						{
							base.y(113, "Failed to create necessary directories.");
						}
					}
				}
				else
				{
					// File entries go through D with the reader's stream for this index. When
					// extraction succeeded and the same conditions hold, the list attributes are
					// then applied via o.
					bool extracted = D(((ArchiveItem) hem[index]).C(), ((ArchiveItem) hem[index]).n(), Archive.e(index), Archive.J(index).GetLastWriteTicks(), index, ((ArchiveItem) hem[index]).Um());
					if (((ArchiveItem) hem[index]).Um() == null & extracted && !base.l && c && !((ArchiveItem) hem[index]).C().Equals(""))
					{
						this.o(new PathHelper(base.Y + ((ArchiveItem) hem[index]).C()), ((ArchiveItem) hem[index]).i());
					}
				}
			}
			catch (System.IO.IOException e)
			{
				J(e);
			}
			catch (CodecException e)
			{
				// Code 105 asks the listener for a password, starting from an empty string. An
				// empty reply rethrows; otherwise the password is stored and the extraction
				// retried, which repeats for every non-empty reply that fails the same way.
				if (e.D() == 105)
				{
					System.String[] passwordArgs = new System.String[]{""};
					this.RaiseMessage(index, passwordArgs);
					if (passwordArgs[0].Length == 0)
					{
						throw e;
					}
					((ArchiveItem) hem[index]).gO(passwordArgs[0]);
					SetEntryPassword(index);
					this.ExtractEntry(index);
				}
				else
				{
					throw e;
				}
			}
		}
		protected internal override void  CloseIfOpen()
		{
			if (Archive != null)
			{
				CloseStream();
			}
		}
		public override void  ResetState()
		{
			// Clears the password (on every entry as well), comment, text flag, offset, open flag,
			// platform API, Zip64 and delete-event flags, and the writer state. Compression
			// settings, ignoreVersion, AesGenerateUniqueKeys and the encoding choice are left as
			// they are.
			base.ResetState();
			SetPassword("");
			SetComment("");
			this.SetMarkAsText(false);
			startingOffset = 0;
			this.isOpen = false;
			usePlatformCompressionApi = false;
			forceZip64Format = false;
			enableDeleteFileEvents = false;
			writerState = WriterIdle;
		}
		public bool TestEntries(int index)
		{
			// A negative index tests every entry and any other index only that one; an index
			// matching no entry tests nothing and returns true.
			bool valid = true;
			if (!this.isOpen)
			{
				this.OpenArchive();
			}
			try
			{
				Archive.L();
				for (int i = 0; i < Archive.hnu.Length; i++)
				{
					if (index < 0 || index == i)
					{
						ZipEntry entry = Archive.hnu[i];
						SetEntryPassword(i);
						// Only encrypted entries are tried, and opening their stream with the
						// entry's password must not throw. The first failure sets false and ends
						// the loop; unencrypted entries count as valid without being read.
						if (entry.IsEncrypted())
						{
							ByteSource stream = null;
							try
							{
								try
								{
									stream = Archive.e(i);
								}
								catch (System.Exception)
								{
									valid = false;
									break;
								}
							}
							finally
							{
								if (stream != null)
								{
									try
									{
										stream.XA();
									}
									catch (System.Exception)
									{
									}
								}
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
			finally
			{
				try
				{
					// Archive.i() runs in every case with its errors ignored, and any other
					// exception leaves valid as it was.
					Archive.i();
				}
				catch (System.Exception)
				{
				}
			}
			return valid;
		}
		public void RaiseMessage(int index, string[] args)
		{
			// args is shared with the listener's XS, which can change its elements, and callers
			// read args[0] back. Without an IEventListener in hfe, args stays as given.
			if (hfe != null && (object)hfe is IEventListener)
			{
				((IEventListener) hfe).XS(index, args);
			}
		}
		
		
		/// <summary>
		/// The two writerState values: no writer set up, or activeWriter kept open between calls.
		/// </summary>
		private static int WriterIdle = 0;
		private static int WriterOpen = 1;
	}
}
