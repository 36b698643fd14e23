/*
 * Runs one command and passes each row it returns through a chain of row transforms chosen for the
 * current operation. Execute loads the transforms and initializes each one. It then routes the
 * request to handler through context.ExecuteCommand, with itself as the IConnectionCommand, and
 * finally calls Finish on each transform in list order. ReceiveRow applies the chain to each row
 * and decides whether the row is pushed.
 */
namespace SharePointConnector {
	internal partial class OperationDispatcher : ICommand, IConnectionCommand {
		protected internal ConnectionContext context;
		private QueryKind operation;
		private ICommand handler;
		private bool copyToOutput;
		private ValueMap<int, System.Type> transformTypes = new ValueMap<int, System.Type>();
		private ValueMap<int, QueryKind> transformOperations = new ValueMap<int, QueryKind>();
		private ItemList<int> transformIds = new ItemList<int>();
		private ItemList<TransformBase> transforms = new ItemList<TransformBase>();
		public OperationDispatcher() {
		}
		public virtual void Execute(ConnectionContext actionContext) {
			context = actionContext;
			this.LoadTransforms();
			using (ItemEnumerator<TransformBase> enumerator = this.transforms.v()) {
				while (enumerator.MoveNext()) {
					enumerator.Current.Initialize(context);
				}
			}
			RouteRequest();
			using (ItemEnumerator<TransformBase> enumerator = this.transforms.v()) {
				while (enumerator.MoveNext()) {
					enumerator.Current.Finish(actionContext);
				}
			}
		}
		/// <summary>
		/// handler must be set before Execute runs; with none set, this throws.
		/// </summary>
		public virtual void RouteRequest() {
			if (handler == null) {
				throw ErrorMessages.CreateFormattedError("You must override this method.", System.Array.Empty<object>());
			}
			context.ExecuteCommand(handler, context.GetInput(), (IConnectionCommand)this);
		}
		/// <summary>
		/// Every transform counts the row, but only those whose ShouldContinue holds process it. A
		/// transform that emits marks the row as consumed, and one that keeps rows stops the chain.
		/// Example: EmptyRowsFilter emits and keeps an empty row, so later transforms never see it
		/// and nothing is pushed.
		/// </summary>
		public void ReceiveRow(JsonNodeBuilder row) {
			bool emitted = false;
			using (ItemEnumerator<TransformBase> enumerator = this.transforms.v()) {
				while (enumerator.MoveNext()) {
					TransformBase transform = enumerator.Current;
					transform.CountRow(row);
					if (transform.ShouldContinue()) {
						transform.ProcessRow(row);
						if (transform.EmitsRow()) {
							emitted = true;
						}
						if (transform.KeepsRows()) {
							break;
						}
					}
				}
			}
			if (!emitted) {
				if (copyToOutput) {
					ConnectionHelper.CopyRecord(row, context.GetOutput());
				}
				context.PushRecord();
			}
		}
		public void LoadTransforms() {
			// An operation that is already set is kept; otherwise the "_op" input decides it.
			if (operation == QueryKind.None) {
				ParseOperation(context.GetInput().jlu("_op"));
			}
			foreach (int id in transformIds) {
				// A transform type is added only once, even if several ids map to it. Select
				// transforms are skipped while the query is passed through.
				if (transformOperations.D(id).Equals((object)operation) && this.IsAllowed(operation)) {
					object[] existing = this.transforms.f();
					if (!ConnectionHelper.ContainsType(existing, transformTypes.D(id))) {
						this.transforms.Add((TransformBase)ConnectionHelper.CreateInstance(transformTypes.D(id)));
					}
				}
			}
			copyToOutput = AttributeMatcher.ToBoolean(context.GetInput("copyitemtooutputitem"), false);
		}
		private bool IsAllowed(QueryKind kind) {
			return !kind.Equals((object)QueryKind.Select) || !DataTypeConverter.IsQueryPassthrough(context);
		}
		/// <summary>
		/// Determines the type of query that is being executed.
		/// </summary>
		public void ParseOperation(string op) {
			// The checks run in this order and the first match wins. An op that is unmatched or
			// missing leaves operation as None.
			if (AttributeMatcher.Ia(op, "select", true)) {
				operation = QueryKind.Select;
				return;
			}
			if (AttributeMatcher.Ia(op, "insert", true)) {
				operation = QueryKind.Insert;
				return;
			}
			if (AttributeMatcher.Ia(op, "update", true)) {
				operation = QueryKind.Update;
				return;
			}
			if (AttributeMatcher.Ia(op, "listviews", true)) {
				operation = QueryKind.ListViews;
				return;
			}
			if (AttributeMatcher.Ia(op, "listtables", true)) {
				operation = QueryKind.ListTables;
				return;
			}
			if (AttributeMatcher.Ia(op, "listcolumns", true)) {
				operation = QueryKind.ListColumns;
				return;
			}
			operation = QueryKind.None;
		}
		public string GetRequestSuffix() {
			return "";
		}
	}
}
