using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// A connection whose Other property carries extra transport settings (mC.mw).
	/// </summary>
	internal interface Yp : IDataConnection
	{
	}
}
