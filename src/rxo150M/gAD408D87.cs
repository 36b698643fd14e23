/*
 * Reads and writes tag-length-value byte encodings, and splits text into tokens. QBk and its
 * subclasses decode one element at a time and can resume: NF parses the header with f, Nq takes
 * the content, and XF lets each subclass turn the content into a value. QBr repeats this for child
 * elements made by Xq. For encoding, each element's XB writes into a QBL built with no arguments,
 * and eO wraps the collected bytes in a header. A QBL built over a byte array instead reads
 * elements in sequence through C, with d as the cursor, while D and W enter and leave nested
 * elements; QBm is a separate scanner that returns one token per call to e.
 */
namespace rxo150M
{
	internal sealed class QBm
	{
		private string source;

		/// <summary>
		/// Start index of the token last returned by e; T reports it.
		/// </summary>
		private int position;

		/// <summary>
		/// Length of the token last returned; the next e call first adds it to position.
		/// </summary>
		private int tokenLength;

		private char current;

		public QBm()
			: this("")
		{
		}

		public QBm(string text)
		{
			b(text);
		}

		public void b(string text)
		{
			source = text;
			position = 0;
			tokenLength = 0;
		}

		/// <summary>
		/// Clearing tokenLength makes the next e call start from the same position, so the last
		/// token is scanned again.
		/// </summary>
		public void r()
		{
			tokenLength = 0;
		}

		public int T()
		{
			return position;
		}

		/// <summary>
		/// Moves past the previous token and any characters QYU.f accepts, then picks a token kind
		/// from the first character and grows tokenLength until that kind ends. Returns null once
		/// only skipped characters remain.
		/// </summary>
		public string e()
		{
			char c;
			current = '\0';
			position += tokenLength;
			while (position < source.Length && QYU.f(source[position]))
			{
				position++;
			}
			if (position >= source.Length)
			{
				return null;
			}
			tokenLength = 0;
			// Each delimiter character is a whole token of length 1.
			if (IsDelimiter(source[position]))
			{
				tokenLength = 1;
			}
			else
			{
				string symbol;
				// A symbol matched at the start by QYU.Y, or failing that by QYU.S, becomes the
				// whole token, ahead of the number, quote and name rules.
				if ((symbol = QYU.Y(QSU.T(source, position))).Length > 0 || (symbol = QYU.S(QSU.T(source, position))).Length > 0)
				{
					tokenLength = symbol.Length;
				}
				else if ((current = source[position]) == '.' || QYU.C(current))
				{
					// The token is a run of QYU.C characters, an optional '.', an optional ':'
					// section, more QYU.C characters, and an optional 'E' with an optional sign
					// and more QYU.C characters.
					tokenLength++;
					while (position + tokenLength < source.Length && QYU.C(source[position + tokenLength]))
					{
						tokenLength++;
					}
					if (position + tokenLength < source.Length && source[position + tokenLength] == '.')
					{
						tokenLength++;
					}
					// The ':' section runs until a QYU.Y symbol, a delimiter or the end of the
					// text.
					if (position + tokenLength < source.Length && source[position + tokenLength] == ':')
					{
						tokenLength++;
						while (position + tokenLength < source.Length && QYU.Y(QSU.T(source, position + tokenLength)).Length <= 0 && !IsDelimiter(source[position + tokenLength]))
						{
							tokenLength++;
							// A '[' and a '+' or '-' right after it are taken in one step, without
							// the symbol check on the sign.
							if (position + tokenLength < source.Length && source[position + tokenLength] == '[')
							{
								tokenLength++;
								if (position + tokenLength < source.Length && ((c = source[position + tokenLength]) == '+' || c == '-'))
								{
									tokenLength++;
								}
							}
						}
					}
					while (position + tokenLength < source.Length && QYU.C(source[position + tokenLength]))
					{
						tokenLength++;
					}
					if (position + tokenLength < source.Length && source[position + tokenLength] == 'E')
					{
						tokenLength++;
						if (position + tokenLength < source.Length && (source[position + tokenLength] == '+' || source[position + tokenLength] == '-'))
						{
							tokenLength++;
						}
						while (position + tokenLength < source.Length && QYU.C(source[position + tokenLength]))
						{
							tokenLength++;
						}
					}
				}
				else if ((current = source[position]) == '"')
				{
					tokenLength++;
					// A doubled quote stays inside the string. For the text "a""b" (6 characters),
					// the index-2 quote is followed by a quote, so 2 is added; the final quote
					// ends the loop and is then included, which gives length 6.
					while (position + tokenLength < source.Length && (source[position + tokenLength] != '"' || position + tokenLength + 2 < source.Length && source[position + tokenLength + 1] == '"'))
					{
						tokenLength += ((source[position + tokenLength] == '"') ? 2 : 1);
					}
					// With no closing quote, the token runs to the end of the text.
					if (position + tokenLength < source.Length && source[position + tokenLength] == '"')
					{
						tokenLength++;
					}
				}
				else if ((current = source[position]) == '\'')
				{
					tokenLength++;
					while (position + tokenLength < source.Length && (source[position + tokenLength] != '\'' || position + tokenLength + 2 < source.Length && source[position + tokenLength + 1] == '\''))
					{
						tokenLength += ((source[position + tokenLength] == '\'') ? 2 : 1);
					}
					if (position + tokenLength < source.Length && source[position + tokenLength] == '\'')
					{
						tokenLength++;
					}
					// After the closing single quote, characters accepted by QYU.U continue the
					// token until a symbol or delimiter appears.
					while (position + tokenLength < source.Length && QYU.Y(QSU.T(source, position + tokenLength)).Length <= 0 && QYU.U(source[position + tokenLength]) && !IsDelimiter(source[position + tokenLength]))
					{
						tokenLength++;
						if (position + tokenLength < source.Length && source[position + tokenLength] == '[')
						{
							tokenLength++;
							if (position + tokenLength < source.Length && ((c = source[position + tokenLength]) == '+' || c == '-'))
							{
								tokenLength++;
							}
						}
					}
					// A '!' after the suffix pulls in the rest as a name.
					if (position + tokenLength < source.Length && source[position + tokenLength] == '!')
					{
						SkipName();
					}
				}
				else
				{
					SkipName();
				}
			}
			// Cuts from position to position + tokenLength. position stays at the token's start
			// until the next call.
			return QSU.D(source, position, position + tokenLength);
		}

		/// <summary>
		/// Extends the token until a QYU.Y symbol, a delimiter or the end of the text; '[' plus an
		/// optional sign is absorbed as one step.
		/// </summary>
		private void SkipName()
		{
			while (position + tokenLength < source.Length && QYU.Y(QSU.T(source, position + tokenLength)).Length <= 0 && !IsDelimiter(source[position + tokenLength]))
			{
				tokenLength++;
				if (position + tokenLength < source.Length && source[position + tokenLength] == '[')
				{
					tokenLength++;
					if (position + tokenLength < source.Length)
					{
						char c;
						if ((c = source[position + tokenLength]) == '+' ||
						    c == '-')
						{
							tokenLength++;
						}
					}
				}
			}
		}

		private bool IsDelimiter(char c)
		{
			// The space counts as a delimiter, so it ends names and numbers even if QYU.f would
			// skip it.
			return c == '(' || c == ')' || c == '{' || c == '}' || c == ';' || c == ',' || c == ' ';
		}
	}

	/// <summary>
	/// Holds four integers; the constructor takes them in the order that i, Y, W and Q return them.
	/// </summary>
	internal sealed class QBc
	{
		private int second;

		private int third;

		private int fourth;

		private int first;

		public QBc(int firstValue, int secondValue, int thirdValue, int fourthValue)
		{
			first = firstValue;
			second = secondValue;
			third = thirdValue;
			fourth = fourthValue;
		}

		public int Y()
		{
			return second;
		}

		public int W()
		{
			return third;
		}

		public int Q()
		{
			return fourth;
		}

		public int i()
		{
			return first;
		}
	}

	internal class QBk
	{
		/// <summary>
		/// Tag byte written by XB and compared by the tag check in f(); the default is 5.
		/// </summary>
		internal int b = 5;

		/// <summary>
		/// Content bytes: decoded by Nq, or written as-is by the default XB.
		/// </summary>
		internal byte[] C = new byte[0];

		/// <summary>
		/// When true, NF checks the read tag against b once the header is parsed.
		/// </summary>
		internal bool bsv = true;

		/// <summary>
		/// Flag set by Q and read by e; nothing else here uses it.
		/// </summary>
		internal bool h = true;

		/// <summary>
		/// Header length in bytes (tag, length byte and any extra length bytes), set only for
		/// definite lengths.
		/// </summary>
		internal int s;

		/// <summary>
		/// The tag byte as read from the data.
		/// </summary>
		internal int v;

		/// <summary>
		/// Content length taken from the header.
		/// </summary>
		internal int y;

		/// <summary>
		/// Set when the length byte is 0x80, meaning the content length is not given.
		/// </summary>
		internal bool K;

		/// <summary>
		/// Set once the header is fully parsed; until then NF keeps retrying f.
		/// </summary>
		internal bool u;

		/// <summary>
		/// Set once the element is complete, or when the header was a zero tag and zero length
		/// pair.
		/// </summary>
		internal bool d;

		public void k(int tag)
		{
			b = tag;
		}

		public void J(bool checkTag)
		{
			bsv = checkTag;
		}

		public void Q(bool value)
		{
			h = value;
		}

		public bool e()
		{
			return h;
		}

		public virtual void XB(QBL encoder)
		{
			encoder.l(C, b);
		}

		/// <summary>
		/// Decodes from offset 0 and requires the whole element to be present in data.
		/// </summary>
		public void V(byte[] data)
		{
			NF(data, 0);
			if (!d)
			{
				throw new QSc(447, "No more data.");
			}
		}

		/// <summary>
		/// Resumable: while the header or content is incomplete, it returns without setting d, and
		/// a later call continues. XF runs only once d becomes set.
		/// </summary>
		public virtual int NF(byte[] data, int offset)
		{
			if (d)
			{
				return offset;
			}
			if (!u)
			{
				offset = f(data, offset);
				if (!u)
				{
					return offset;
				}
				// An empty definite-length element is complete at once, so XF never runs and
				// subclass values keep their defaults.
				if (!K && y == 0)
				{
					d = true;
					return offset;
				}
				if (bsv)
				{
					this.f();
				}
			}
			offset = Nq(data, offset);
			if (d)
			{
				XF();
			}
			return offset;
		}

		protected internal virtual int Nq(byte[] data, int offset)
		{
			if (K)
			{
				throw new QSc(702, "Not implemented.");
			}
			// Waits until all y content bytes are in data; otherwise it returns offset unchanged
			// so that a later call starts there again.
			if (u && offset + y <= data.Length)
			{
				C = QSU.U(data, offset, y);
				offset += y;
				d = true;
			}
			else
			{
				return offset;
			}
			return T(data, offset);
		}

		protected internal virtual void XF()
		{
		}

		/// <summary>
		/// Parses the tag and length bytes and returns the offset after them. With fewer than two
		/// bytes left, it returns offset untouched.
		/// </summary>
		public int f(byte[] data, int offset)
		{
			int headerLength = 1;
			if (data.Length - offset < 2)
			{
				return offset;
			}
			v = this.S(data, offset++);
			// A tag whose low five bits are all set is rejected.
			if ((v & 0x1F) == 31)
			{
				throw new QSc(305, "Unsupported version.");
			}
			int lengthByte = this.S(data, offset++);
			headerLength++;
			// Masking with 0xDF ignores the 0x20 bit, so a tag and length that are both zero apart
			// from that bit mark an end pair.
			d = (byte)(v & 0xDF) == 0 && (byte)(lengthByte & 0xDF) == 0;
			if (d)
			{
				return offset;
			}
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = (byte)(lengthByte & 0x7F);
				K = lengthByte == 0;
				if (K)
				{
					u = true;
					return offset;
				}
				// Lengths of more than four bytes would not fit in the int y.
				if (lengthByte > 4)
				{
					throw new QSc(446, "Error decoding.");
				}
				y = 0;
				if (offset + lengthByte > data.Length)
				{
					// If the length bytes are incomplete, the offset rewinds to the tag byte and u
					// stays false, so the next call reads the header again.
					return offset - 2;
				}
				for (int i = 0; i < lengthByte; i++)
				{
					// Big-endian: length bytes 0x82 0x01 0x2C give y = 0x012C = 300 and s = 4.
					y = (y << 8) | this.S(data, offset++);
					headerLength++;
				}
			}
			else
			{
				y = lengthByte;
			}
			u = true;
			s = headerLength;
			return offset;
		}

		protected internal int S(byte[] data, int offset)
		{
			int value = data[offset] & 0xFF;
			return value;
		}

		public byte[] G()
		{
			QBB encoded = A();
			return encoded.D;
		}

		/// <summary>
		/// Encodes through a fresh QBL, so the result includes this element's own header.
		/// </summary>
		public QBB A()
		{
			QBL encoder = new QBL();
			XB(encoder);
			QBB encoded = encoder.eO();
			return encoded;
		}

		protected internal void f()
		{
			// Compares while ignoring the 0x20 bit, so two tags differing only in that bit match.
			int foundType = v & 0xDF;
			if (foundType != (b & 0xDF))
			{
				throw new QSc(222, "ASN type mismatch. Expected: " + b + " Found: " + v);
			}
		}

		/// <summary>
		/// Adopts the tag just read, so re-encoding writes the same tag.
		/// </summary>
		public void U()
		{
			b = v;
		}

		/// <summary>
		/// With indefinite length, the two bytes at offset must both be zero and are consumed; if
		/// fewer than two bytes remain, it returns without setting d.
		/// </summary>
		public int T(byte[] data, int offset)
		{
			if (K)
			{
				if (offset + 1 >= data.Length)
				{
					return offset;
				}
				if (this.S(data, offset) != 0 || this.S(data, offset + 1) != 0)
				{
					throw new QSc(446, "Error decoding.");
				}
				offset += 2;
			}
			d = true;
			return offset;
		}
	}

	/// <summary>
	/// Accepts any tag: no tag check, and XF adopts the tag that was read.
	/// </summary>
	internal sealed class QBV : QBk
	{
		public QBV()
		{
			bsv = false;
		}

		protected internal override void XF()
		{
			U();
		}
	}

	internal class QBG : QBk
	{
	}

	internal class QBY : QBk
	{
		internal int r;

		public QBY()
		{
			b = 2;
		}

		public override void XB(QBL encoder)
		{
			encoder.M(r, b);
		}

		/// <summary>
		/// Reads a signed big-endian value of at most four bytes by sign-extending from the first
		/// byte. For example, C = {0xFF, 0x7F} starts r at -1, and after both bytes r = 0xFFFFFF7F
		/// = -129.
		/// </summary>
		protected internal override void XF()
		{
			if (y > 4)
			{
				throw new QSc(446, "Error decoding.");
			}
			r = ((C[0] & 0x80) == 0) ? 0 : (-1);
			for (int i = 0; i < y; i++)
			{
				r = (r << 8) | (C[i] & 0xFF);
			}
		}
	}

	internal class QBa : QBk
	{
		public QBa()
		{
			b = 2;
		}

		public override void XB(QBL encoder)
		{
			encoder.l(C, b);
		}
	}

	internal class QBx : QBk
	{
		internal string v;

		public QBx()
		{
			b = 6;
		}

		public override void XB(QBL encoder)
		{
			encoder.A(v, b);
		}

		protected internal override void XF()
		{
			v = FormatComponents(ReadComponents());
		}

		/// <summary>
		/// Each value is built from 7-bit groups, and a set high bit means more groups follow.
		/// Bytes 0x2A 0x86 0x48 give 42 and 6*128+72 = 840; 42 splits into 1 and 2, which
		/// FormatComponents turns into "1.2.840".
		/// </summary>
		private int[] ReadComponents()
		{
			int[] values = new int[255];
			int count = 1;
			int index = 0;
			if (y == 0)
			{
				throw new QSc(446, "Error decoding.");
			}
			int remaining = y;
			while (remaining > 0)
			{
				int value = 0;
				int current;
				do
				{
					current = C[index++] & 0xFF;
					// Stops before a shift by 7 would push bits past 32.
					if ((value & 0xFE000000L) != 0L)
					{
						throw new QSc(446, "Error decoding: subidentifier too loong.");
					}
					value = (value << 7) + (current & 0x7F);
					remaining--;
				}
				while ((current & 0x80) != 0);
				// values[0] is reserved for the split of the first value, so at most 254 values
				// are read.
				if (count == 255)
				{
					throw new QSc(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached.");
				}
				values[count++] = value;
			}
			int[] components = new int[count];
			ieV.o(values, 0, components, 0, count);
			// The first value holds two components packed as first*40 + second.
			int first = components[1];
			components[0] = first / 40;
			components[1] = first % 40;
			return components;
		}

		private static string FormatComponents(int[] components)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			int count = components.Length;
			for (int i = 0; i < count; i++)
			{
				// The mask prints each component as unsigned, so negative ints appear as values of
				// 2^31 or more.
				stringBuilder.Append(4294967295L & components[i]);
				if (i < count - 1)
				{
					stringBuilder.Append('.');
				}
			}
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Text element without a tag check; decoding keeps the tag that was read.
	/// </summary>
	internal sealed class QBH : QBk
	{
		internal string g;

		public QBH()
		{
			b = 23;
			g = "";
			J(false);
		}

		public override void XB(QBL encoder)
		{
			encoder.l(QSU.rT(g), b);
		}

		protected internal override void XF()
		{
			// The string is converted through QSU.M; XB converts back with QSU.rT.
			g = QSU.M(C);
			b = v;
		}
	}

	internal class QBf : QBk
	{
		public QBf()
		{
			b = 4;
		}

		public QBf(byte[] content)
		{
			b = 4;
			C = content;
		}

		public override void XB(QBL encoder)
		{
			encoder.l(C, b);
		}
	}

	internal sealed class QBP : QBf
	{
		public QBP()
		{
			b = 22;
		}
	}

	internal sealed class QBJ : QBk
	{
		public QBJ()
		{
			b = 12;
		}

		public override void XB(QBL encoder)
		{
			encoder.l(C, b);
		}
	}

	/// <summary>
	/// Encodes through QBL.Q, which rejects empty content or a first byte above 7.
	/// </summary>
	internal sealed class QBo : QBk
	{
		public QBo()
		{
			b = 3;
		}

		public override void XB(QBL encoder)
		{
			encoder.Q(C, b);
		}
	}

	/// <summary>
	/// Container element whose content is a list of child elements decoded in turn. Subclasses
	/// supply Xq to make each new child and XB to encode them.
	/// </summary>
	internal abstract class QBr : QBk
	{
		internal QBz x = new QBz();

		/// <summary>
		/// Total header-plus-content bytes of the children finished so far, compared with y for
		/// definite lengths.
		/// </summary>
		private int consumedLength;

		public QBr()
		{
			b = 49;
			consumedLength = 0;
		}

		public void T(QBk element)
		{
			x.Add(element);
		}

		public int O()
		{
			return x.V();
		}

		public QBk A(int index)
		{
			return (QBk)x.U(index);
		}

		public abstract override void XB(QBL encoder);

		protected internal abstract QBk Xq();

		/// <summary>
		/// Decodes children until the container is complete. If a child is still unfinished when
		/// data runs out, the offset is returned, and the next call resumes that same last child.
		/// </summary>
		protected internal override int Nq(byte[] data, int offset)
		{
			while (!d)
			{
				int count = x.V();
				QBk element;
				if (count > 0 && !A(count - 1).d)
				{
					element = A(count - 1);
				}
				else
				{
					element = Xq();
					x.Add(element);
				}
				// Children skip the tag check and then adopt the tag they read, so any child tag
				// is accepted.
				element.J(false);
				offset = element.NF(data, offset);
				if (!element.d)
				{
					return offset;
				}
				element.U();
				offset = this.V(element.s + element.y, data, offset);
			}
			return offset;
		}

		protected internal int V(int length, byte[] data, int offset)
		{
			// For indefinite length, completion is instead two zero bytes found right after a
			// child; they are consumed.
			consumedLength += length;
			if (K)
			{
				if (data.Length > offset + 1 && this.S(data, offset) == 0 && this.S(data, offset + 1) == 0)
				{
					d = true;
					offset += 2;
				}
			}
			else if (consumedLength >= y)
			{
				d = true;
			}
			return offset;
		}
	}
	
	
	/// <summary>
	/// Works either as a reader over a byte array (the constructors that take data) or as a writer
	/// into an output buffer (the constructor with no arguments).
	/// </summary>
	internal sealed class QBL
	{
		/// <summary>
		/// Input bytes being read.
		/// </summary>
		protected internal byte[] bsw = Qak.bnd;

		/// <summary>
		/// Read cursor into bsw.
		/// </summary>
		protected internal int d;

		/// <summary>
		/// markOffset and markIndex remember where element markIndex starts, so that Q(index) can
		/// move forward from there.
		/// </summary>
		private int markOffset;

		private int markIndex;

		/// <summary>
		/// Read limit; reads at or past t throw error 447.
		/// </summary>
		protected internal int t;

		/// <summary>
		/// Tag byte of the last header read by C.
		/// </summary>
		protected internal int F;

		/// <summary>
		/// Content length of the last definite header.
		/// </summary>
		protected internal int X;

		/// <summary>
		/// Set when the last header had indefinite length.
		/// </summary>
		protected internal bool v;

		/// <summary>
		/// Set when this reader's own element has indefinite length, so two end bytes follow its
		/// content.
		/// </summary>
		protected internal bool L;

		/// <summary>
		/// Set when the last header was a zero tag and zero length pair.
		/// </summary>
		protected internal bool o;

		/// <summary>
		/// Tag that eO puts around the output; 0 means no wrapping.
		/// </summary>
		private int tag;

		private ieL output;

		protected internal QBL bsy;

		/// <summary>
		/// When false, eO always uses the indefinite form.
		/// </summary>
		internal bool bsz = true;

		/// <summary>
		/// Nonzero when k received bytes that carry a count in QBB.d; eO then uses the indefinite
		/// form.
		/// </summary>
		internal int bta;

		/// <summary>
		/// Child reader over the parent's array; it inherits the parent's v, which belongs to the
		/// header the parent just read.
		/// </summary>
		internal QBL(byte[] data, int tagValue, QBL parent)
		{
			bsw = data;
			tag = tagValue;
			L = parent.v;
			t = data.Length;
			bsy = parent;
			bsz = true;
			bta = 0;
		}

		internal QBL(byte[] data, int tagValue)
		{
			bsw = data;
			tag = tagValue;
			L = false;
			t = data.Length;
			bsy = null;
			bsz = true;
			bta = 0;
		}

		internal QBL(byte[] data)
		{
			bsw = data;
			tag = 0;
			L = false;
			t = data.Length;
			bsy = null;
			bsz = true;
			bta = 0;
		}

		internal int k()
		{
			return F;
		}

		internal bool e()
		{
			return !M();
		}

		/// <summary>
		/// Peeks: it reads the next header, then restores d, X and F, so nothing is consumed. It
		/// returns false at the limit, at an end pair, or when running out of data.
		/// </summary>
		protected internal bool M()
		{
			int savedOffset = d;
			int savedLength = X;
			int savedType = F;
			bool result;
			try
			{
				if (d < t)
				{
					C();
					if (o)
					{
						result = false;
					}
					else
					{
						// Inside an indefinite element, any header counts; otherwise the content
						// must fit within the array.
						result = L || d + X - 1 < bsw.Length;
					}
				}
				else
				{
					result = false;
				}
			}
			catch (QSc exception)
			{
				if (exception.Q() == 447)
				{
					result = false;
				}
				else
				{
					throw exception;
				}
			}
			d = savedOffset;
			X = savedLength;
			F = savedType;
			return result;
		}

		/// <summary>
		/// Replaces the buffer with the next element's content, so later reads work inside it
		/// starting from index 0.
		/// </summary>
		internal void i()
		{
			C();
			if (d + X > bsw.Length)
			{
				throw new QSc(447, "No more data.");
			}
			byte[] content = new byte[X];
			ieV.o(bsw, d, content, 0, X);
			bsw = content;
			t = X;
			d = (markOffset = (markIndex = 0));
		}

		internal static string b(int[] components)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			int count = components.Length;
			for (int i = 0; i < count; i++)
			{
				stringBuilder.Append(4294967295L & components[i]);
				if (i < count - 1)
				{
					stringBuilder.Append('.');
				}
			}
			return stringBuilder.ToString();
		}

		internal QBL e(int index)
		{
			QBL decoder = new QBL(O(index), F);
			return decoder;
		}

		/// <summary>
		/// Reads the next element as a signed big-endian integer.
		/// </summary>
		internal int O()
		{
			C();
			if (X > 4)
			{
				for (int i = 0; i < X - 4; i++)
				{
					if (eM() != 0)
					{
						throw new QSc(446, "Error decoding.");
					}
				}
			}
			// The top bit of the first content byte, peeked without consuming, decides the sign
			// extension.
			int value = (((ee() & 0x80) == 0) ? 0 : (-1));
			for (int i = 0; i < X; i++)
			{
				value = (value << 8) | eM();
			}
			return value;
		}

		internal byte[] O(int index)
		{
			Q(index);
			return this.Q();
		}

		/// <summary>
		/// Returns a reader placed at the start of the content, sharing this buffer. For a definite
		/// length, its limit is the end of that content.
		/// </summary>
		protected internal QBL D()
		{
			C();
			QBL child = new QBL(bsw, F, this);
			child.d = d;
			if (!v)
			{
				child.t = d + X;
			}
			return child;
		}

		/// <summary>
		/// Leaves a child reader: it must be at its end. For indefinite length it also steps over
		/// the two end bytes and hands its cursor back to the parent.
		/// </summary>
		protected internal void W()
		{
			if (!e())
			{
				throw new QSc(446, "Error decoding.");
			}
			if (L)
			{
				d += 2;
			}
			if (bsy != null)
			{
				bsy.d = d;
			}
		}

		/// <summary>
		/// Returns content bytes. For an indefinite length, the pieces nested inside are joined in
		/// order, reading each one recursively.
		/// </summary>
		internal byte[] Q()
		{
			C();
			if (!v)
			{
				if (d + X > bsw.Length)
				{
					throw new QSc(447, "No more data.");
				}
				byte[] content = new byte[X];
				ieV.o(bsw, d, content, 0, X);
				d += X;
				return content;
			}
			// Steps back over the two-byte header just read (one tag byte and 0x80) so that D
			// reads it again.
			d -= 2;
			QBL child = D();
			QSn buffer = new QSn();
			while (!child.e())
			{
				buffer.J(child.Q());
			}
			child.W();
			return buffer.W();
		}

		internal int[] i(int index)
		{
			Q(index);
			return this.l();
		}

		internal string A()
		{
			string result = b(l());
			return result;
		}

		/// <summary>
		/// Same decoding as QBx, reading the content bytes through eM.
		/// </summary>
		internal int[] l()
		{
			int[] values = new int[255];
			int count = 1;
			C();
			if (X == 0)
			{
				throw new QSc(446, "Error decoding.");
			}
			int remaining = X;
			while (remaining > 0)
			{
				int value = 0;
				int current;
				do
				{
					current = eM();
					if ((value & 0xFE000000L) != 0L)
					{
						throw new QSc(446, "Error decoding: subidentifier too loong.");
					}
					value = (value << 7) + (current & 0x7F);
					remaining--;
				}
				while ((current & 0x80) != 0);
				if (count == 255)
				{
					throw new QSc(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached.");
				}
				values[count++] = value;
			}
			int[] components = new int[count];
			ieV.o(values, 0, components, 0, count);
			int first = components[1];
			components[0] = first / 40;
			components[1] = first % 40;
			return components;
		}

		internal string M(int index)
		{
			string result = b(i(index));
			return result;
		}

		internal void S()
		{
			C();
			// An element read here must have zero content length.
			if (X != 0)
			{
				throw new QSc(446, "Error decoding: malformed NULL.");
			}
		}

		internal void C()
		{
			F = eM();
			if ((F & 0x1F) == 31)
			{
				throw new QSc(305, "Unsupported version.");
			}
			ek();
		}

		/// <summary>
		/// Sets o for an end pair, v for indefinite length, and otherwise X; for an end pair or
		/// indefinite length, X keeps its previous value.
		/// </summary>
		internal void ek()
		{
			int lengthByte = eM();
			o = (byte)(F & 0xDF) == 0 && (byte)(lengthByte & 0xDF) == 0;
			if (o)
			{
				return;
			}
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = (byte)(lengthByte & 0x7F);
				v = lengthByte == 0;
				if (v)
				{
					return;
				}
				if (lengthByte > 4)
				{
					throw new QSc(446, "Error decoding.");
				}
				X = 0;
				for (int i = 0; i < lengthByte; i++)
				{
					X = (X << 8) | eM();
				}
			}
			else
			{
				X = lengthByte;
			}
		}

		/// <summary>
		/// Returns the next byte without moving d.
		/// </summary>
		protected internal int ee()
		{
			if (d < t)
			{
				return bsw[d] & 0xFF;
			}
			throw new QSc(447, "No more data.");
		}

		internal int eM()
		{
			if (d < t)
			{
				return bsw[d++] & 0xFF;
			}
			throw new QSc(447, "No more data.");
		}

		/// <summary>
		/// Moves d to the start of element index by skipping headers and content from the cached
		/// mark. Asking for an earlier index restarts from the beginning: Q(1) then Q(3) skips only
		/// elements 1 and 2.
		/// </summary>
		internal void Q(int index)
		{
			if (index < markIndex)
			{
				markIndex = (markOffset = 0);
			}
			d = markOffset;
			for (; markIndex < index; markIndex++)
			{
				C();
				d += X;
			}
			markOffset = d;
		}

		internal QBL()
		{
			output = new ieL();
		}

		/// <summary>
		/// Collects each run of digits as one component; any non-digit separates runs, so "1.2.840"
		/// gives {1, 2, 840}.
		/// </summary>
		internal static int[] J(string text)
		{
			int[] values = new int[255];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = text.Length;
			while (end < length)
			{
				start = end;
				while (start < length && !char.IsDigit(text[start]))
				{
					start++;
				}
				end = start;
				while (end < length && char.IsDigit(text[end]))
				{
					end++;
				}
				if (start != end)
				{
					values[count++] = (int)long.Parse(QSU.D(text, start, end));
				}
			}
			int[] components = new int[count];
			ieV.o(values, 0, components, 0, count);
			return components;
		}

		internal void D(int tagValue)
		{
			tag = tagValue;
		}

		/// <summary>
		/// Appends already-encoded bytes. A nonzero encoded.d is added to the bytes written so far
		/// and stored in bta.
		/// </summary>
		internal void k(QBB encoded)
		{
			if (encoded.d > 0)
			{
				int written = (int)output.f();
				bta = encoded.d + written;
			}
			try
			{
				output.Xa(encoded.D);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		internal void bv(byte[] data)
		{
			try
			{
				output.Xa(data);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		internal void bb(int value)
		{
			M(value, 2);
		}

		internal void ei()
		{
			by(5);
		}

		internal void A(string objectId, int tagValue)
		{
			WriteObjectIdentifier(J(objectId), 6);
		}

		internal void be(string objectId)
		{
			WriteObjectIdentifier(J(objectId), 6);
		}

		internal void eB()
		{
			tag = 48;
		}

		/// <summary>
		/// Writes the fewest big-endian bytes that keep the sign. The loop drops a leading byte
		/// while the top 9 bits are all 0 or all 1: 127 needs one byte (0x7F), and 128 needs two
		/// (0x00 0x80).
		/// </summary>
		internal void M(int value, int tagValue)
		{
			uint mask = 4286578688u;
			int count = 4;
			while ((((ulong)value & (ulong)mask) == 0L || ((ulong)value & (ulong)mask) == (ulong)mask) && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				WriteHeader(output, tagValue, count);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
			mask = 4278190080u;
			while (count > 0)
			{
				// Each step writes the current top byte and shifts the next one up.
				output.Xa((int)(byte)((value & mask) >> 24));
				value <<= 8;
				count--;
			}
		}

		internal void l(byte[] content, int tagValue)
		{
			if (content == null)
			{
				throw new QSc(445, "Error encoding.");
			}
			try
			{
				WriteHeader(output, tagValue, content.Length);
				output.Xa(content);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		internal void Q(byte[] content, int tagValue)
		{
			if (content == null || content.Length == 0 || content[0] > 7)
			{
				throw new QSc(445, "Error encoding.");
			}
			l(content, tagValue);
		}

		internal void by(int tagValue)
		{
			try
			{
				WriteHeader(output, tagValue, 0);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		/// <summary>
		/// Packs the first two components as 40*a+b and writes each later component in base 128,
		/// high group first, with 0x80 set on every byte but the last. For example, 840 becomes
		/// 0x86 0x48.
		/// </summary>
		private void WriteObjectIdentifier(int[] components, int tagValue)
		{
			int count = components.Length;
			int index = 0;
			ieL encoded = new ieL();
			if (count >= 2)
			{
				encoded.Xa(40 * components[0] + components[1]);
				index += 2;
			}
			else
			{
				encoded.Xa(0);
				index++;
			}
			while (index < count)
			{
				uint component = (uint)components[index++];
				if (component < 127)
				{
					encoded.Xa((long)component);
					continue;
				}
				uint highMask = 127u;
				int highShift = 0;
				uint mask = 127u;
				int shift = 0;
				// Finds the highest 7-bit group that has any bit set, along with its shift.
				while (mask != 0)
				{
					if ((component & mask) != 0)
					{
						highMask = mask;
						highShift = shift;
					}
					mask <<= 7;
					shift += 7;
				}
				while (highMask != 127)
				{
					if (highMask == 31457280)
					{
						highMask = 266338304u;
					}
					encoded.Xa((long)(((component & highMask) >> highShift) | 128u));
					highMask >>= 7;
					highShift -= 7;
				}
				encoded.Xa((long)(component & highMask));
			}
			byte[] bytes = encoded.S();
			try
			{
				WriteHeader(output, tagValue, bytes.Length);
				output.Xa(bytes);
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		internal void ba(QBL other)
		{
			try
			{
				// With a tag, other's output is wrapped in a header; with tag 0, it is copied
				// unwrapped.
				if (other.tag != 0)
				{
					WriteHeader(output, other.tag, (int)other.output.f());
				}
				output.Xa(other.output.S());
			}
			catch (System.IO.IOException innerException)
			{
				throw new QSc(innerException);
			}
		}

		private static void WriteHeader(QWi stream, int tagValue, int length)
		{
			stream.Xa(tagValue);
			WriteLength(stream, length);
		}

		private static void WriteIndefiniteHeader(QWi stream, int tagValue)
		{
			stream.Xa(tagValue);
			stream.Xa(128);
		}

		/// <summary>
		/// Short form below 128; otherwise 0x80 plus the byte count, then the bytes high first. For
		/// example, 300 gives 0x82 0x01 0x2C.
		/// </summary>
		private static void WriteLength(QWi stream, int length)
		{
			if (length < 128)
			{
				stream.Xa(length);
				return;
			}
			int byteCount = 0;
			for (int i = 0; i < 4; i++)
			{
				if ((length >> 8 * i) != 0)
				{
					byteCount = i + 1;
				}
			}
			stream.Xa(byteCount | 0x80);
			for (int i = byteCount; i > 0; i--)
			{
				stream.Xa((long)(uint)((length >> 8 * i - 8) & 0xFF));
			}
		}

		internal void bt(bool value)
		{
			bsz = value;
		}

		internal byte[] ev()
		{
			QBB encoded = eO();
			return encoded.D;
		}

		/// <summary>
		/// With a tag, the output is wrapped: in indefinite form (tag, 0x80, content, two zero
		/// bytes, with d = bta + 2) when bta is positive or bsz is false, and otherwise with a
		/// definite length.
		/// </summary>
		internal QBB eO()
		{
			QBB encoded = new QBB();
			if (tag != 0)
			{
				ieL buffer = new ieL();
				try
				{
					if (bta > 0 || !bsz)
					{
						WriteIndefiniteHeader(buffer, tag);
						encoded.d = bta + 2;
					}
					else
					{
						WriteHeader(buffer, tag, (int)output.f());
					}
					buffer.Xa(output.S());
					if (encoded.d != 0)
					{
						buffer.Xa(new byte[2]);
					}
					encoded.D = buffer.S();
				}
				catch (System.IO.IOException innerException)
				{
					throw new QSc(innerException);
				}
			}
			else
			{
				encoded.D = output.S();
				encoded.d = bta;
			}
			return encoded;
		}
	}

	/// <summary>
	/// Encoded bytes D plus a count d that k adds into the receiving encoder's bta.
	/// </summary>
	internal sealed class QBB
	{
		internal byte[] D;

		internal int d;
	}
}
