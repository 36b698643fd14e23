using System;
using System.Collections.Generic;

namespace App.Licensing
{
	/// <summary>
	/// The connection properties a session is given: names ignore case.
	/// </summary>
	internal sealed class ConnProps : Dictionary<string, object>
	{
		/// <summary>
		/// Whether DateTime parameters are sent as UTC.
		/// </summary>
		public bool useJavaCalendar = false;

		public ConnProps() : base(StringComparer.OrdinalIgnoreCase) {
		}

		public void put(string name, object value) {
			this[name] = value;
		}
	}
}
