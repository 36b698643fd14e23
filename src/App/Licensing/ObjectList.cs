using System.Collections.Generic;

namespace App.Licensing
{
	/// <summary>
	/// Behaves exactly as List&lt;T&gt;; only the type name differs.
	/// </summary>
	internal class ObjectList<T> : List<T>
	{
		public ObjectList() {
		}
	}
}
