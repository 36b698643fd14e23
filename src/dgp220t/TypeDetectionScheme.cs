namespace dgp220t
{
	/// <summary>
	/// Whether a column's type is taken from one sampled value or from several.
	/// </summary>
	internal enum TypeDetectionScheme
	{
		SINGLE,
		MULTIPLE
	}
}
