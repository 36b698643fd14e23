using EvdeFen.Sql;

namespace SharePointConnector {
	/// <summary>
	/// This metatable identifies columns of a data set based on a specified scheme. Column names are identified from
	/// the scheme and then data type information is discovered. The spreadsheet is typically iterated over to discover
	/// schema.
	/// </summary>
	internal class ColumnSchemaProvider : RowTransformBase {
		private bool orderByOrdinal;
		private ColumnTypeRegistry typeRegistry;
		private ValueMap<int, string> ordinalNames;
		private int rowScanDepth;
		private int rowCount;
		private string tableName;
		private string primaryKey;
		private bool useSimpleNames;
		private string detectionScheme;
		private ValueMap<string, int> nameOrdinals;
		private ItemList<string> usedNames = new ItemList<string>();
		public ColumnSchemaProvider() : base(false, true) {
		}
		/// <summary>
		/// Sets up the table to start iterating over the original result set.
		/// </summary>
		public override void Initialize(ConnectionContext context) {
			DetectionOptions options = new DetectionOptions();
			options.AllowPercent = AttributeMatcher.gS(context.zH("PercentageToDecimal"), false);
			string culture = context.zH("culture");
			if (!AttributeMatcher.DT(culture)) {
				options.CultureName = culture;
			}
			string dateFormats = ((IDataConnection)context.zR("connection")).GetConnectionProperty("PreferredDateFormats");
			if (!AttributeMatcher.DT(dateFormats)) {
				options.DateTimeFormats = AttributeMatcher.Dg(dateFormats, true);
			}
			typeRegistry = new ColumnTypeRegistry(options);
			// RowScanDepth defaults to 100, and -1 means every row is scanned.
			rowScanDepth = AttributeMatcher.go(context.zH("RowScanDepth"), 100);
			this.rowCount = 0;
			tableName = context.zH("TableName");
			useSimpleNames = AttributeMatcher.gS(context.zH("UseSimpleNames"), false);
			this.primaryKey = AttributeMatcher.gB(context.zH("PrimaryKey"), "");
			detectionScheme = context.zH("TypeDetectionScheme");
			ordinalNames = new ValueMap<int, string>();
			nameOrdinals = new ValueMap<string, int>();
		}
		/// <summary>
		/// Records information about a row when it is iterated over in the original result set. The row iteration
		/// is forward only.
		/// </summary>
		public override void CountRow(JsonNodeBuilder row) {
			this.rowCount++;
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			foreach (string name in row.RN()) {
				// Only columns that have an ordinal in the row's column map and a non-empty name
				// take part in detection.
				if (row.Rc().ContainsKey((object)name) && !AttributeMatcher.DT(name)) {
					int ordinal = (int)row.Rc()[(object)name];
					nameOrdinals.MI(name, ordinal);
					ordinalNames.MI(ordinal, name);
					typeRegistry.DetectType(name, row.jlu(name));
				}
			}
		}
		public override bool ShouldContinue() {
			// The count includes the current row, so rowScanDepth+1 rows are sampled.
			return this.rowCount <= rowScanDepth || rowScanDepth == -1;
		}
		/// <summary>
		/// Writes the column schema based on all information that has been iterated thus far. This method
		/// is typically called once all rows have been iterated over.
		/// </summary>
		public override void Finish(ConnectionContext context) {
			// The last row, which may have been left out during the scan, is sampled here before
			// the columns are written.
			if (context.Ru().Rt().Count > 0) {
				ProcessRow(context.Ru());
			}
			// The primary key is always written first with ordinal 1, as a string if it was never
			// seen.
			if (!AttributeMatcher.DT(this.primaryKey)) {
				TypeDetector detector = typeRegistry.GetDetectors().D(this.primaryKey);
				if (detector == null) {
					detector = new TypeDetector(this.primaryKey);
					detector.SetTypeName("string");
				}
				WriteColumn(context, detector, 1);
			}
			if (orderByOrdinal) {
				for (int i = 0; i < ordinalNames.h(); i++) {
					string name = ordinalNames.D(i);
					// rows@next and the key are skipped because they are not data columns or have
					// already been written.
					if (!AttributeMatcher.gh(name, "rows@next") && !AttributeMatcher.gh(name, this.primaryKey) && name != null) {
						WriteColumn(context, typeRegistry.GetDetectors().D(name), i);
					}
				}
				return;
			}
			foreach (string name in AttributeMatcher.ye(typeRegistry.GetNames().f())) {
				if (!AttributeMatcher.gh(name, "rows@next") && !AttributeMatcher.gh(name, this.primaryKey)) {
					WriteColumn(context, typeRegistry.GetDetectors().D(name), nameOrdinals.D(name));
				}
			}
		}
		private void WriteColumn(ConnectionContext context, TypeDetector detector, int ordinal) {
			WriteColumn(context, detector, ordinal, true);
		}
		protected internal virtual void WriteColumn(ConnectionContext context, TypeDetector detector, int ordinal, bool emit) {
			context.Ru().jlF(null);
			// The "none" scheme turns off detection and makes every column a string.
			string typeName = AttributeMatcher.gh(detectionScheme, "none") ? "string" : detector.GetTypeName();
			// Simple names are made unique against usedNames across all the columns written.
			string columnName = useSimpleNames ? AttributeMatcher.a(this.usedNames, AttributeMatcher.DK(detector.GetName()), true) : detector.GetName();
			if (AttributeMatcher.gh(columnName, this.primaryKey)) {
				context.cO("ColumnName", columnName);
				ordinal = 1;
				context.cO("IsKey", "true");
			} else {
				context.cO("IsKey", "false");
			}
			// The key column's ordinal is forced to 1 whatever ordinal was passed in.
			context.cO("Ordinal", string.Concat((object)ordinal));
			context.cO("other:Ordinal", string.Concat((object)ordinal));
			context.cO("ColumnName", columnName);
			context.cO("TableName", tableName);
			context.cO("other:internalname", detector.GetName());
			// Unknown types fall back to string, and currency becomes decimal with an iscurrency
			// flag that CurrencyFormatter reads.
			if (StringHelper.o(typeName, "unknown")) {
				typeName = "string";
			} else if (StringHelper.o(typeName, "currency")) {
				typeName = "decimal";
				context.cO("other:iscurrency", "true");
			}
			context.cO("DataTypeName", typeName);
			context.cO("IsReadOnly", "false");
			context.cO("Description", "autogenerated.");
			if (emit) {
				context.RF();
			}
		}
	}
}
