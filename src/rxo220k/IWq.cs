namespace rxo220k
{
	using System;
	using System.Collections;
	using System.IO;

	/// <summary>
	/// Handles .tar archives, optionally compressed with gzip or bzip2.
	/// <para>
	/// Compressed archives are decompressed into a temporary file before their headers are read.
	/// </para>
	/// </summary>
	internal sealed class IWQ : IIo, IaJ, IaQ, IaW
	{
		internal IJG W;
		private int bzipBlockSize = 9;
		private bool useGzip;
		private bool useBzip2;
		private bool keepTempOpen;
		private bool setPermissions;
		private bool closedBeforeExtract;
		internal string dlp = "";
		private string tempPath = "";
		internal ICC dlm;
		private int extraNullBytes = 1024;
		private long archiveModified;
		private System.Collections.ArrayList tempFiles = new System.Collections.ArrayList();

		private int symlinkAction;
		internal IKy dlu;
		internal IWl dlv;
		internal IIt dlw;

		/// <summary>
		/// Creates a tar archive handler and binds it to its owner.
		/// </summary>
		public IWQ(object events, object owner) : base(owner)
		{
			if (events is IaP)
			{
				dkj = (IaP) events;
			}
			((IIU)this).N = true;
			symlinkAction = 0;
		}

		/// <summary>
		/// Releases the resources held by the archive and deletes its temporary files.
		/// </summary>
		/// <param name="flag">  </param>
		public override void jO(bool flag)
		{
			try
			{
				RQ("");
			}
			catch (System.Exception)
			{
			}
			foreach (object tempFile in tempFiles)
			{
				((ICJ) tempFile).f();
			}
			tempFiles.Clear();
		}

		/// <summary>
		/// Called when data is written by a compression stream.
		/// </summary>
		public void OL(byte[] data, int offset, int length)
		{
			r(data, length, v, dko);
		}

		/// <summary>
		/// Reads a null-terminated string from the tar header.
		/// </summary>
		private string ReadNullTerminatedString()
		{
			IKH buffer = new IKH();

			int c;
			while ((c = W.u()) > 0)
			{
				buffer.K((byte)(c & 255));
			}
			if (c == -1)
			{
				throw new System.IO.IOException("Expected null character not found.");
			}

			return DecodeName(buffer.p());
		}

		private long ReadOctal(long entryStart, long offset, int length)
		{
			long value = 0;
			long position = entryStart + offset;
			W.x(position);

			for (int i = 0; i < length; ++i)
			{
				byte digit = (byte) W.u();
				if (digit >= (byte)'0' && digit <= (byte)'7')
				{
					value = (value * 8) + (digit - (byte)'0');
				}
				else if (digit != (byte)' ' && digit != (byte)(0))
				{
					throw new IKy(103, "A numeric field in the header contains non-numeric data. The file entry starts at pos:" + entryStart + ", off=" + offset);
				}
			}

			return value;
		}

		private string ToOctal(long value)
		{
			if (value == 0)
			{
				return "0";
			}

			string result = "";
			long quotient;
			while (value != 0)
			{
				quotient = value / (long) 8;
				result = (value - (quotient * 8)) + result; // remainder
				value = quotient;
			}

			return result;
		}

		/// <summary>
		/// Calculates the position of the next header, or -1 at the end of the archive.
		/// </summary>
		/// <param name="position"> position of the current header </param>
		/// <param name="size"> size of the current entry's data</param>
		private long NextHeaderPosition(long position, long size)
		{
			long next;
			long end = position + 512 + size;

			long remainder = end % 512;
			if (remainder == 0)
			{
				next = end;
			}
			else
			{
				next = end + (512 - remainder);
			}

			if (next >= W.r())
			{
				return -1;
			}

			return next;
		}

		private byte[] OwnerField(int length)
		{
			byte[] field = new byte[length];

			for (int i = 0; i < length; i++)
			{
				field[i] = (byte)' ';
			}
			field[length - 3] = (byte)'0';
			field[length - 1] = (byte)0;

			return field;
		}

		/// <summary>
		/// Formats a value as a space-padded octal header field.
		/// </summary>
		/// <param name="value"> value to format </param>
		/// <param name="length"> field length</param>
		private byte[] OctalField(long value, int length)
		{
			byte[] field = new byte[length];
		
			for (int i = 0; i < length - 1; i++)
			{
				field[i] = (byte)0x20; // space
			}
		
			field[length - 1] = (byte)0x20; // space
		
			string octal = ToOctal(value);
			if (octal.Length > length - 1)
			{
				throw new System.IO.IOException("Value too large");
			}
			byte[] digits = IKD.TY(octal);
			ICW.a(digits, 0, field, (length - 1) - octal.Length, octal.Length);
		
			return field;
		}

		private byte[] ChecksumField(long checksum)
		{
			byte[] field = new byte[8];
		
			for (int i = 0; i < 8; i++)
			{
				field[i] = (byte)0x20; // space
			}
			field[6] = (byte)0;
		
			string octal = ToOctal(checksum); // octal
			if (octal.Length > 6)
			{
				throw new System.IO.IOException("Checksum too large");
			}
			byte[] digits = IKD.TY(octal);
			ICW.a(digits, 0, field, 6 - octal.Length, octal.Length);
		
			return field;
		}

		/// <summary>
		/// Computes the checksum of a tar header: the unsigned sum of its bytes with the checksum field counted as spaces.
		/// </summary>
		/// <param name="header"> tar header byte array.</param>
		internal long H(byte[] header)
		{
			long sum = 0;
			for (int i = 0; i < header.Length; i++)
			{
				sum += (long) header[i];
			}
			return sum + ((int) (byte)' ') * 8;
		}

		/// <summary>
		/// Formats a value as a 12-byte binary header field (GNU extension for large values).
		/// </summary>
		/// <param name="value"> value to format</param>
		private byte[] BinaryField(long value)
		{
			byte[] field = new byte[12];

			field[0] = (byte)0x80;
			field[1] = (byte)0;
			field[2] = (byte)0;
			field[3] = (byte)0;
			for (int i = 0; i < 8; i++)
			{
				field[11 - i] = (byte)(value & 255);
				value >>= 8;
			}

			return field;
		}

		/// <summary>
		/// Converts a file name to bytes using the configured encoding.
		/// </summary>
		/// <param name="name"> file name to convert </param>
		private byte[] EncodeName(string name)
		{
			if (!IKD.Tf(base.W))
			{
				return IKD.gX(name, base.W);
			}
			else
			{
				return IKD.TY(name);
			}
		}

		/// <summary>
		/// Creates the 512-byte tar header for the given entry.
		/// </summary>
		/// <param name="record"> header values of the entry</param>
		private byte[] BuildHeader(IWC record)
		{
			byte[] header = new byte[512];
			for (int i = 0; i < 512; i++)
			{
				header[i] = 0;
			}
		
			byte[] name = EncodeName(record.A);
			if (name.Length > 99)
			{
				l(103, "Compressed name of file is too long for tar header.");
			}
			ICW.a(name, 0, header, 0, name.Length);
		
			ICW.a(record.O, 0, header, 100, 8);
		
			// owner
			ICW.a(OwnerField(8), 0, header, 108, 8);
		
			// group
			ICW.a(OwnerField(8), 0, header, 116, 8);
		
			// sizes of 8GB and more use the GNU binary format
			if (record.N >= 8589934592L)
			{ 
				ICW.a(BinaryField(record.N), 0, header, 124, 12);
			}
			else
			{
				ICW.a(OctalField(record.N, 12), 0, header, 124, 12);
			}
		
			// milliseconds to unix time in seconds
			long seconds = record.W / 1000L;
			if (seconds >= 8589934592L)
			{
				ICW.a(BinaryField(seconds), 0, header, 136, 12);
			}
			else
			{
				ICW.a(OctalField(seconds, 12), 0, header, 136, 12);
			}
		
			if (!record.dlj.Equals(""))
			{
				header[156] = (byte)'2';
				byte[] symlink = EncodeName(record.dlj);
				if (symlink.Length > 99)
				{
					l(103, "SymLink name of file is too long for tar header.");
				}
				ICW.a(symlink, 0, header, 157, symlink.Length);
			}
			else if (!record.dlk.Equals(""))
			{
				header[156] = (byte)'1';
				byte[] hardlink = EncodeName(record.dlk);
				if (hardlink.Length > 99)
				{
					l(103, "HardLink name of file is too long for tar header.");
				}
				ICW.a(hardlink, 0, header, 157, hardlink.Length);
			}
			else
			{
				if (record.dll)
				{
					header[156] = (byte)'5';
				}
				else
				{
					header[156] = (byte)0;
				}
			}
		
		
			// checksum
			long checksum = H(header);
			ICW.a(ChecksumField(checksum), 0, header, 148, 8);
					
			return header;
		}

		/// <summary>
		/// Gets the entries of the archive.
		/// </summary>
		public ICC g()
		{
			return n;
		}

		/// <summary>
		/// Closes the archive file before extraction; a decompressed temporary file stays open.
		/// </summary>
		protected internal override void kO()
		{
			if (useGzip || useBzip2)
			{
				keepTempOpen = true;
				return;
			}

			if (dkf == null)
			{
				W.M();
				closedBeforeExtract = true; // closed here, so it can be reopened afterwards
				archiveModified = new ICJ(v).q();
			}
		}

		protected internal void H()
		{
			if (closedBeforeExtract && !keepTempOpen)
			{
				closedBeforeExtract = false; // already closed
			}
			else
			{
				W.M();
				keepTempOpen = false;
			}
			archiveModified = 0;
		}

		protected internal override void kQ()
		{
			closedBeforeExtract = false;
			if (keepTempOpen)
			{
				return;
			}
			if (!useGzip && !useBzip2 && dkf != null)
			{
				W.x(0); // seek to start for read
			}
			else
			{
				ICJ file = new ICJ((useGzip || useBzip2) ? dlp : v);
				W = new IJG(file, "r");

				if (((IIU)this).R != 1)
				{
					if (archiveModified != file.q())
					{
						try
						{
							ReadHeaders();
						}
						catch (System.IO.IOException ex)
						{
							W.M();
							throw ex;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets whether archives are compressed with gzip.
		/// </summary>
		/// <param name="value"> true to use gzip compression.</param>
		public void x(bool value)
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}
			useGzip = value;
		}

		/// <summary>
		/// Indicates whether archives are compressed with bzip2.
		/// </summary>
		/// <returns> true if bzip2 compression is used</returns>
		public bool B()
		{
			return useBzip2;
		}

		/// <summary>
		/// Sets whether archives are compressed with bzip2.
		/// </summary>
		/// <param name="value"> true to use bzip2 compression.</param>
		public void i(bool value)
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}
			useBzip2 = value;
		}

		/// <summary>
		/// Gets the block size used for bzip2 compression.
		/// </summary>
		/// <returns> block size used for bzip2 compression.</returns>
		public int o()
		{
			return bzipBlockSize;
		}

		/// <summary>
		/// Sets the block size used for bzip2 compression.
		/// </summary>
		/// <param name="value"> block size used for bzip2 compression.</param>
		public void l(int value)
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}
			bzipBlockSize = value;
		}

		/// <summary>
		/// Indicates whether file permissions are set on extraction.
		/// </summary>
		/// <returns> bool </returns>
		public bool y()
		{
			return setPermissions;
		}

		/// <summary>
		/// Sets whether file permissions are set on extraction. Setting permissions is not supported, so true throws.
		/// </summary>
		/// <param name="value">  </param>
		public void K(bool value)
		{
			if (value)
			{
				throw new IKy(131, "Tar permissions not supported in .NET.");
			}
			setPermissions = value;
		}

		/// <summary>
		/// Writes the header, data and padding of the entry at the given index.
		/// </summary>
		private void WriteEntry(int index, ICm output)
		{
			IWB entry = (IWB) n.i(index);
			string path = entry.M(); // file name with paths

			IWC record = new IWC();

			record.A = V(entry.H());
			if (!entry.jH().Equals("") || !entry.jl().Equals(""))
			{ // symlink or hardlink: header only
				record.N = 0;
				record.W = ICW.S();
				record.dlj = entry.jH();
				record.dlk = entry.jl();
				byte[] linkHeader = BuildHeader(record);
				if (output != null)
				{
					output.WL(linkHeader);
				}
					if (((IIU)this).o)
					{
						r(linkHeader, linkHeader.Length, v, dko);
					}
				return;
			}

			bool[] skip = new bool[]{H(path, index)};
			f(index, skip);
			if (skip[0])
			{
				return;
			}

			ICJ file = new ICJ(path);
			ICm source = entry.ja();
			byte[] mode = entry.jy();
			if (mode != null)
			{
				record.O = mode;
			}

			if (file.pA())
			{
				record.N = 0;
				record.V();
				record.dll = true;
				record.W = file.q();
			}
			else
			{
				if (source != null)
				{ /* data comes from memory or a stream */
					record.N = source.LA();
					record.W = ICa.q(entry.x());
				}
				else
				{
					record.N = file.S(); // file size
					record.W = file.q(); // modification time in milliseconds
				}
			}

			if (record.W < 0)
			{
				record.W = 0;
			}
			entry.J(record.N);
			entry.u(record.N);

			if (source == null && !file.M())
			{
				throw new IKy(111, "File not found: " + path);
			}
			byte[] header = BuildHeader(record);

			if (output != null)
			{
				output.WL(header);
			}
			if (!useGzip && !useBzip2 && ((IIU) this).o)
			{
				r(header, header.Length, v, dko);
			}

			if (file.pA())
			{
				return;
			}

			byte[] buffer = new byte[IIU.dki];
			int bytesRead = 0;

			if (source == null)
			{
				source = new ICU(path);
			}

			int padding = 0;
			while ((bytesRead = source.QW(buffer, 0, IIU.dki)) != -1 && !this.I)
			{
				dko += bytesRead;

				if (!((IIU) this).o)
				{
					r(null, 0, v, dko);
				}
				else
				{
					if (!useGzip && !useBzip2)
					{
						r(buffer, bytesRead, v, dko);
					}
				}
				if (output != null)
				{
					output.Qh(buffer, 0, bytesRead);
				}

				padding = ((padding - bytesRead) % 512 + 512) % 512;

				jG(0);
			}
			source.Lh();

			if (padding == 512)
			{
				padding = 0;
			}
			byte[] padBytes = new byte[padding];
			for (int i = 0; i < padding; ++i)
			{
				padBytes[i] = (byte)0;
			}
			if (output != null)
			{
				output.WL(padBytes);
			}
			if (!useGzip && !useBzip2 && ((IIU) this).o)
			{
				r(padBytes, padding, v, dko);
			}

			M(index);
		}

		private string TempTarName(string name)
		{
			if (name.Equals(""))
			{
				return "temp.tar";
			}
			name = g(name);
			if (name.EndsWith(".tar.gz", System.StringComparison.Ordinal))
			{
				return IKD.V(name, 0, name.Length - 3);
			}
			else if (name.EndsWith(".tgz", System.StringComparison.Ordinal))
			{
				return IKD.V(name, 0, name.Length - 4) + ".tar";
			}
			else
			{
				return name + ".temp.tar";
			}
		}

		/// <summary>
		/// Writes the archive, compressing it with gzip or bzip2 when configured.
		/// </summary>
		public override void km()
		{
			if (base.B())
			{
				l(125, "Component is busy.");
			}

			ICm output = null;
			try
			{
				if (!Rz())
				{
					return;
				}

				((IIU)this).R = 2;
				ICm target;
				if (T != null)
				{
					target = T;
				}
				else
				{
					target = v.Equals("") ? null : (ICm) new ICv(v);
				}

				if (useGzip)
				{
					output = (ICm) new IaR(target, base.W, ((IIU) this).o ? (IaJ) this : null);
					((IaR) output).r(TempTarName(v));
					((IaR) output).l(a());
					((IaR) output).g(T == null || P);
				}
				else if (useBzip2)
				{
					output = (ICm) new IIf(target, bzipBlockSize, ((IIU) this).o ? (IaQ) this : null);
					((IIf) output).g(T == null || P); // don't close user streams
				}
				else
				{
					output = target;
				}

				for (int i = 0; i < n.c(); i++)
				{
					if (dka[i] && !this.I)
					{
						WriteEntry(i, output);
					}
				}

				if (extraNullBytes > 0)
				{
					byte[] padding = new byte[extraNullBytes];
					for (int j = 0; j < extraNullBytes; j++)
					{
						padding[j] = 0;
					}
					if (output != null)
					{
						output.Qh(padding, 0, extraNullBytes);
					}
					if (!useGzip && !useBzip2 && ((IIU) this).o)
					{
						r(padding, extraNullBytes, base.e(), dko);
					}
				}

				if (useGzip || useBzip2 || T == null || P)
				{ // either closing user streams is wanted, or the stream was made here
					if (output != null)
					{
						output.Lh();
					}
				}
			}

			catch (System.Exception ex)
			{
				try
				{
					if (useGzip || useBzip2 || T == null || P)
					{
						if (output != null)
						{
							output.Lh();
						}
					}
				}
				catch (System.Exception)
				{
				}

				S(ex);
			}
			finally
			{
				((IIU)this).R = 0;
			}

			if (this.I)
			{
				try
				{
					new ICJ(v).f();
				}
				catch (System.Exception)
				{
				}
				kY(); // reset when cancelled, so the instance can be used for a new archive
			}
		}

		public void GO(long processed, int percent)
		{
			if (dkj != null)
			{
				dkj.QY(null, "", processed, percent);
			}
			try
			{
				jG(0);
			}
			catch (IKy ex)
			{
				dlu = ex;
			}
		}

		public void GX(long processed, int percent)
		{
			if (dkj != null)
			{
				dkj.QY(null, "", processed, percent);
			}
			try
			{
				jG(0);
			}
			catch (IKy ex)
			{
				dlu = ex;
			}
		}

		private ICJ CreateTempFile(string prefix, string suffix)
		{
			ICJ file = null;
			if (IKD.Tf(t()))
			{
				file = ICJ.N(prefix, suffix);
			}
			else
			{
				ICJ directory = new ICJ(t());
				file = ICJ.y(prefix, suffix, directory);
			}
			tempFiles.Add(file);
			return file;
		}

		/// <summary>
		/// Appends a new tar entry to the list of entries.
		/// </summary>
		protected internal override void kX()
		{
			this.n.Add((object) new IWB());
		}

		private void DecompressToTemp()
		{
			ICJ tempFile = CreateTempFile("tmp", ".tmp");
			dlp = tempFile.K();
			dlu = null;

			ICm source = dkf;
			if (source == null)
			{
				source = new ICU(v);
			}

			if (useGzip)
			{
				IWX gzipEvents = new IWX(this);
				dlv = new IWl(gzipEvents, this);
				dlv.f(source);
				dlv.M();
				dlv.K(dlp);
				dlv.p();
				dlv.RQ("");
				dlv = null;
			}
			else if (useBzip2)
			{
				IWD bzipEvents = new IWD(this);
				dlw = new IIt(bzipEvents, this);
				dlw.i(source);
				dlw.e();
				dlw.d(dlp);
				dlw.J();
				dlw.RQ("");
				dlw = null;
			}

			if (dlu != null)
			{
				throw dlu;
			}
		}

		/// <summary>
		/// Cancels an ongoing operation.
		/// </summary>
		public override void kI()
		{
			base.kI();
			if (dlv != null)
			{
				dlv.kI();
			}
			if (dlw != null)
			{
				dlw.kI();
			}
		}

		private void ReadHeaders()
		{
			long position = 0;
			string longName = null;

			if (useGzip || useBzip2)
			{
				DecompressToTemp();
				if (this.I)
				{
					return; // cancelled during decompression
				}
				W = new IJG(dlp, "r");
			}
			else if (dkf != null)
			{
				W = new IJG(dkf);
			}
			else
			{
				W = new IJG(v, "r");
			}
			dlm = new ICC();

			if (W.r() == 0)
			{
				position = -1;
			}
			IWC record = null;
			while (position != -1)
			{
				record = null;
				try
				{
					record = ReadHeader(position);
				}
				catch (IKy ex)
				{
					c(ex.B(), ex.l(), dlm.c(), "");
				}

				if (record == null)
				{ // padded archives may hold an empty block
					if ((position = NextHeaderPosition(position, 0)) != -1)
					{
						try
						{
							record = ReadHeader(position);
						}
						catch (IKy ex)
						{
							c(ex.B(), ex.l(), dlm.c(), "");
						}
					}
				}

				if (record == null)
				{
					break;
				}

				if (record.t)
				{ // GNU long name: keep it for the next entry
					longName = record.A;
				}
				else
				{
					if (!IKD.Tf(longName))
					{
						record.A = longName;
						longName = null;
					}

					dlm.Add(record);
				}
				position = NextHeaderPosition(position, record.N);
			}

			n.Clear();
			for (int i = 0; i < dlm.c(); i++)
			{
				IWC header = (IWC) dlm.i(i);

				n.Add((object) new IWB());
				((IWB) n.i(i)).H(ICa.y(header.W * 1000));
				((IWB) n.i(i)).M(V(header.A));
				((IWB) n.i(i)).g(J(header.A));
				((IWB) n.i(i)).J(header.N);
				((IWB) n.i(i)).u(header.N);
				((IWB) n.i(i)).y(0);
				((IWB) n.i(i)).qq(header.O);
				((IWB) n.i(i)).qw(header.dlj);
				((IWB) n.i(i)).a(header.dlk);
			}
		}

		private bool IsBinaryNumber(long position)
		{
			W.x(position);
			if (W.u() == 128 && ((byte) W.u()) == (byte) 0 && ((byte) W.u()) == (byte) 0 && ((byte) W.u()) == (byte) 0)
			{
				return true;
			}

			return false;
		}

		private long ReadBinaryNumber(long position)
		{
			W.x(position);
			long value = 0;
			for (int i = 0; i < 8; i++)
			{
				value = value << 8;
				value |= W.u();
			}

			return value;
		}

		private string DecodeName(byte[] data)
		{
			if (!IKD.Tf(base.W))
			{
				return IKD.gs(data, base.W);
			}
			else
			{
				return IKD.Ts(data);
			}
		}

		private IWC ReadHeader(long position)
		{
			W.x(position);

			IWC record = new IWC();

			record.dli = position + 512;
			record.A = ReadNullTerminatedString();
			if (record.A.Equals(""))
			{
				return null;
			}
			if (IsBinaryNumber(position + 124))
			{ // 124 = file size offset
				record.N = ReadBinaryNumber(position + 124 + 4);
			}
			else
			{
				record.N = ReadOctal(position, 124, 12);
			}
			if (IsBinaryNumber(position + 136))
			{
				record.W = ReadBinaryNumber(position + 136 + 4);
			}
			else
			{
				record.W = ReadOctal(position, 136, 12);
			}

			record.f = ReadOctal(position, 148, 8);

			W.x(position + 156);
			byte type = W.V();
			if (type == (byte)'2')
			{
				IKH target = new IKH();
				while ((type = W.V()) > (byte) 0)
				{
					target.x(type);
				}
				record.dlj = DecodeName(target.p());
			}
			else if (type == (byte)'1')
			{
				IKH target = new IKH();
				while ((type = W.V()) > (byte) 0)
				{
					target.x(type);
				}
				record.dlk = DecodeName(target.p());
			}
			else
			{
				record.dll = type == (byte)'5';
				record.t = type == (byte)'L';
				W.x(position + 100);
				if (W.t(record.O, 0, 8) < 8)
				{
					throw new IKy(103, "Unable to read Tar headers.");
				}

				if (type == (byte)'L')
				{
					W.x(record.dli); // the long name follows the header
					byte[] nameBytes = new byte[(int) record.N - 1];
					if (W.N(nameBytes) > 0)
					{
						record.A = DecodeName(nameBytes);
					}
				}
			}

			return record;
		}

		/// <summary>
		/// Reads the headers of the archive into the list of entries.
		/// <para>
		/// Compressed archives are decompressed into a temporary file first.
		/// </para>
		/// </summary>
		public override void kP()
		{
			I = false;

			if (base.B())
			{
				l(125, "Component is busy.");
			}
			if (dkf == null && v.Equals(""))
			{
				l(119, "A valid archive filename must be specified.");
			}

			if (dkf == null && !new ICJ(v).M())
			{
				l(119, "Archive does not exist. Please specify a valid archive filename.");
			}

			try
			{
				if (W != null) H();

				((IIU)this).R = 1;
				I = false;
				ReadHeaders();
				H();
			}
			catch (System.IO.IOException ex)
			{
				n.Clear();
				((IIU)this).c();
				S(ex);
			}
		}

		/// <summary>
		/// Processes configuration settings of this class.
		/// </summary>
		/// <param name="setting"> The configuration setting to process</param>
		protected internal override string Iv(IKQ setting)
		{
			if (setting.S("setfilepermissions"))
			{
				if (setting.e())
				{
					return y().ToString() ?? "";
				}
				K(setting.a());
				return "";
			}
			else if (setting.S("writetoprogressevent"))
			{
				if (setting.e())
				{
					return base.H().ToString() ?? "";
				}
				((IIU)this).w(setting.a());
				return "";
			}
			else if (setting.S("extranullbytes"))
			{
				if (setting.e())
				{
					return string.Concat((int) extraNullBytes);
				}
				extraNullBytes = setting.w();
				return "";
			}
			else if (setting.S("UseBzip2Compression"))
			{
				if (setting.e())
				{
					return B().ToString() ?? "";
				}
				i(setting.a());
				return "";
			}
			else if (setting.S("BlockSize"))
			{
				if (setting.e())
				{
					return string.Concat((int) this.o());
				}
				l(setting.w());
				return "";
			}
			else if (setting.S("TempPath"))
			{
				if (setting.e())
				{
					return t() ?? "";
				}
				NC(setting.q());
				return "";
			}
			else if (setting.S("SymlinkAction"))
			{
				if (setting.e())
				{
					return string.Concat(Z());
				}
				Nb(setting.w());
				return "";
			}
			else if (setting.S("CompressionLevel"))
			{
				if (setting.e())
				{
					return string.Concat((int) a());
				}
				q(setting.w());
				return "";
			}
			return base.Iv(setting);
		}

		/// <summary>
		/// Sets permissions for an extracted file; not supported.
		/// </summary>
		/// <param name="index"> index of the entry. </param>
		private void ApplyPermissions(int index)
		{
			throw new IKy(131, "Tar permissions are not supported in .NET.");
		}

		/// <summary>
		/// Extracts the entry at the given index.
		/// </summary>
		/// <param name="index"> index of the entry to extract.</param>
		protected internal override void RO(int index)
		{
			IWC record = (IWC) dlm.x(index);
			
			if (record.dll)
			{
				ICJ directory = new ICJ(ExtractionPath(((IWB) n.i(index)).M()));
				directory.ph();
				if (!directory.pA())
				{
					l(113, "Failed to create necessary directories.");
				}
			}
			else if (record.dlj.Length > 0)
			{
				d("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, index, record.A, symlinkAction == 0);
			}
			else if (record.dlk.Length > 0)
			{
				c("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, index, record.A);
			}
			else
			{
				ICm source = new IJo(W, record.dli, record.N);
				o(((IWB) n.i(index)).M(), ((IWB) n.i(index)).H(), source, record.W * 1000, index);
			}
			if (setPermissions)
			{
				ApplyPermissions(index);
			}
		}

		/// <summary>
		/// Combines the extraction directory with an entry name; the result must lie inside the extraction directory.
		/// </summary>
		/// <param name="name"> name of the entry.</param>
		private string ExtractionPath(string name)
		{
			string path = djz + name;
			string root = Path.GetFullPath(string.IsNullOrEmpty(djz) ? "." : djz);
			string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				root += Path.DirectorySeparatorChar;
			}
			if (!(full + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.Ordinal))
			{
				throw new IKy(113, "Entry path lies outside the extraction directory: " + name);
			}
			return path;
		}

		/// <summary>
		/// Closes the archive file and releases the header list.
		/// </summary>
		protected internal override void kC()
		{
			if (W != null) H();
			dlm = null;
		}

		/// <summary>
		/// Gets the directory used for temporary files when decompressing; empty means the system temporary directory.
		/// </summary>
		/// <returns> directory for temporary files.</returns>
		public string t()
		{
			return tempPath;
		}

		/// <summary>
		/// Sets the directory used for temporary files when decompressing; empty means the system temporary directory.
		/// </summary>
		/// <param name="path"> directory for temporary files</param>
		public void NC(string path)
		{
			tempPath = path;
		}

		/// <summary>
		/// Sets the action taken when a symbolic link is extracted.
		/// </summary>
		/// <param name="action"> Symlink action to take.</param>
		public void Nb(int action)
		{
			symlinkAction = action; 
		}

		/// <summary>
		/// Gets the action taken when a symbolic link is extracted.
		/// </summary>
		public int Z()
		{
			return symlinkAction;
		}
	}

}
