using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>
	/// The fields of one list item in the order they were read: name and value by index.
	/// </summary>
	internal class FieldMap
	{
		private readonly List<string> names = new List<string>();
		private readonly List<string> values = new List<string>();

		/// <summary>Removes every field.</summary>
		public void b()
		{
			names.Clear();
			values.Clear();
		}

		/// <summary>Adds a field, or replaces the value of one already there.</summary>
		public void q(string name, string value)
		{
			int index = names.IndexOf(name);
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

		/// <summary>Number of fields.</summary>
		public int m()
		{
			return names.Count;
		}

		/// <summary>Name of a field; "" past the end.</summary>
		public string s(int index)
		{
			return index >= 0 && index < names.Count ? names[index] : "";
		}

		/// <summary>Value of a field; "" past the end.</summary>
		public string K(int index)
		{
			return index >= 0 && index < values.Count ? values[index] : "";
		}
	}
}
