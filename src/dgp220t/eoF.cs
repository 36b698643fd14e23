namespace dgp220t
{
	/// <summary>
	/// Receives the errors met while a document is written.
	/// </summary>
	internal interface eoF
	{
		void Mc(int code, string message);
	}
}
