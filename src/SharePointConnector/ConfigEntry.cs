/*
 * Parses one "name[index]=value" setting line into a name, an optional index text and a value,
 * with typed readers for the value. Text without '=' becomes a flag that holds only a name. A
 * quoted value loses its quotes and can have backslash escapes resolved. For example, Size[2] =
 * "a\tb" with escapes resolved gives name Size, index 2 and the value a, tab, b.
 */
using System;

namespace SharePointConnector
{
	class ConfigEntry
	{
		public ConfigEntry(System.String text) : this(text, false)
		{
		}

		/// <summary> The caller may want the value to be parsed for tab, newlines
		/// and escaped quotes
		/// </summary>
		public ConfigEntry(System.String text, bool resolve_escapes)
		{
			if (text == null || text.Length == 0)
				return ;

			int i = text.IndexOf("=");
			if (i == - 1)
			{
				name_only = true;
				_name = text.Trim();
			}
			else
			{
				_name = StringHelper.Substring(text, 0, i).Trim();
				if (i < text.Length - 1)
					_value = StringHelper.Substring(text, i + 1).Trim();


				// Make sure we remove extra quotes or we don't get proper
				// values from EXCEL

				if (_value.StartsWith("\""))
				{
					int n = _value.Length;
					// n drops by one when the value also ends in a quote, so the closing quote is
					// not kept.
					if (_value[n - 1] == '\"')
						n -= 1;
					_value = StringHelper.Substring(_value, 1, n);

					if (resolve_escapes)
					{
						TextBuffer sb = new TextBuffer();
						for (int k = 0; k < _value.Length; k++)
						{
							// A backslash takes the next character: r, n and t become CR, LF and
							// tab, and anything else, such as a quote, is kept literally.
							if (_value[k] == '\\' && k + 1 < _value.Length)
							{
								k++;
								if (_value[k] == 'r')
									sb.Append('\r');
								else if (_value[k] == 'n')
									sb.Append('\n');
								else if (_value[k] == 't')
									sb.Append('\t');
								else
									sb.Append(_value[k]);
							}
							else
							{
								sb.Append(_value[k]);
							}
						}
						_value = sb.ToString();
					}
				}
			}

			i = _name.IndexOf("[");
			if (i != - 1)
			{
				// A missing ']' runs the index text to the end of the name, so "Item[3" gives name
				// Item and index text 3.
				int j = _name.IndexOf("]", i);
				if (j < 0)
					j = _name.Length;

				if (j != i)
				{
					_idx = StringHelper.Substring(_name, i + 1, j).Trim();
				}
				_name = StringHelper.Substring(_name, 0, i) + (j == _name.Length?"":StringHelper.Substring(_name, j + 1));
			}
		}

		virtual public int GetIndex()
		{
			// Parses the index text on the first call and caches it; empty or non-numeric text
			// leaves idx at -1 and is parsed again on every call.
			if (idx < 0)
			{
				try
				{
					idx = (System.Int32.Parse(_idx));
				}
				catch (System.Exception)
				{
					//ignored
				}
			}
			return idx;
		}
		virtual public bool IsFlag()
		{
			return name_only;
		}
		virtual public bool MatchesKey(System.String key)
		{
			return AttributeMatcher.EqualsIgnoreCase(_name, key);
		}
		virtual public System.String GetText()
		{
			return _value;
		}
		virtual public System.String GetRaw()
		{
			return _value;
		}
		
		virtual public bool AsBool()
		{
		    string l = _value.ToLower().Trim();
			// Matching ignores case and surrounding spaces, so " YES " is true; any other text
			// throws EngineException code 202.
			if (l.Equals("1") || l.Equals("yes") || l.Equals("true"))
				return true;

			if (l.Equals("0") || l.Equals("no") || l.Equals("false"))
				return false;

			throw new EngineException(202, "Error parsing boolean value \"" + _name + "\": [" + _value + "]");
		}
		
		virtual public int AsInt()
		{
		    string l = _value.ToLower().Trim();
			try
			{
				// A 0x prefix is stripped and the rest is passed to AttributeMatcher.yg; other
				// text must parse as a decimal Int32, and any failure becomes EngineException 202.
				if (l.StartsWith("0x"))
					return (int)AttributeMatcher.yg(StringHelper.Substring(l, 2));
				else
					return System.Int32.Parse(l);
			}
			catch (System.Exception)
			{
				throw new EngineException(202, "Error parsing integer value \"" + _name + "\": [" + _value + "]");
			}
		}

		private System.String _name = "";
		private System.String _value = "";
		private bool name_only = false;
		private int idx = - 1;
		private System.String _idx = "";
	}
}
