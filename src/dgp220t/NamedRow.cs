using System;
using System.Collections;

namespace dgp220t
{
	/// <summary>
	/// One row of named text values, kept in the order they were set; names match in any case.
	/// </summary>
	internal sealed class NamedRow
	{
		private readonly ArrayList names = new ArrayList();

		private readonly ArrayList values = new ArrayList();

		public void Set(string name, string value)
		{
			int index = IndexOf(name);
			if (index < 0)
			{
				names.Add(name);
				values.Add(value);
			}
			else
			{
				values[index] = value;
			}
		}

		public string Get(string name)
		{
			int index = IndexOf(name);
			return index < 0 ? null : (string)values[index];
		}

		/// <summary>
		/// The values in the order their names were first set.
		/// </summary>
		public ArrayList ty()
		{
			return values;
		}

		/// <summary>
		/// Lower-case name to position of its value in ty().
		/// </summary>
		public Hashtable vZ()
		{
			Hashtable positions = new Hashtable();
			for (int i = 0; i < names.Count; i++)
			{
				positions[((string)names[i]).ToLowerInvariant()] = i;
			}
			return positions;
		}

		private int IndexOf(string name)
		{
			for (int i = 0; i < names.Count; i++)
			{
				if (string.Equals((string)names[i], name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}
	}
}
