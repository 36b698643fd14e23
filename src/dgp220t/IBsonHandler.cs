namespace dgp220t
{
	/// <summary>
	/// Events of a BSON reader: MG opens an element (a null name opens a top-level document), one
	/// value event follows for a scalar, and DM closes the element.
	/// </summary>
	internal interface IBsonHandler
	{
		void MG(string name, int type);

		void MS(int type, string name);

		void DM(string name);

		void Dl(string value);

		void Di(long value);

		void DN(int value);

		void Db(decimal? value);

		void DP(double? value);

		void Dv(bool value);
	}
}
