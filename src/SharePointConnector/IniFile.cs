namespace SharePointConnector { using System;
using System.IO;

/// <summary>An IniParser class.
/// <p>
/// This class can be used to read an Ini file. It supports the common format for Ini files - ie.
/// sections are of the form [section] and entries of the form key=value.
/// <p>
/// Typical use of this class is to call Load, which will open and read the Ini file into memory. Then,
/// call GetValue to retrieve a property of a named section.
/// </summary>
internal class IniFile
{
	/// <summary>
	/// Maps a lower-cased section name to its position in the section list; section names are
	/// matched without regard to case.
	/// </summary>
	private ValueMap<string, int> sectionIndex = new ValueMap<string, int>();
	private ItemList<IniSection> sections = new ItemList<IniSection>();

	/// <summary>
	/// Every file starts with an unnamed top section at index 0 under the empty-string key, so
	/// entries before the first header have somewhere to go.
	/// </summary>
	public IniFile()
	{
		// Add the default top section
		// A value is required in the map
		this.sectionIndex.MI("", this.sections.D());
		this.sections.Add(new IniSection(null));
	}

	public ItemList<string> GetSectionNames()
	{
		ItemList<string> a = new ItemList<string>();
		for (int c = 0; c < this.sections.D(); c++)
		{
			a.Add(this.sections.T(c).GetName());
		}

		return a;
	}

	public ItemList<string> GetKeys(string a)
	{
		return this.FindKeys(a, null);
	}

	/// <summary>
	/// A null section name means the top section. Returns null when the section is absent, and an
	/// empty list when it exists but nothing matches.
	/// </summary>
	public ItemList<string> FindKeys(string a, string c)
	{
		if (a == null)
		{
			a = "";
		}

		a = a.ToLower();
		if (!this.sectionIndex.ContainsKey(a))
		{
			return null;
		}

		return this.sections.T(this.sectionIndex.D(a)).GetMatchingKeys(c);
	}

	/// <summary>
	/// Returns null both for an unknown section and for an unknown key, so callers cannot tell the
	/// two apart.
	/// </summary>
	public string GetValue(string a, string c)
	{
		if (a == null)
		{
			a = "";
		}

		a = a.ToLower();
		if (!this.sectionIndex.ContainsKey(a))
		{
			return null;
		}

		return this.sections.T(this.sectionIndex.D(a)).GetValue(c);
	}

	public static IniFile Load(string a)
	{
		return IniFile.LoadFromSource(null, a);
	}

	/// <summary>
	/// With no connection the name is opened as a local file; otherwise the connection supplies the
	/// byte source.
	/// </summary>
	public static IniFile LoadFromSource(ConnectionContext a, string c)
	{
		if (AttributeMatcher.IsNullOrEmpty(c))
		{
			throw new ProviderException("Filename must be set.");
		}

		ByteSource2 d = null;
		if (a == null)
		{
			try
			{
				d = new BufferedInputStream(new FileByteSource(c));
			}
			catch (FileNotFoundException e)
			{
				throw new ProviderException("Cannot open file: " + AttributeMatcher.GetMessage(e));
			}
		}
		else
		{
			d = AttributeMatcher.D(a, c);
		}

		return IniFile.ParseStream(d);
	}

	internal static IniFile ParseStream(ByteSource2 a)
	{
		if (a == null)
		{
			throw new ProviderException("InputStream is null.");
		}

		IniFile c = new IniFile();

		// Input is always decoded as UTF-8 and split on newline only, so a carriage return left at
		// a line end is removed by the per-line trim.
		string[] d = AttributeMatcher.Split(AttributeMatcher.De(AttributeMatcher.T(a), "utf-8"), false, "\n");
		// The section to put all the entries in. Starts by pointing to the default top section.
		IniSection e = c.sections.T(0);
		for (int f = 0; f < d.Length; f++)
		{
			string g = AttributeMatcher.Dc(d[f]);
			// A line counts as a header only when the trimmed text is wrapped in brackets; for
			// example "[Main]" opens section "Main", stored under "main".
			if (g.StartsWith("[") && g.EndsWith("]"))
			{
				string h = StringHelper.Substring(g, 1, g.Length - 1);
				e = new IniSection(h);
				// A repeated header overwrites the index entry, so lookups reach only the last
				// section with that name, while GetSectionNames still lists both.
				c.sectionIndex.MI(h.ToLower(), c.sections.D());
				c.sections.Add(e);
			}
			else
			{
				e.ParseLine(g);
			}
		}

		return c;
	}

	/// <summary>
	/// Removes one pair of matching outer quotes, then expands backslash escapes. Null yields an
	/// empty string. An unknown escape keeps its backslash, and a trailing lone backslash is kept
	/// too.
	/// </summary>
	public static string Unescape(string a)
	{
		TextBuffer c = new TextBuffer();
		if (a == null)
		{
			return c.ToString();
		}

		if (a.Length > 1 && (a.StartsWith("\"") && a.EndsWith("\"") || a.StartsWith("'") && a.EndsWith("'")))
		{
			a = StringHelper.Substring(a, 1, a.Length - 1);
		}

		for (int d = 0; d < a.Length; d++)
		{
			char e = a[d];
			if (e == '\\' && d < a.Length - 1)
			{
				char f = a[d + 1];
				switch (f)
				{
				case '"':
				case '#':
				case '\'':
				case ':':
				case ';':
				case '=':
				case '\\':
				{
					c.Append(f);
					d++;
					continue;
				}

				case 'b':
				{
					c.Append('\b');
					d++;
					continue;
				}

				case 'f':
				{
					c.Append('\f');
					d++;
					continue;
				}

				case 'n':
				{
					c.Append('\n');
					d++;
					continue;
				}

				case 'r':
				{
					c.Append('\r');
					d++;
					continue;
				}

				case 't':
				{
					c.Append('\t');
					d++;
					continue;
				}

				case '0':
				{
					c.Append((char)0);
					d++;
					continue;
				}

				default:
				{
					// A \x escape needs exactly four hex digits after it; for example "\x0041"
					// gives 'A'. With fewer digits the backslash is copied through literally.
					if (f == 'x' && d < a.Length - 5)
					{
						char g = a[d + 2];
						char h = a[d + 3];
						char i = a[d + 4];
						char j = a[d + 5];
						if (IniFile.IsHexDigit(g) && IniFile.IsHexDigit(h) && IniFile.IsHexDigit(i) && IniFile.IsHexDigit(j))
						{
							char k = (char)(((IniFile.HexValue(g) << 12) + (IniFile.HexValue(h) << 8) + (IniFile.HexValue(i) << 4) + IniFile.HexValue(j)));
							c.Append(k);
							d += 5;
							continue;
						}
					}

					break;
				}
				}
			}

			c.Append(e);
		}

		return c.ToString();
	}

	private static bool IsHexDigit(char a)
	{
		return (a >= '0' && a <= '9') || (a >= 'A' && a <= 'F') || (a >= 'a' && a <= 'f');
	}

	/// <summary>
	/// Maps '0'-'9', 'A'-'F' and 'a'-'f' to 0-15; valid only after IsHexDigit. For example 'c'
	/// gives 99-48=51, minus 32 gives 19, minus 7 gives 12.
	/// </summary>
	private static int HexValue(char a)
	{
		int c = a - '0';
		if (a >= 'a' && a <= 'f')
		{
			c -= 'a' - 'A';
		}

		if (c > 9)
		{
			c -= 7;
		}

		return c;
	}
}
}
