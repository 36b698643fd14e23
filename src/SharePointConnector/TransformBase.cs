namespace SharePointConnector
{
	/// <summary>
	/// A row transform an OperationDispatcher runs: Initialize before routing, then for each row
	/// CountRow, and ProcessRow while ShouldContinue holds; EmitsRow/KeepsRows steer the chain; Finish after.
	/// </summary>
	internal interface TransformBase
	{
		void Initialize(ConnectionContext context);

		void Finish(ConnectionContext context);

		void CountRow(JsonNodeBuilder row);

		bool ShouldContinue();

		void ProcessRow(JsonNodeBuilder row);

		bool EmitsRow();

		bool KeepsRows();
	}
}
