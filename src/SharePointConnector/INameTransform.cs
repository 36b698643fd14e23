using System;

namespace SharePointConnector
{
	/// <summary>
	/// Rewrites a column name before the row sink adds it to the column map.
	/// </summary>
	internal interface INameTransform
	{
		string C(string name);
	}
}
