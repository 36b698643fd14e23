namespace dgp220t
{
	/// <summary>
	/// Cursor over reply rows.
	/// </summary>
	internal interface IReplyCursor
	{
		bool DP();

		object Dx(int index);

		int Dv();

		void Dt();

		bool DD();

		bool Da(int size);

		bool DK();
	}
}
