namespace dgp220t
{
	/// <summary>
	/// Takes each packet a transport receives, whole.
	/// </summary>
	internal interface Ubo
	{
		void c(byte[] packet);
	}
}
