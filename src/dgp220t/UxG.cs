namespace dgp220t
{
	/// <summary>
	/// Takes the bytes a transport receives.
	/// </summary>
	internal interface UxG
	{
		bool hN(byte[] buffer, int offset, int length);
	}
}
