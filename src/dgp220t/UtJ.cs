/*
 * Turns each top-level BSON document into a one-column row holding its JSON text. A stack of
 * frames mirrors the open documents and arrays. Each frame has its own text buffer, and current
 * always points at the top one. MG writes a separator and, except inside arrays, the quoted
 * element name, then pushes a frame for a nested container. The scalar callbacks write each value
 * in the format for the type that reader.B() reports. DM wraps a closed container in braces or
 * brackets and appends it to its parent. At the end of the top-level document, DM stores the text
 * in row[0] and adds the row to n.
 */
using System;
using System.Collections.Generic;

namespace dgp220t
{
	internal sealed class UtJ : ReplyParser, IBsonHandler
	{
		private readonly BsonEventReader reader;

		private readonly FrameStack frames;

		private object[] row;

		private TextBuffer current;

		private readonly kqi dateSettings;

		public UtJ(EngineSettings settings, IRowTable rows) : base(settings, rows)
		{
			this.reader = new BsonEventReader(this);
			this.frames = new FrameStack();
			this.dateSettings = settings.cqs;
		}

		public override void hM(byte[] buffer, int offset, int count)
		{
			this.reader.Y(buffer, offset, count);
		}

		/// <summary>
		/// Null becomes the literal null and an empty string becomes two quotes; any other text
		/// goes through StringUtil.wv.
		/// </summary>
		private void AppendString(object value, TextBuffer builder)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (((string)value).Length == 0)
			{
				builder.Append("\"\"");
			}
			else
			{
				builder.Append(StringUtil.wv((string)value, true));
			}
		}

		/// <summary>
		/// The B.cpw setting picks the plain writer form; otherwise the value is written in the
		/// tagged form through JsonValueWriter.g. The helpers below follow the same split.
		/// </summary>
		private void AppendObjectId(object value, TextBuffer builder)
		{
			if (this.B.cpw)
			{
				JsonValueWriter.L(builder, (string)value);
			}
			else
			{
				JsonValueWriter.g(builder, JsonValueWriter.F, value, true);
			}
		}

		private void AppendInt64(object value, TextBuffer builder)
		{
			if (this.B.cpw)
			{
				JsonValueWriter.f(builder, (long)value);
			}
			else
			{
				JsonValueWriter.g(builder, JsonValueWriter.M, value, true);
			}
		}

		private void AppendDecimal(object value, TextBuffer builder)
		{
			if (this.B.cpw)
			{
				JsonValueWriter.R(builder, value);
			}
			else
			{
				JsonValueWriter.g(builder, JsonValueWriter.A, value, true);
			}
		}

		private void AppendDate(object value, TextBuffer builder)
		{
			if (this.B.cpw)
			{
				JsonValueWriter.C(builder, value);
			}
			else
			{
				try
				{
					// Any failure while formatting the date is rethrown as a plain Exception with
					// a null message and the original exception as its inner exception.
					string text = eoq.e((long)value, this.dateSettings);
					JsonValueWriter.g(builder, JsonValueWriter.x, text, true);
				}
				catch (Exception ex)
				{
					throw new Exception(null, ex);
				}
			}
		}

		private void AppendTimestamp(object value, TextBuffer builder)
		{
			// JsonValueWriter.B splits the 64-bit value into two ints, which are written either as
			// two arguments or as "a, b" text.
			int[] array = JsonValueWriter.B((long)value);
			if (this.B.cpw)
			{
				JsonValueWriter.g(builder, array[0], array[1]);
			}
			else
			{
				JsonValueWriter.g(builder, JsonValueWriter.k, array[0] + ", " + array[1], false);
			}
		}

		private void AppendBinary(object value, TextBuffer builder)
		{
			// The binary subtype comes from the reader, not from the value.
			int binarySubtype = this.reader.U();
			string text = (string)value;
			if (this.B.cpw)
			{
				JsonValueWriter.U(builder, text, binarySubtype);
			}
			else
			{
				JsonValueWriter.g(builder, JsonValueWriter.cpf, binarySubtype + ", \"" + text + "\"", false);
			}
		}

		private void AppendValue(object value, TextBuffer builder)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else
			{
				builder.Append(value);
			}
		}

		/// <summary>
		/// Type codes follow BSON numbering, for example 2 string, 5 binary, 7 ObjectId, 9 date, 10
		/// null, 16 int32, 17 timestamp, 18 int64 and 19 decimal. Codes not listed append nothing.
		/// </summary>
		private void AppendByType(object value, int type, TextBuffer builder)
		{
			switch (type)
			{
			case 1:
				this.AppendValue(value, builder);
				break;
			case 2:
				this.AppendString(value, builder);
				break;
			case 5:
				this.AppendBinary(value, builder);
				break;
			case 6:
				builder.Append(value);
				break;
			case 7:
				this.AppendObjectId(value, builder);
				break;
			case 8:
				builder.Append(value);
				break;
			case 9:
				this.AppendDate(value, builder);
				break;
			case 10:
				builder.Append("null");
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
				builder.Append(value);
				break;
			case 17:
				this.AppendTimestamp(value, builder);
				break;
			case 18:
				this.AppendInt64(value, builder);
				break;
			case 19:
				this.AppendDecimal(value, builder);
				break;
			case 127:
			case 255:
				builder.Append(value);
				break;
			case 65535:
				this.AppendString(value, builder);
				break;
			}
		}

		public void Dl(string value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		public void DM(string name)
		{
			if (null == name)
			{
				// Example, with reader.B() reporting each element's type: {a: 1, b: [2, 3]} builds
				// "a": 1 in the root frame, and the array frame gets 2, 3 with no names. Closing b
				// appends [2, 3] after a comma, and here the row receives {"a": 1, "b": [2, 3]}.
				Frame frame = this.frames.Pop();
				this.row[0] = "{" + frame.builder.ToString() + "}";
				this.n.AddRow(this.row);
				frame.builder = null;
			}
			else
			{
				// Only containers have frames, so ending a scalar element needs no action.
				int type = this.reader.B();
				if (type == 3)
				{
					Frame frame = this.frames.Pop();
					Frame parent = this.frames.Peek();
					parent.builder.Append("{").Append(frame.builder.ToString()).Append("}");
					frame.builder = null;
					this.current = parent.builder;
				}
				else if (type == 4)
				{
					Frame frame = this.frames.Pop();
					Frame parent = this.frames.Peek();
					parent.builder.Append("[").Append(frame.builder.ToString()).Append("]");
					frame.builder = null;
					this.current = parent.builder;
				}
			}
		}

		public void MS(int type, string name)
		{
		}

		public void MG(string name, int type)
		{
			// A null name starts a top-level document, which gets a fresh one-slot row and a root
			// frame.
			if (null == name)
			{
				this.row = new object[1];
				Frame frame = new Frame();
				frame.kind = type;
				this.frames.Push(frame);
				this.current = frame.builder;
			}
			else
			{
				// A non-empty buffer means an earlier sibling was written, so a comma comes first.
				if (this.current.s() > 0)
				{
					this.current.Append(", ");
				}
				Frame parent = this.frames.Peek();
				// Array elements are written without names.
				if (parent.kind != 4)
				{
					this.current.Append("\"").Append(name).Append("\"")
						.Append(": ");
				}
				if (type == 3)
				{
					Frame frame = new Frame();
					frame.kind = type;
					this.frames.Push(frame);
					this.current = frame.builder;
				}
				else if (type == 4)
				{
					Frame frame = new Frame();
					frame.kind = type;
					this.frames.Push(frame);
					this.current = frame.builder;
				}
			}
		}

		public void Di(long value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		public void DN(int value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		public void Db(decimal? value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		public void DP(double? value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		public void Dv(bool value)
		{
			int type = this.reader.B();
			TextBuffer builder = this.current;
			this.AppendByType(value, type, builder);
		}

		/// <summary>
		/// Peek and Pop assume a non-empty stack; on an empty list, Last is null and they throw.
		/// </summary>
		private sealed class FrameStack
		{
			private LinkedList<Frame> items;

			public FrameStack()
			{
				this.items = new LinkedList<Frame>();
			}

			public Frame Peek()
			{
				Frame value = this.items.Last.Value;
				return value;
			}

			public Frame Pop()
			{
				Frame value = this.items.Last.Value;
				this.items.RemoveLast();
				Frame result = value;
				return result;
			}

			public void Push(Frame frame)
			{
				this.items.AddLast(frame);
			}
		}

		private sealed class Frame
		{
			public int kind;

			public TextBuffer builder = new TextBuffer();
		}
	}
}
