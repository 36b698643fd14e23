namespace dgp220t
{
	/// <summary>
	/// Row table filled by reply parsers.
	/// </summary>
	internal interface UtW
	{
		int Do();

		object[] Du(int index);

		void Dr(object[] row);

		void Dx();
	}
}
