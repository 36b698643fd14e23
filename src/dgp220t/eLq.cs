using System.Collections;

namespace dgp220t
{
	/// <summary>
	/// Enumerator over the keys of a map; tv moves on, tP gives the current key.
	/// </summary>
	internal sealed class eLq
	{
		private readonly IEnumerator keys;

		public eLq(ICollection keys)
		{
			this.keys = new ArrayList(keys).GetEnumerator();
		}

		public bool tv()
		{
			return keys.MoveNext();
		}

		public object tP()
		{
			return keys.Current;
		}
	}
}
