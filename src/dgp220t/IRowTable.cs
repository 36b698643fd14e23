namespace dgp220t
{
	/// <summary>
	/// Row table filled by reply parsers.
	/// </summary>
	internal interface IRowTable
	{
		int RowCount();

		object[] GetRow(int index);

		void AddRow(object[] row);

		void Clear();
	}
}
