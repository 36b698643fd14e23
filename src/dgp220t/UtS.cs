namespace dgp220t
{
	/// <summary>
	/// Source of sampled documents: Da steps to the next one, Dr gives it.
	/// </summary>
	internal interface UtS
	{
		bool Da();

		BsonNode Dr();
	}
}
