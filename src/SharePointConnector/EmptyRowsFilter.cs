/*
 * Consumes each row that has no names unless showemptyrows is on. For such a row, ShouldContinue
 * and EmitsRow both hold, and the base is built with keepsRows set, so the dispatcher stops here
 * and pushes nothing.
 */
namespace SharePointConnector {
	internal class EmptyRowsFilter : RowTransformBase {
		protected internal bool rowsEmpty;
		protected internal bool showEmptyRows;
		public EmptyRowsFilter() : base(true, true) {
		}
		public override void Initialize(ConnectionContext context) {
			this.showEmptyRows = AttributeMatcher.ToBoolean(context.GetInput("showemptyrows"), false);
		}
		/// <summary>
		/// rowsEmpty is recomputed for every row, so it describes only the current one.
		/// </summary>
		public override void CountRow(JsonNodeBuilder row) {
			rowsEmpty = row.GetNames().Length == 0;
		}
		public override void ProcessRow(JsonNodeBuilder row) {
		}
		public override bool ShouldContinue() {
			return rowsEmpty && !this.showEmptyRows;
		}
		public override bool EmitsRow() {
			return ShouldContinue();
		}
	}
}
