namespace dgp220t
{
	/// <summary>
	/// The connection a reply receiver waits on; DS tells whether it is still open.
	/// </summary>
	internal interface UkU
	{
		bool DS();
	}
}
