namespace SharePointConnector {
	/// <summary>
	/// Base class for per-row transforms; keepsRows stops later transforms from running on a row,
	/// and emitsRows suppresses the default output.
	/// </summary>
	internal abstract class RowTransformBase : TransformBase {
		private bool keepsRows;
		private bool emitsRows;
		public abstract void ProcessRow(JsonNodeBuilder row);
		public RowTransformBase() : this(false, false) {
		}
		public RowTransformBase(bool keepsRows, bool emitsRows) {
			this.keepsRows = keepsRows;
			this.emitsRows = emitsRows;
		}
		public virtual void Finish(ConnectionContext context) {
		}
		/// <summary>
		/// Sets up the table to start iterating over the original result set.
		/// </summary>
		public virtual void Initialize(ConnectionContext context) {
		}
		/// <summary>
		/// Records information about a row when it is iterated over in the original result set. The row iteration
		/// is forward only.
		/// </summary>
		public virtual void CountRow(JsonNodeBuilder row) {
		}
		public virtual bool ShouldContinue() {
			return true;
		}
		public virtual bool KeepsRows() {
			return this.keepsRows;
		}
		public virtual bool EmitsRow() {
			return emitsRows;
		}
	}
}
