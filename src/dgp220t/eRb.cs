namespace dgp220t
{
	/// <summary>
	/// Byte input: s fills the buffer and gives the count read, -1 at the end.
	/// </summary>
	internal interface eRb
	{
		int s(byte[] buffer);
	}
}
