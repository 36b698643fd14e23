using System;
using System.Globalization;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// BSON node: a is the name, n the type code, o the parent and Value a scalar's value; documents
	/// (3) and arrays (4) hold their elements as children.
	/// </summary>
	internal sealed class BsonNode
	{
		public string a;

		/// <summary>
		/// A new node is a document until Parse or the caller sets another type.
		/// </summary>
		public int n = 3;

		public BsonNode o;

		public object Value;

		private ItemList<BsonNode> children = new ItemList<BsonNode>();

		public int ChildCount()
		{
			return children.Count;
		}

		public BsonNode R(int index)
		{
			return children[index];
		}

		public ItemList<BsonNode> Children()
		{
			return children;
		}

		public void AddChild(BsonNode child)
		{
			// Adding sets the parent, so a node added to a second parent has only the last as its
			// parent.
			child.o = this;
			children.Add(child);
		}

		public void g()
		{
			children.Clear();
		}

		/// <summary>
		/// Adds a copy of the node, with its elements, as an element of this one.
		/// </summary>
		public void CloneFrom(BsonNode source)
		{
			// The copy is deep; the source and its parent are left unchanged.
			AddChild(Copy(source));
		}

		private static BsonNode Copy(BsonNode source)
		{
			BsonNode copy = new BsonNode();
			copy.a = source.a;
			copy.n = source.n;
			copy.Value = source.Value;
			for (int i = 0; i < source.ChildCount(); i++)
			{
				copy.AddChild(Copy(source.R(i)));
			}
			return copy;
		}

		/// <summary>
		/// Parses shell-style JSON: unquoted or single-quoted keys, ObjectId("..."), ISODate("..."),
		/// NumberLong(...), NumberInt(...) and NumberDecimal("...") besides plain JSON values.
		/// </summary>
		public static BsonNode U(string json)
		{
			int position = 0;
			BsonNode node = new BsonNode();
			Parse(json, ref position, node);
			SkipSpace(json, ref position);
			// The whole text must be one value; anything but whitespace after it is an error.
			if (position != json.Length)
			{
				throw ErrorFormatter.R("JsonParser", "Unexpected text at position {0} in '{1}'.", position, json);
			}
			return node;
		}

		private static void Parse(string json, ref int position, BsonNode node)
		{
			SkipSpace(json, ref position);
			if (position >= json.Length)
			{
				throw ErrorFormatter.R("JsonParser", "Unexpected end of '{0}'.", json);
			}
			char c = json[position];
			if (c == '{' || c == '[')
			{
				node.n = c == '{' ? 3 : 4;
				char end = c == '{' ? '}' : ']';
				position++;
				SkipSpace(json, ref position);
				int index = 0;
				while (position < json.Length && json[position] != end)
				{
					BsonNode child = new BsonNode();
					if (node.n == 3)
					{
						child.a = ReadKey(json, ref position);
						SkipSpace(json, ref position);
						Expect(json, ref position, ':');
					}
					else
					{
						// Array elements are named by index: "0", "1" and so on.
						child.a = (index++).ToString(CultureInfo.InvariantCulture);
					}
					Parse(json, ref position, child);
					node.AddChild(child);
					SkipSpace(json, ref position);
					// A comma is skipped when present but not required, so "[1 2]" gives two
					// elements and a trailing comma is accepted.
					if (position < json.Length && json[position] == ',')
					{
						position++;
						SkipSpace(json, ref position);
					}
				}
				Expect(json, ref position, end);
			}
			else if (c == '"' || c == '\'')
			{
				node.n = 2;
				node.Value = ReadString(json, ref position);
			}
			else
			{
				string word = ReadWord(json, ref position);
				SkipSpace(json, ref position);
				if (position < json.Length && json[position] == '(')
				{
					position++;
					BsonNode argument = new BsonNode();
					SkipSpace(json, ref position);
					if (json[position] != ')')
					{
						Parse(json, ref position, argument);
					}
					SkipSpace(json, ref position);
					Expect(json, ref position, ')');
					// The argument is parsed as a value and passed on as its string form. Example:
					// NumberLong(5) parses 5 and passes "5".
					Wrap(word, Convert.ToString(argument.Value, CultureInfo.InvariantCulture), node);
				}
				else
				{
					Scalar(word, node);
				}
			}
		}

		private static void Wrap(string name, string value, BsonNode node)
		{
			switch (name)
			{
			case "ObjectId":
				node.n = 7;
				node.Value = value.ToLowerInvariant();
				break;
			case "ISODate":
			case "Date":
				node.n = 9;
				DateTime time = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				// Milliseconds since the Unix epoch, in UTC. A time with no offset is taken as
				// UTC.
				node.Value = (time.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
				break;
			case "NumberLong":
				node.n = 18;
				node.Value = long.Parse(value, CultureInfo.InvariantCulture);
				break;
			case "NumberInt":
				node.n = 16;
				node.Value = int.Parse(value, CultureInfo.InvariantCulture);
				break;
			case "NumberDecimal":
				node.n = 19;
				node.Value = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
				break;
			default:
				throw ErrorFormatter.R("JsonParser", "Unknown function '{0}'.", name);
			}
		}

		private static void Scalar(string word, BsonNode node)
		{
			int number;
			long bigNumber;
			double real;
			if (word == "true" || word == "false")
			{
				node.n = 8;
				node.Value = word == "true";
			}
			else if (word == "null")
			{
				// A null keeps Value as null.
				node.n = 10;
			}
			else if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				node.n = 16;
				node.Value = number;
			}
			else if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out bigNumber))
			{
				node.n = 18;
				node.Value = bigNumber;
			}
			else if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
			{
				node.n = 1;
				node.Value = real;
			}
			else
			{
				throw ErrorFormatter.R("JsonParser", "Unexpected value '{0}'.", word);
			}
		}

		private static string ReadKey(string json, ref int position)
		{
			char c = json[position];
			return c == '"' || c == '\'' ? ReadString(json, ref position) : ReadWord(json, ref position);
		}

		private static string ReadWord(string json, ref int position)
		{
			int start = position;
			// Words take letters, digits and "$_.+-", which covers keys like $gt and numbers like
			// -1.5e+3.
			while (position < json.Length && (char.IsLetterOrDigit(json[position]) || "$_.+-".IndexOf(json[position]) >= 0))
			{
				position++;
			}
			if (start == position)
			{
				throw ErrorFormatter.R("JsonParser", "Unexpected character '{0}' in '{1}'.", json[position], json);
			}
			return json.Substring(start, position - start);
		}

		private static string ReadString(string json, ref int position)
		{
			char quote = json[position++];
			StringBuilder text = new StringBuilder();
			while (position < json.Length && json[position] != quote)
			{
				char c = json[position++];
				if (c == '\\' && position < json.Length)
				{
					c = json[position++];
					switch (c)
					{
					// An escape not listed keeps the character after the backslash, so \" gives "
					// and \\ gives \.
					case 'n': c = '\n'; break;
					case 't': c = '\t'; break;
					case 'r': c = '\r'; break;
					case 'b': c = '\b'; break;
					case 'f': c = '\f'; break;
					case 'u':
						c = (char)int.Parse(json.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						position += 4;
						break;
					}
				}
				text.Append(c);
			}
			// A missing closing quote throws here.
			Expect(json, ref position, quote);
			return text.ToString();
		}

		private static void Expect(string json, ref int position, char c)
		{
			if (position >= json.Length || json[position] != c)
			{
				throw ErrorFormatter.R("JsonParser", "Expected '{0}' at position {1} in '{2}'.", c, position, json);
			}
			position++;
		}

		private static void SkipSpace(string json, ref int position)
		{
			while (position < json.Length && char.IsWhiteSpace(json[position]))
			{
				position++;
			}
		}
	}
}
