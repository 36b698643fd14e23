/*
 * Keeps one INI section's lines in their original order as entries tagged property, comment or
 * blank. Property keys are indexed by lower-cased name for case-insensitive lookup. ParseLine
 * classifies and splits each line, and GetValue and GetMatchingKeys read the entries back.
 */
namespace SharePointConnector { using System;

/// <summary>A Section stored in IniParser.</summary>
internal sealed class IniSection
{
	private string name;
	/// <summary>A lookup for the section's entries' names. The values are the indexes of the names in the matched list.</summary>
	private ValueMap<string, int> keyIndex = new ValueMap<string, int>();
	private ItemList<IniEntry> entries = new ItemList<IniEntry>();

	public IniSection(string a)
	{
		this.name = a;
	}

	public string GetName()
	{
		return this.name;
	}

	public ItemList<string> GetMatchingKeys(string a)
	{
		ItemList<string> b = new ItemList<string>();
		for (int c = 0; c < this.entries.D(); c++)
		{
			IniEntry d = this.entries.T(c);
			if (d.Kind == 0)
			{
				// A null, empty or '*' pattern returns every property key; otherwise both the key
				// and the pattern are lower-cased before matching, so the match ignores case.
				if (AttributeMatcher.IsNullOrEmpty(a) || a.Equals("*") || GlobMatcher.MatchesPattern(d.Key.ToLower(), a.ToLower()))
				{
					b.Add(d.Key);
				}
			}
		}

		return b;
	}

	public string GetValue(string a)
	{
		if (a == null)
		{
			a = "";
		}

		a = a.ToLower();
		if (!this.keyIndex.ContainsKey(a))
		{
			return null;
		}

		return this.entries.T(this.keyIndex.D(a)).Value;
	}

	public void ParseLine(string a)
	{
		a = AttributeMatcher.Dc(a);
		IniEntry b = new IniEntry();
		if (AttributeMatcher.IsNullOrEmpty(a))
		{
			b.Kind = 2;
			b.Value = a;
		}
		else if (a.StartsWith(";") || a.StartsWith("#"))
		{
			b.Kind = 1;
			b.Value = a;
		}
		else
		{
			b.Kind = 0;
			bool c = a.StartsWith("\"") || a.StartsWith("'");
			char d = a[0];
			// For a quoted key the scan starts after the opening quote, and '=' or ':' inside the
			// quotes stays part of the key. A backslash skips the next char, so an escaped
			// separator is kept too.
			int e = c ? 1 : 0;
			for (; e < a.Length; e++)
			{
				char f = a[e];
				if (f == '\\' && e < a.Length - 1)
				{
					e++;
				}
				else if (c && f == d)
				{
					c = false;
				}
				else if (!c && (f == '=' || f == ':'))
				{
					break;
				}
			}

			b.Key = IniFile.Unescape(AttributeMatcher.Dc(StringHelper.Substring(a, 0, e)));
			// A line with no separator ends the scan at its length, so Value stays null; for
			// example, 'flag' gives key 'flag' and no value.
			if (e < a.Length)
			{
				b.Value = IniFile.Unescape(AttributeMatcher.Dc(StringHelper.Substring(a, e + 1)));
			}

			this.keyIndex.MI(b.Key.ToLower(), this.entries.D());
		}

		this.entries.Add(b);
	}
}

/// <summary>An entry in the section.</summary>
internal sealed class IniEntry
{
	/// <summary>0 - property; 1 - comment; 2 - blank</summary>
	public int Kind;
	public string Value;
	public string Key;
}
}
