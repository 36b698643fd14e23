namespace dgp220t
{
	/// <summary>
	/// Catalog of connection settings, given as a flat list of fields per setting.
	/// </summary>
	internal interface WU
	{
		string[] Fc();
	}
}
