namespace rxo220k
{
	/// <summary>
	/// An entry within a jar archive.
	/// </summary>
	internal sealed class IWJ : IWR
	{
		/// <summary>
		/// Creates a new jar entry.
		/// </summary>
		public IWJ()
		{
		}
	}
}
