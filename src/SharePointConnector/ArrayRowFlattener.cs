/*
 * Turns the first row that reaches it into a column map and then hands that same map to every row
 * through jlA. ProcessRow builds columnMap from the first row, and AddColumn keeps the names
 * unique with the help of nameCounts. For that first row, EmitsRow and KeepsRows both hold, so the
 * dispatcher neither pushes it nor passes it on. ShouldContinue ties all of this to the "header"
 * setting read in Initialize.
 */
namespace SharePointConnector {
	internal class ArrayRowFlattener : RowTransformBase {
		protected internal bool padRows;
		private bool headerRow;
		private bool pushDummy;
		private bool isHeader;
		private PropertyDictionary columnMap;
		private PropertyDictionary nameCounts;
		private bool respectCase;
		public override void Initialize(ConnectionContext context) {
			headerRow = AttributeMatcher.gS(context.zH("header"), false);
			pushDummy = AttributeMatcher.gS(context.zH("transform:pushdummy"), false);
			columnMap = new PropertyDictionary();
			nameCounts = new PropertyDictionary();
			this.padRows = false;
			respectCase = AttributeMatcher.gS(context.zH("transform:respectcase"), false);
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			// An empty columnMap marks the first row. "rows@next" takes position 0, so real
			// columns start at 1.
			if (columnMap.D() == 0) {
				isHeader = true;
				int index = 0;
				columnMap.J("rows@next", (object)index++);
				object value;
				foreach (object item in row.Rt()) {
					value = item;
					if (value != null && value is string) {
						value = AttributeMatcher.yK(AttributeMatcher.yc((string)value));
					}
					if (value == null || value is string && ((string)value).Length == 0) {
						// GetEmptyKey returns "" here, so a second empty cell becomes "1" through
						// AddColumn's suffixing.
						this.AddColumn(GetEmptyKey(index), index++);
					} else {
						// A MessageList cell adds each of its names as a separate column, at
						// consecutive positions.
						if (value is MessageList) {
							foreach (object name in (MessageList)value) {
								this.AddColumn((string)name, index++);
							}
							continue;
						}
						this.AddColumn((string)value, index++);
					}
				}
			} else {
				isHeader = false;
				// Any row after the header cancels the placeholder row that Finish would push.
				pushDummy = false;
			}
			if (columnMap.D() < row.Rt().Count && this.padRows) {
				for (int i = columnMap.D(); i < row.Rt().Count; i++) {
					this.AddColumn(GetDummyName(i), i);
				}
			}
			row.jlA(columnMap);
		}
		protected internal virtual string GetDummyName(int index) {
			return null;
		}
		/// <summary>
		/// Duplicates are found case-insensitively, even when respectCase keeps the stored case.
		/// Example with respectCase off and columns at 1 to 3: "Name", "name" and "NAME" become
		/// name=1, name1=2 and name2=3, because the count for "name" rises from 1 to 3.
		/// </summary>
		private void AddColumn(string name, int index) {
			if (!respectCase) {
				name = name.ToLower();
			}
			if (nameCounts.ContainsKey((object)name.ToLower())) {
				int count = (int)nameCounts.G(name.ToLower());
				string uniqueName = MakeUniqueName(name, count);
				columnMap.J(uniqueName, (object)index);
				nameCounts.J(name.ToLower(), (object)(count + 1));
				nameCounts.J(uniqueName.ToLower(), (object)(count + 1));
				return;
			}
			columnMap.J(name, (object)index);
			nameCounts.J(name.ToLower(), (object)1);
		}
		private string MakeUniqueName(string name, int count) {
			return string.Concat((object)name, (object)count);
		}
		protected internal virtual string GetEmptyKey(int index) {
			return "";
		}
		public override bool ShouldContinue() {
			return headerRow;
		}
		public override bool EmitsRow() {
			return isHeader;
		}
		public override bool KeepsRows() {
			return isHeader;
		}
		public override void Finish(ConnectionContext context) {
			// pushDummy survives only if no row after the header reached ProcessRow. The list then
			// holds one "a" for each columnMap entry, rows@next included.
			if (pushDummy) {
				MessageList dummy = new MessageList();
				for (int i = 0; i < columnMap.Count; i++) {
					dummy.Add((object)"a");
				}
				context.Ru().jlN(dummy);
			}
		}
		public ArrayRowFlattener() {
		}
	}
}
