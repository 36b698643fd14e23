using System;

namespace SharePointConnector
{
	/// <summary>
	/// Receives the fields of parsed rows: each field through AddField, then EndRow once the row is complete.
	/// </summary>
	internal interface RowSinkBase
	{
		void AddField(string value);

		void EndRow();
	}
}
