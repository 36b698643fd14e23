using System;
using System.IO;

namespace rxo220k
{
	internal class IWy : IIo, IaJ
	{
		/// <summary>
        /// The archive currently opened for reading.
        /// </summary>
		protected internal IJE Q;
		/// <summary>
		/// Holds archive bytes that kP reads when they are non-empty and no dkf stream is set; Sh
		/// and Rv refuse to run while it holds data, and RQ clears it.
		/// </summary>
		private byte[] archiveData;

		internal bool W = false;

		/// <summary>
        /// Whether or not to enable streaming encryption.
        /// </summary>
		internal bool R = false;
		internal bool dlz = false;
		private bool ignoreVersion = false;
		private bool useFileModifiedByte = false;
		private bool inheritPermissions = false;
		private int presetCrc = 0;
		private long startingOffset = 0;
		private int compressionMethod = 0;
		private bool forceZip64 = false;
		private bool useIbm437 = false;
		/// <summary>
		/// When false, RT calls kP first; LoadEntries sets it and kY clears it.
		/// </summary>
		private bool entriesLoaded = true;
		private bool enableDeleteFileEvents = false;
		private bool usePlatformCompressionApi = false;
		private bool preloadEntries = false;

		internal IJU v;

		public void OL(byte[] buffer, int offset, int count)
		{
			r(buffer, count, base.v, dko);
		}

		public void RG(long value)
		{
			startingOffset = value;
		}

		public long S()
		{
			return startingOffset;
		}

		public bool y()
		{
			return this.inheritPermissions;
		}

		public void RC(bool value)
		{
			inheritPermissions = value;
		}

		/// <summary>
		/// Null becomes empty, and the value is copied into every item currently in base.n.
		/// </summary>
		public virtual void RI(string value)
		{
			password = (value == null) ? "" : value;
			for (int i = 0; i < base.n.c();i ++)
			{
				((IWR) base.n.x(i)).i(password);
			}
		}

		public bool w()
		{
			return enableDeleteFileEvents;
		}

		public bool c()
		{
			return closeAfterCompress;
		}

		public void Rj(bool value)
		{
			closeAfterCompress = value;
		}

		public int M()
		{
			return this.compressionMethod;
		}

		public void RW(int value)
		{
			compressionMethod = value;
		}

		public int N()
		{
			return subAllocSize;
		}

		public void Rh(int value)
		{
			subAllocSize = value;
		}

		public int B()
		{
			return maxModelOrder;
		}

		public void RL(int value)
		{
			maxModelOrder = value;
		}

		public void Rs(int value)
		{
			presetCrc = value;
		}

		public string t()
		{
			return dly;
		}

		public void RA(string value)
		{
			if (value == null)
			{
				value = "";
			}
			dly = value;
		}

		public ICC e()
		{
			return base.n;
		}

		protected internal override void kX()
		{
			base.n.Add(new IWS());
		}

		/// <summary>
		/// An empty password gives an empty byte array; otherwise IKD converts it, passing base.W
		/// along only when base.W is non-empty.
		/// </summary>
		private byte[] EncodePassword(string value)
		{
			if (value.Equals(""))
			{
				return new byte[0];
			}
			else if (base.W.Equals("")) 
			{
				return IKD.TY(value);
			}

			return IKD.gX(value, base.W);
		}

		protected internal string dly = "";
		private string password = "";

		private int subAllocSize = 64;
		private int maxModelOrder = 16;
		private int blockSize = 9;
		private bool closeAfterCompress = true;
		private int archiveState = StateClosed;
		public void Rk(bool value)
		{
			W = value;
		}

		public bool f()
		{
			return W;
		}

		public void Rn(bool value)
		{
			R = value;
		}

		public bool l()
		{
			return R;
		}

		public void RF(bool value)
		{
			dlz = value;
			for (int i = 0; i < base.n.c();i ++)
			{
				((IWR) base.n.x(i)).w(dlz);
			}
		}

		public bool r()
		{
			return dlz;
		}

		/// <summary>
		/// Setting the value through the base also drops archiveData, so kP no longer reads the old
		/// in-memory bytes.
		/// </summary>
		public override void RQ(string value)
		{
			base.RQ(value);
			archiveData = null;
		}

		/// <summary>
		/// Each name has a query path (option.e() true) that returns the current value as a string,
		/// and a set path that stores the value and returns an empty string; unknown names go to
		/// the base class.
		/// </summary>
		protected internal override string Iv(IKQ option)
		{
			if (option.S("StartingOffset"))
			{
				if (option.e())
				{
					return S().ToString();
				}
				RG(option.r());
			}
			else if (option.S("markastext"))
			{
				if (option.e())
				{
					return f().ToString();
				}
				Rk(option.a());
			}
			else if (option.S("writetoprogressevent"))
			{
				if (option.e())
				{
					return H().ToString();
				}
				((IIU) this).w(option.a());
			}
			else if (option.S("enablestreamingencryption"))
			{
				if (option.e())
				{
					return l().ToString();
				}
				Rn(option.a());
			}
			else if (option.S("aesgenerateuniquekeys"))
			{
				if (option.e())
				{
					return r().ToString();
				}
				RF(option.a());
			}
			else if (option.S("ignoreversion"))
			{
				if (option.e())
				{
					return ignoreVersion.ToString();
				}
				ignoreVersion = option.a();
			}
			else if (option.S("Files.CompressionLevel"))
			{
				// Per-file options index base.n with option.J(), and a query answers only when
				// that index is below the item count.
				if (option.e() && option.J() < base.n.c())
				{
					return ((IWS) base.n.x(option.J())).a().ToString();
				}
				((IWS) base.n.x(option.J())).V(option.w());
			}
			else if (option.S("Files.Salt"))
			{
				if (option.e() && option.J() < base.n.c())
				{
					byte[] salt = ((IWS) base.n.x(option.J())).jx();
					return IKD.TB(IKD.M(8, salt));
				}
				byte[] newSalt = IKD.u(8, IKD.TM(option.q()));
				((IWS) base.n.x(option.J())).qb(newSalt);
			}
			else if (option.S("UseFileModifiedByte"))
			{
				if (option.e())
				{
					return useFileModifiedByte.ToString();
				}
				useFileModifiedByte = option.a();
			}
			else if (option.S("InheritPermissions"))
			{
				if (option.e())
				{
					return inheritPermissions.ToString();
				}
				inheritPermissions = option.a();
			}
			else if (option.S("CompressionMethod"))
			{
				if (option.e())
				{
					return M().ToString();
				}
				RW(option.w());
			}
			else if (option.S("SubAllocSize"))
			{
				if (option.e())
				{
					return N().ToString();
				}
				Rh(option.w());
			}
			else if (option.S("MaximumModelOrder"))
			{
				if (option.e())
				{
					return B().ToString();
				}
				RL(option.w());
			}
			else if (option.S("BlockSize"))
			{
				if (option.e())
				{
					return blockSize.ToString();
				}
				blockSize = option.w();
			}
			else if (option.S("CloseArchiveAfterCompress"))
			{
				if (option.e())
				{
					return c().ToString();
				}
				Rj(option.a());
			}
			else if (option.S("Files.FileHash"))
			{
				// This option is query-only, as is VerifyPassword: a set changes nothing and
				// returns an empty string.
				if (option.e() && option.J() < base.n.c())
				{
					return ((IWS) base.n.x(option.J())).ju();
				}
			}
			else if (option.S("forceZip64Format"))
			{
				if (option.e())
				{
					return forceZip64.ToString();
				}
				forceZip64 = option.a();
			}
			else if (option.S("usePlatformCompressionApi"))
			{
				if (option.e())
				{
					return usePlatformCompressionApi.ToString();
				}
				usePlatformCompressionApi = option.a();
			}
			else if (option.S("EnableDeleteFileEvents"))
			{
				if (option.e())
				{
					return enableDeleteFileEvents.ToString();
				}
				enableDeleteFileEvents = option.a();
			}
			else if (option.S("VerifyPassword"))
			{
				if (option.e())
				{
					int index = option.J();
					return RT(index).ToString();
				}
			}
			else if (option.S("UseIBM437AsDefaultEncoding"))
			{
				if (option.e())
				{
					return useIbm437.ToString();
				}
				useIbm437 = option.a();
			}
			else
			{
				return base.Iv(option);
			}

			return "";
		}

		/// <summary>
		/// The handler is kept in dkj only when it is an Iao; e sends password requests to it, and
		/// it is also passed to the archive readers.
		/// </summary>
		public IWy(object handler, object parent) : base(parent)
		{
			if (handler is Iao)
			{
				dkj = (Iao) handler;
			}
		}

		/// <summary>
		/// Reads the whole input in IIU.dki-sized chunks until QW returns -1 and returns the CRC
		/// from lmK; when no stream is given, the file at path is opened and closed here.
		/// </summary>
		private long ComputeCrc(string path, ICm stream)
		{
			if (stream == null)
			{
				ICU input = new ICU(path);
				byte[] fileBuffer = new byte[IIU.dki];

				int fileRead = 0;

				lmK fileCrc = new lmK();
				while ((fileRead = input.QW(fileBuffer, 0, IIU.dki)) != -1)
				{
					fileCrc.QL(fileBuffer, 0, fileRead);
				}
				input.Lh();
				return fileCrc.Lk();
			}

			long total = 0;
			byte[] buffer = new byte[IIU.dki];
			int read = 0;
			lmK crc = new lmK();

			while ((read = stream.QW(buffer, 0, IIU.dki)) != -1)
			{
				total += read;
				crc.QL(buffer, 0, read);
			}

			// The stream is moved back by the total number of bytes read, so the later compression
			// pass sees the same bytes; a stream whose LR() is false raises IKy 106.
			stream.Wh(-total);
			if (!stream.LR())
			{
				throw new IKy(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}

			return crc.Lk();
		}

		public IJH k(string entryName, string sourcePath, int attributes, string comment, ICm source, long modified, IJU writer, int crc, string entryPassword, bool uniqueKeys, int level, bool fromFile, byte[] salt)
		{
			bool reportProgress = writer is IKR || writer is IJt;
			IJH entry = new IJH(entryName);
			// Streams and non-file sources take the time that was passed in, while file sources
			// take it from ICJ(sourcePath).q().
			if (source != null || !fromFile)
			{
				entry.kB(modified);
			}
			else
			{
				entry.kB(new ICJ(sourcePath).q());
			}

			entry.kx(attributes);
			entry.kA(comment);
			entry.ko(f());

			// Directories, found by jy on the path or by attribute bit 0x10, get method 0, kT(10),
			// and J and B set to 0, and the method returns right after the header with no data and
			// no kF call.
			if (jy(sourcePath) || (attributes & 0x10) == 0x10)
			{
				entry.M(0);
				entry.kT(10);
				entry.J(0);
				entry.B(0);
				writer.RL(entry);
			}
			else
			{
				// A negative level falls back to dkn, and level 0 is stored with method 0 just
				// like a directory.
				if (level < 0)
				{
					level = dkn;
				}

				entry.x(level);
				if (level == 0)
				{
					entry.M(0);
					entry.kT(10);
				}
				else
				{
					switch (compressionMethod)
					{
						case 0: // Deflate
							entry.M(8);
							writer.Rs(level);
							break;
						case 1: // PPMd
							entry.M(98);
							break;
						case 2: // BZip2
							entry.M(12);
							break;
					}
				}

				// The component password wins over the item password. With password "a" and
				// entryPassword "b", the entry uses "a", dlz and presetCrc; with only "b" set, it
				// uses uniqueKeys and the passed crc.
				if (password.Equals("") == false || entryPassword.Equals("") == false)
				{
					entry.ks(base.W);
					entry.kk(password.Equals("") ? entryPassword : password);
					entry.g(true);
					entry.c(password.Equals("") ? uniqueKeys : dlz);
					entry.q(salt);
					crc = (password.Equals("")) ? crc : presetCrc;
					// A zero CRC is either computed by reading the whole source beforehand or,
					// when useFileModifiedByte is set, replaced by entry.r(true).
					if (crc == 0)
					{
						if (!useFileModifiedByte)
						{
							entry.N(ComputeCrc(sourcePath, source));
						}
						else
						{
							entry.r(true);
						}
					}
					else
					{
						entry.f(crc);
					}
				}

				// ZIP64 is turned on when the stream or file length exceeds 4,200,000,000 bytes,
				// or when forceZip64 is set.
				if (source != null && source.d.Length > 4200000000L)
				{
					entry.p(true);
				}
				else if (new ICJ(sourcePath).S() > 4200000000L)
				{
					entry.p(true);
				}

				if (forceZip64)
				{
					entry.p(true);
				}

				writer.RL(entry);

				// A file source is opened here only when no stream was given; with fromFile false
				// and no stream, the entry gets a header and no data.
				if (source == null && (fromFile))
				{
					source = new ICU(sourcePath);
				}

				if (source != null)
				{
					System.Security.Cryptography.HashAlgorithm hash = null;
					// A hash is made from the algorithm name p() unless IKD.Tf(p()) holds; a name
					// that lQJ.S rejects raises IKy 300.
					if (!IKD.Tf(p()))
					{
						try
						{
							hash = lQJ.S(p());
						}
						catch (lQa)
						{
							throw new IKy(300, "Not supported hash algorithm:" + p());
						}
					}

					byte[] buffer = new byte[IIU.dki];
					int read = 0;

					try
					{
						byte[] hashOutput = new byte[IIU.dki];
						while ((read = source.QW(buffer, 0, IIU.dki)) != -1 && !I)
						{
							dko += read;
							if (reportProgress)
							{
								r(null, 0, base.v, dko);
							}

							if (read > 0 && hash != null)
							{
								try
								{
									hash.TransformBlock(buffer, 0, read, hashOutput, 0);
								}
								catch (lQa ex)
								{
									throw new IKy(301, "Error computing hash:" + IKy.a(ex));
								}
							}

							writer.Qh(buffer, 0, read);
							jG(0);
						}

						if (hash != null)
						{
							try
							{
								hash.TransformFinalBlock(IKC.S, 0, 0);
							}
							catch (lQa ex)
							{
								throw new IKy(301, "Error computing hash:" + IKy.a(ex));
							}

							entry.o(hash.Hash);
						}
					}
					finally
					{
						source.Lh();
					}
				}

				if (I)
				{
					return null;
				}

				writer.kF();
			}

			return entry;
		}

		protected internal virtual void GQ(int index, IJU writer)
		{
			bool[] skip = new bool[] {H(((IWR) base.n.i(index)).M(), index)};
			f(index, skip);
			if (skip[0])
			{
				return;
			}
			// An item with no stream whose path passes jy first gets its attributes read from that
			// path.
			if (((IWR) base.n.i(index)).ja() == null && jy(((IWR) base.n.i(index)).M()))
			{
				int attrs = e(new ICJ(((IWR) base.n.i(index)).M()), true);
				((IWR) base.n.i(index)).y(attrs);
			}

			int attributes = ((IWR) base.n.i(index)).c();

			string entryPassword = ((IWR) base.n.i(index)).jc();
			if (entryPassword == null)
			{
				entryPassword = "";
			}

			string[] passwordHolder = new string[] {entryPassword};
			e(index, passwordHolder);
			if (!entryPassword.Equals(passwordHolder[0]))
			{
				entryPassword = passwordHolder[0];
			}

			IJH entry = k(((IWR) base.n.i(index)).H(), ((IWR) base.n.i(index)).M(), attributes, ((IWR) base.n.i(index)).y(), ((IWR) base.n.i(index)).ja(), ICa.q(((IWR) base.n.i(index)).x()), writer, ((IWR) base.n.i(index)).jS(), entryPassword, ((IWR) base.n.x(index)).r(), ((IWR) base.n.x(index)).a(), ((IWR) base.n.x(index)).S(), ((IWR) base.n.x(index)).jx());
			if (!I)
			{
				((IWR) base.n.x(index)).r(entry.H());
				((IWR) base.n.i(index)).J(entry.x());
				((IWR) base.n.i(index)).u(entry.w());
				((IWR) base.n.i(index)).e(true);
				((IWR) base.n.i(index)).qT(entry.a());
				M(index);
			}
		}

		public bool RU(string name)
		{
			for (int i = 0; i < base.n.c(); i++)
			{
				if (((IWR) base.n.i(i)).H().Equals(name))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rejects, through l, in-memory data, a dkf stream, an empty base.v or a path whose ICJ
		/// M() is false, using codes 121 or 119.
		/// </summary>
		public void Sh()
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}

			if (archiveData != null && archiveData.Length != 0)
			{
				// data is in memory
				l(121, "Append not supported for in-memory archives.");
			}
			else if (dkf != null)
			{
				l(121, "Append not supported for streamed archives.");
			}
			else if (base.v.Length == 0)
			{
				// data is in memory
				l(121, "Append not supported for in-memory archives.");
			}
			else if (!new ICJ(base.v).M())
			{
				l(119, "A valid archive filename must be specified.");
			}

			bool completed = false;

			try
			{
				// A separate IWy loads the entries already in the file, so RU checks names against
				// the archive rather than against this component's own list.
				IWy existing = new IWy(dkj, new object());
				existing.RC(y());

				existing.d(this.o());
				existing.RQ(base.e());

				if (base.B())
				{
					l(125, "Component is busy.");
				}

				if (base.R == 1 && !Q.Re())
				{
					Q = new IJt(base.v, SS(), base.W, dkj);
					existing.LoadEntries(Q);
				}
				else
				{
					base.R = 1;
					Q = new IJt(base.v, SS(), base.W, dkj);
					existing.LoadEntries(Q);
				}

				bool[] toAdd = new bool[base.n.c()];
				bool[] toReplace = new bool[Q.n];
				bool replacing = false;
				int addCount = 0;

				dkp = 0;
				dko = 0;

				for (int i = 0; i < base.n.c(); i++)
				{
					toAdd[i] = false;
					if (w(i) == false)
					{
						IWR file = (IWR) base.n.i(i);
						bool add;
						if (!file.l() && IKD.Tf(file.M()) && file.ja() == null)
						{
							file.q(false);
							// Names ending in / or \ get attribute bit 0x10, and a zero x() is
							// replaced by the current time converted with ICa.y.
							if (file.H().EndsWith("/", StringComparison.Ordinal) || file.H().EndsWith("\\", StringComparison.Ordinal))
							{
								file.y(file.c() | 0x10);
							}

							if (file.x() == 0)
							{
								long now = ICW.S();
								now = ICa.y(now);
								file.H(now);
							}
						}
						else
						{
							file.q(true);
						}

						// add starts as !S(). An item that passes the l and H checks is added when
						// its name is new, while a taken name goes to event y, which may rename
						// the item or, starting from s, allow an overwrite.
						add = !file.S();
						if (!file.l() && !H(file.M(), i))
						{
							if (!existing.RU(file.H()))
							{
								add = true;
							}
							else
							{
								string name = file.H();
								string[] names = new string[] {name};
								bool[] overwrite = new bool[] {s};
								y(names, overwrite);
								bool renamed = !name.Equals(names[0]);
								bool overwriting = overwrite[0];
								if (overwriting || renamed)
								{
									if (renamed)
									{
										add = true;
										file.M(names[0]);
									}
									else if (overwriting)
									{
										add = true;
										for (int j = 0; j < Q.n; j++)
										{
											if (name.Equals(Q.q(j).l()))
											{
												toReplace[j] = true;
												break;
											}
										}

										replacing = true;
									}
								}
							}

							// When the item is neither renamed nor overwriting, event c reports
							// code 133 and the item is left out.
							if (!add)
							{
								c("File already exists in the archive.", 133, i, file.H());
							}
						}

						// dkp totals the bytes to add, from the stream length or Z(), for the size
						// check below.
						if (add)
						{
							toAdd[i] = true;
							if (file.ja() != null)
							{
								dkp += file.ja().d.Length;
							}
							else
							{
								dkp += file.Z();
							}

							addCount++;
						}
					}
				}

				// Q.i runs with toReplace while base.R is 2, then Q is closed and opened again as
				// a new IJt before anything is added.
				if (replacing)
				{
					base.R = 2;
					Q.i(toReplace, existing);

					Sw();

					Q = new IJt(base.v, SS(), base.W, dkj);
					base.R = 1;
				}

				if (addCount > 0)
				{
					((IJt) Q).RA(t());
					// ZIP64 is forced when the current file size plus dkp exceeds 4,200,000,000
					// bytes.
					if (new ICJ(base.v).S() + dkp > 4200000000L)
					{
						((IJt) Q).RW(true);
					}
					// Forces ZIP64 once the entries already in the archive plus the files being
					// added exceed 65,534.
					if (Q.n + addCount > 65534)
					{
						((IJt) Q).RW(true);
					}

					base.R = 2;
					for (int index = 0; index < base.n.c(); index++)
					{
						if (toAdd[index])
						{
							bool[] skip = new bool[1];
							f(index, skip);
							if (!skip[0])
							{
								IWR file = (IWR) base.n.i(index);
								int attributes = file.c();
								k(file.H(), file.M(), attributes, "", file.ja(), ICa.q(file.x()), (IJt) Q, file.jS(), file.jc(), file.r(), file.a(), file.S(), file.jx());

								if (!I)
								{
									file.e(true);
									M(index);
								}
							}
						}
					}

					if (I)
					{
						((IJt) Q).S();
					}
					else
					{
						((IJt) Q).kU();
					}
				}

				Sw();
				completed = true;
				base.R = 0;

				if (!I)
				{
					kP();
				}

				I = false;

				return;
			}
			catch (System.IO.IOException ex)
			{
				S(ex);
			}
			finally
			{
				if (base.R != 1)
				{
					base.R = 0;
				}
				if (!completed)
				{
					try
					{
						Sw();
					}
					catch (System.IO.IOException ex)
					{
						S(ex);
					}
				}
			}
		}

		public void Rv(string filter)
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}

			if (archiveData != null && archiveData.Length != 0)
			{
				// data is in memory
				l(122, "Delete not supported for in-memory archives.");
			}

			try
			{
				kP();
				Q.Ra();

				base.R = 2;
				bool[] remove = new bool[base.n.c()];
				for (int i = 0; i < base.n.c(); i++)
				{
					remove[i] = r(((IWR) base.n.i(i)).H(), filter, false) && !r(((IWR) base.n.i(i)).H(), F, false);
				}

				Q.i(remove, this);
				base.R = 1;

				if (!I)
				{
					kP();
				}

				I = false;
			}
			catch (System.IO.IOException ex)
			{
				S(ex);
			}
		}

		public void RD(ICm stream)
		{
			dkf = stream;
		}

		/// <summary>
		/// Unknown compressionMethod values fall back to Iav, as for 0; PPMd takes B() and N(), and
		/// BZip2 takes blockSize.
		/// </summary>
		public IWm SS()
		{
			IWm compressor;
			switch (compressionMethod)
			{
				case 0: // Deflate
					compressor = new Iav();
					break;
				case 1: // PPMd
					compressor = new IWv(B(), N());
					break;
				case 2: // BZip2
					compressor = new IWP(blockSize);
					break;
				default:
					compressor = new Iav();
					break;
			}

			return compressor;
		}

		/// <summary>
		/// When archiveState is closed, this returns quietly if Rz() is false and otherwise builds
		/// v. It then writes each item with dka set, and finally closes v, or keeps it open when
		/// closeAfterCompress is off so that later calls go through base.c() to the same writer.
		/// </summary>
		public override void km()
		{
			try
			{
				if (archiveState == StateClosed)
				{
					if (!Rz())
					{
						return;
					}

					base.R = 2;
					ICJ archiveFile = (base.v.Equals("")) ? null : new ICJ(base.v);

					IWm compressor = SS();
					// An IKI is used whenever T is set or o is true, and it receives this as its
					// last argument only when o is true; otherwise an IKR opens base.v with mode
					// "rw".
					if (((IIU)this).o && T != null)
					{
						v = new IKI(T, compressor, base.W, this);
					}
					else if (T != null)
					{
						v = new IKI(T, compressor, base.W, null);
					}
					else if (((IIU)this).o && archiveFile == null)
					{
						v = new IKI(null, compressor, base.W, this);
					}
					else if (((IIU)this).o)
					{
						v = new IKI(new ICv(archiveFile), compressor, base.W, this);
					}
					else
					{
						v = new IKR(new ICl(archiveFile, "rw"), compressor, base.W);
					}

					v.RR(S());
					v.Rh(true);
					v.RA(dly);

					if (dkp > 4200000000L || forceZip64)
					{
						v.RW(true);
					}
					if (base.n.c() >= 65534)
					{
						v.RW(true);
					}

					// A password is refused with code 106 when o is true or T is set, unless R is
					// true.
					if (!password.Equals(""))
					{
						if ((!((IIU)this).o && T == null) || R)
						{
						}
						else
						{
							l(106, "Streaming not supported while encrypting zip files.");
						}
					}

					if (!c())
					{
						archiveState = StateOpen;
					}
				}
				else
				{
					base.c();
				}
				for (int i = 0; i < base.n.c(); i++)
				{
					if (dka[i] == true && !I)
					{
						GQ(i, v);
					}
				}

				if (c())
				{
					if (!I)
					{
						v.kU();
					}

					// v is closed unless it writes to T and P is false.
					if (T == null || P)
					{
						v.Lh();
					}
					v = null;
					archiveState = StateClosed;
				}
			}
			catch (Exception ex)
			{
				archiveState = StateClosed;
				try
				{
					if (T == null || P)
					{
						if (v != null)
						{
							v.Lh();
						}
					}
				}
				catch (Exception)
				{
				}

				base.R = 0;

				if (ex is System.IO.IOException)
				{
					S((System.IO.IOException) ex);
				}
				else if (ex is IKy)
				{
					throw ((IKy) ex);
				}
				else
				{
					string typeName = ex.GetType().Name;
					string message = "Unknown exception type (" + typeName + "): " + IKy.a(ex);
					throw new IKy(700, message);
				}
			}

			base.R = 0;

			if (I)
			{
				try
				{
					new ICJ(base.v).f();
				}
				catch (System.Exception)
				{
				}
				kY();
			}
		}

		/// <summary>
		/// IBM437 is returned only when IKD.Tf(base.W) holds and useIbm437 is set; every other case
		/// returns base.W.
		/// </summary>
		private string GetEntryEncoding()
		{
			if (!IKD.Tf(base.W))
			{
				return base.W;
			}

			if (useIbm437)
			{
				return "IBM437";
			}

			return base.W;
		}

		/// <summary>
		/// Rebuilds base.n with one item per entry at the same index, replacing U+00A0 with 'á' in
		/// both name strings and giving each item the current password.
		/// </summary>
		private void LoadEntries(IJE archive)
		{
			base.n.Clear();
			for (int i = 0; i < archive.n; i++)
			{
				IJH entry = archive.q(i);
				kX();
				((IWR) base.n.i(i)).H(ICa.y(entry.BQ()));
				((IWR) base.n.i(i)).M(V(entry.l()).Replace('\u00A0', 'á'));
				((IWR) base.n.i(i)).g(J(entry.l()).Replace('\u00A0', 'á'));
				((IWR) base.n.i(i)).J(entry.x());
				((IWR) base.n.i(i)).u(entry.w());
				((IWR) base.n.i(i)).y(entry.Bf());
				((IWR) base.n.i(i)).f(entry.Bc());
				((IWR) base.n.i(i)).i(password);
				((IWR) base.n.i(i)).qS(entry.o());
				((IWR) base.n.i(i)).r(entry.H());
				((IWR) base.n.i(i)).p(entry.J() ? entry.y() : 0);
				((IWR) base.n.i(i)).e(true);
			}

			dly = archive.dqb;
			entriesLoaded = true;
		}

		/// <summary>
		/// Opens Q from dkf first, then from base.v when archiveData is empty (an empty base.v
		/// raises 119), and otherwise from archiveData; any failure clears base.n, runs c() and
		/// goes to S.
		/// </summary>
		public override void kP()
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}

			base.R = 1;
			try
			{
				if (Q != null)
				{
					Sw();
				}

				if (dkf != null)
				{
					Q = new IJE(dkf, GetEntryEncoding(), dkj, ignoreVersion);
				}
				else if (archiveData == null || archiveData.Length == 0)
				{
					if (base.v.Equals(""))
					{
						l(119, "A valid archive filename must be specified.");
					}
					Q = new IJE(base.v, GetEntryEncoding(), dkj, ignoreVersion);
				}
				else
				{
					// data is in memory
					Q = new IJE(archiveData, GetEntryEncoding(), dkj, ignoreVersion);
				}

				if (preloadEntries)
				{
					Q.o();
				}

				Q.i(usePlatformCompressionApi);
				LoadEntries(Q);
				Q.N();
			}
			catch (Exception ex)
			{
				base.n.Clear();
				((IIU) this).c();
				S(ex);
			}
		}

		protected internal override void RX(int index)
		{
			string entryPassword = ((IWR) base.n.x(index)).jc();
			if (entryPassword.Equals("") == false)
			{
				Q.u(EncodePassword(entryPassword));
			}
		}

		protected internal override void kQ()
		{
			Q.Ra();
		}

		protected internal override void kO()
		{
			Q.N();
		}

		protected internal void Sw()
		{
			if (Q != null)
			{
				Q.K();
			}
		}

		/// <summary>
		/// Directory entries (bit 0x10) create djz plus the item path when dke is set and the path
		/// is missing, raising 113 on failure. Other entries go through o with Q.t(index), followed
		/// by S on the target when dke is set.
		/// </summary>
		protected internal override void RO(int index)
		{
			try
			{
				if ((Q.q(index).Bf() & 0x10) != 0)
				{
					if (((IWR) base.n.i(index)).M().Length > 0 && dke)
					{
						string path = djz + ((IWR) base.n.i(index)).M();
						if (!new ICJ(path).M())
						{
							if (!new ICJ(path).ph())
							{
								l(113, "Failed to create necessary directories.");
							}
						}
					}
				}
				else if (o(((IWR) base.n.i(index)).M(), ((IWR) base.n.i(index)).H(), Q.t(index), Q.q(index).BQ(), index))
				{
					if (I == false && dke && !((IWR) base.n.i(index)).M().Equals(""))
					{
						S(new ICJ(djz + ((IWR) base.n.i(index)).M()), ((IWR) base.n.i(index)).c());
					}
				}
			}
			catch (System.IO.IOException ex)
			{
				S(ex);
			}
			catch (IKy ex)
			{
				// Code 105 asks the handler for a password: an empty reply rethrows, and otherwise
				// the item takes the password and the call repeats for as long as the replies keep
				// failing.
				if (ex.l() == 105)
				{
					string[] passwordHolder = new string[] {""};
					e(index, passwordHolder);
					if (passwordHolder[0].Length == 0)
					{
						throw ex;
					}
					else
					{
						((IWR) base.n.x(index)).i(passwordHolder[0]);
						RX(index);
						RO(index);
					}
				}
				else
				{
					throw ex;
				}
			}
		}

		protected internal override void kC()
		{
			if (Q != null)
			{
				Sw();
			}
		}

		/// <summary>
		/// Besides the base reset, this empties every item's password, the comment and several
		/// options, and sets archiveState to closed.
		/// </summary>
		public override void kY()
		{
			base.kY();
			RI("");
			RA("");
			Rk(false);
			startingOffset = 0;
			entriesLoaded = false;
			usePlatformCompressionApi = false;
			forceZip64 = false;
			enableDeleteFileEvents = false;
			archiveState = StateClosed;
		}

		/// <summary>
		/// Returns false as soon as opening a selected entry whose o() is true throws; other errors
		/// are swallowed, and Q.N() always runs at the end.
		/// </summary>
		public bool RT(int index)
		{
			bool valid = true;

			if (entriesLoaded == false)
			{
				kP();
			}

			try
			{
				Q.Ra();

				for (int i = 0; i < Q.k.Length; i++)
				{
					if (index < 0 || index == i)
					{
						IJH entry = Q.k[i];
						RX(i);

						if (entry.o())
						{
							ICm stream = null;
							try
							{
								stream = Q.t(i);
							}
							catch (System.Exception)
							{
								valid = false;

								break;
							}
							finally
							{
								if (stream != null)
								{
									try
									{
										stream.Lh();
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
					Q.N();
				}
				catch (System.Exception)
				{
				}
			}

			return valid;
		}

		/// <summary>
		/// Without an Iao handler the holder is left unchanged, and callers treat an unchanged or
		/// empty value as no reply.
		/// </summary>
		public void e(int index, string[] passwordHolder)
		{
			if (dkj != null && dkj is Iao)
			{
				((Iao) dkj).GC(index, passwordHolder);
			}
		}

		/// <summary>
		/// While archiveState is StateOpen, v stays alive between km calls.
		/// </summary>
		private static int StateClosed = 0;
		private static int StateOpen = 1;
	}
}
