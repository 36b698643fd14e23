/*
 * Translates a select statement into an aggregate command with a pipeline. Stages are numbered in
 * the order they are added: $match for WHERE, $group for DISTINCT or GROUP BY, $match for HAVING,
 * $sort, $project, $skip and $limit, each only when its input is present. The $group stage carries
 * selected column i as field g plus i, so HAVING criteria, sort keys and $project refer to those
 * names rather than source fields. matchStage tells MZ whether it is writing the WHERE match or
 * the HAVING match.
 */
namespace dgp220t {
	using System;
	using EvdeFen.Sql;
	internal sealed class ezp : ezY {
		// Fields

		private int matchStage;
		/// <summary>
		/// Finds selected columns named _id, so WriteProject can tell whether _id needs an entry of
		/// its own.
		/// </summary>
		private readonly ezp.ColumnNameMatcher<SqlColumn> idMatcher = new ezp.ColumnNameMatcher<SqlColumn>("_id");

		// Constructors


		public ezp (IDataConnection connection, EngineSettings statement, TextBuffer options) : base(connection, statement, options) {}

		// Methods

        protected internal override byte[] Di() {
			BsonWriter writer = new BsonWriter(this);
			writer.R();
			//$aggregate
			if (true == StringUtil.pv(O.cpv)) {
				WriteAggregate(writer);
			} else {
				WriteAggregate(writer);
				V(writer, O.cpv);
			}
			base.U(writer);
			writer.d();
			byte[] result = writer.ToArray();
			return result;
		}

        private void WriteMatch(BsonWriter writer, SqlExpression condition) {
			writer.BeginElement("$match", 3);
			base.R(writer, condition);
			writer.EndElement();
		}

        protected internal override void MZ(BsonWriter writer, SqlCriteria criteria) {
			SqlExpression left = criteria.GetLeft();
			if (left is SqlColumn) {
				// The WHERE match runs before $group, when documents still hold source fields, so
				// its criteria go to the base unchanged.
				if (2 == matchStage) {
					base.MZ(writer, criteria);
					return;
				}
				SqlColumn selected;
				// After $group only the g fields exist, so a column found in the select list is
				// renamed to g plus its index; a HAVING on the third selected column becomes a
				// criterion on g2.
				selected = CommandBuilderUtil.s (o, (SqlColumn)left);
				if (null != selected) {
					int index = o.IndexOf(selected);
					SqlColumn groupedColumn = new SqlGeneralColumn(String.Concat( "g",(object)index ));
					SqlColumnMeta meta;
					if(selected.GetMetadata() != null) {
						meta = selected.GetMetadata();
					} else {
						// Without metadata, a ColumnInfo is built from the data type of the
						// evaluated right side with a length of 2000.
						ColumnInfo info = new ColumnInfo(selected.GetColumnName(), criteria.GetRight().Evaluate().GetDataType(), 2000/*defaultstring length*/);
						meta = new SqlColumnMeta(info);
					}
					groupedColumn.SetMetadata(meta);
					SqlCriteria groupedCriteria = new SqlCriteria(groupedColumn, criteria.GetOperator(), criteria.GetRight());
					base.MZ (writer, groupedCriteria);
					return;
				}
			}

			// Left sides that are not columns, and columns not found in the select list, pass
			// through unchanged.
			base.MZ (writer, criteria);
		}

        private void WriteProject(BsonWriter writer, SqlCollection<SqlColumn> columns) {
			writer.BeginElement("$project", 3);
			SqlCollection<SqlColumn> idColumns = new SqlCollection<SqlColumn>();
			SqlUtilities.FetchElement (columns, idColumns, idMatcher);
			// When no selected column is named _id, an _id entry with a null source is written;
			// every other entry maps to $g plus the column index.
			if (idColumns.Size() == 0) {
				CommandBuilderUtil.f(writer, "_id", (String)null);
			}
			for (int i = 0; i < columns.Size(); i++) {
				SqlColumn column = columns.Get(i);
				if (column is SqlFormulaColumn) {
					SqlFormulaColumn formula = (SqlFormulaColumn)column;
					SqlExpression parameter = formula.GetParameters().Get(0);//"count", etc., only expecting one here

					// count_distinct is checked before plain count and always goes to H with the
					// column alias and $g plus index.
					if (true == StringUtil.wQ("count_distinct",formula.GetColumnName())) {
						//count distinct
						CommandBuilderUtil.H (writer, column.GetAlias(), String.Concat( "$g",(object)i ) );
						continue;
					}
					if ( true == StringUtil.wQ("count",formula.GetColumnName()) && !(parameter is SqlWildcardColumn)) {
						bool grouped = false;
						String parameterName = ((SqlColumn)parameter).GetColumnName();
						// Only general columns in K are compared with the count's parameter name;
						// other group items are ignored.
						foreach (SqlExpression groupItem in K) {
							if ( (groupItem is SqlGeneralColumn) == false) {
								continue;
							}
							SqlGeneralColumn groupColumn = (SqlGeneralColumn)groupItem;
							if (true == StringUtil.wQ(groupColumn.GetColumnName(), parameterName ) ) {
								grouped = true;
								break;
							}
						}
						// A count of a column that is not grouped is written with CommandBuilderUtil.H and the
						// false flag; a count of a grouped column falls through to a plain
						// mapping.
						if (!grouped) {
							//count of a column that is not in the group by
							CommandBuilderUtil.H (writer, false, column.GetAlias(), String.Concat( "$g",(object)i ) );
							continue;
						}
					}
				}
				// Aliased columns are projected under their alias; others under a name built from
				// their column path with "_", both mapped to $g plus the index.
				if (column.HasAlias()) {
					CommandBuilderUtil.f(writer, column.GetAlias(), String.Concat( "$g",(object)i));
				} else {
					FieldPathNode path = FieldPathNode.e (column.GetAlias(), column.GetColumnName(), ",", O.cpx [0]);
					CommandBuilderUtil.f(writer, FieldPathNode.B (path, "_"), String.Concat( "$g",(object)i));
				}
			}
			writer.EndElement();
		}

        private void WriteGroup(BsonWriter writer, SqlCollection<SqlExpression> groupBy) {
			writer.BeginElement("$group", 3);
			// With no grouping items, _id is opened with type 10 and closed with no value and no
			// keys.
			if (groupBy.Size() == 0) {
				writer.BeginElement("_id", 10);
				writer.EndElement();
			} else {
				writer.BeginElement("_id", 3);                          // _id
				ItemMap<String,FieldPathNode> keys = new ItemMap<String,FieldPathNode>();
				// Each general column in the list becomes one key of the _id document; other
				// expression kinds are skipped.
				for (int i = 0; i < groupBy.Size();

i++) {
					SqlExpression item = groupBy.Get(i);
					if ( (item is SqlGeneralColumn) == false) {
						continue;
					}
					SqlGeneralColumn groupColumn = (SqlGeneralColumn)item;

					SqlColumn column;
					// A grouping column that matches a selected column uses that column, and with
					// it its alias; otherwise the group column itself is used.
					column = CommandBuilderUtil.s(o, (SqlColumn)groupColumn);
					if(null == column) {
						column = groupColumn;
					}
						
					FieldPathNode path = FieldPathNode.e (column.GetColumnName(), column.GetColumnName(), ",", O.cpx[0]);
					String key;
					if (column.HasAlias()) {
						key = column.GetAlias();
						// An alias containing "." is rebuilt as a path and joined with "_", so the
						// key is one name without dots.
						if (key.IndexOf( @"." ) > -1) {
							FieldPathNode aliasPath = FieldPathNode.e (column.GetAlias(), column.GetAlias(), ",", O.cpx [0]);
							key = FieldPathNode.B (aliasPath, "_");
						}
					} else {
						key = FieldPathNode.B (path, "_");
					}
					// Duplicate keys are written once; this happens with DISTINCT, which adds a
					// selected column and the same GROUP BY column.
					if (keys.ContainsKey(key)) {
						continue;
					}
					keys.O (key, path);

					writer.BeginElement(key, 2);
					// Each key's value is "$" followed by the source column's path joined with
					// ".".
					writer.WriteValue((object)String.Concat( "$",FieldPathNode.B (path, @"." )));
					writer.EndElement();
				}
				writer.EndElement();
			}

			// Each selected column i gets an accumulator field g plus i; these are the names that
			// MZ, iw and WriteProject refer to.
			for (
				int i = 0; i < o.Size(); i++) {
				SqlColumn column = o.Get(i);
				String fieldName = String.Concat( "g",(object)i);

				if (column is SqlFormulaColumn) {
					SqlFormulaColumn formula = (SqlFormulaColumn)column;
					String accumulator = CommandBuilderUtil.Q (formula.GetColumnName());
					SqlExpression parameter = formula.GetParameters().Get(0);//"count", etc., only expecting one here
					// A formula whose first parameter is not a column gets no g field.
					if (!(parameter is SqlColumn)) {
						continue;
					}
					String source = String.Concat(@"$", ((SqlColumn)parameter).GetColumnName());
					// count(*) and the count of a grouped column both become $sum of 1; the count
					// of any other column falls through to the accumulator named by
					// CommandBuilderUtil.Q.
					if (true == StringUtil.wQ("count",formula.GetColumnName())) {
						if (parameter is SqlWildcardColumn) {
							CommandBuilderUtil.f(writer, fieldName, @"$sum", 16, "1");
							continue;
						}
						bool grouped = false;
						String parameterName = ((SqlColumn)parameter).GetColumnName();

						foreach (SqlExpression groupItem in K) {
							if ( (groupItem is SqlGeneralColumn) == false) {
								continue;
							}
							SqlGeneralColumn groupColumn = (SqlGeneralColumn)groupItem;
							if (true == StringUtil.wQ(groupColumn.GetColumnName(), parameterName)) {
								grouped = true;
								break;
							}
						}
						if (grouped) {
							CommandBuilderUtil.f(writer, fieldName, @"$sum", 16, "1");
							continue;
						}
					}
					CommandBuilderUtil.R (writer, fieldName, accumulator, source);
					continue;
				}
				// Plain columns keep the first value of each group through $first on their dotted
				// path.
				String first = @"$first";
				FieldPathNode columnPath = FieldPathNode.e (column.GetColumnName(), column.GetColumnName(), ",", O.cpx[0]);
				String firstSource = String.Concat(@"$", FieldPathNode.B (columnPath, @"."));

				CommandBuilderUtil.R (writer, fieldName, first, firstSource);
			}
			writer.EndElement();
		}

        private void WriteSort(BsonWriter writer, SqlCollection<SqlOrderSpec> orderBy) {
			writer.BeginElement("$sort", 3);
			iw(writer, orderBy);
			writer.EndElement();
		}

        /// <summary>
        /// The sort runs after $group, so a sort column found in the select list is renamed to g
        /// plus its index and others keep their resolved name; the cast expects every ORDER BY
        /// expression to be a column.
        /// </summary>
        protected internal override void iw (BsonWriter writer, SqlCollection<SqlOrderSpec> orderBy) {
			foreach (SqlOrderSpec order in orderBy) {
				SqlColumn selected = CommandBuilderUtil.s (o, (SqlColumn)order.GetExpr());
				String fieldName = order.GetResolvedColumnName();
				if (null != selected) {
					int index = o.IndexOf(selected);
					fieldName = String.Concat( "g",(object)index);
				}
				writer.BeginElement(fieldName, 16);
				if (order.GetOrder() == SortOrder.Asc) {
					writer.WriteValue((object)"1");
				} else {
					writer.WriteValue((object)"-1");
				}
				writer.EndElement();
			}
		}
        
		private void WriteSkip(BsonWriter writer, int offset) {
			writer.BeginElement("$skip", 16);
			// The offset is written as its decimal text, so 20 becomes "20".
			writer.WriteValue((object)String.Concat( (object)offset));
			writer.EndElement();
		}

        private void WriteLimit(BsonWriter writer, int limit) {
			writer.BeginElement("$limit", 16);
			writer.WriteValue((object)String.Concat( (object)limit));
			writer.EndElement();
		}

        private void WriteAggregate(BsonWriter writer) {
			writer.BeginElement("aggregate", 2);
			writer.WriteValue((object)base.p.GetName());
			writer.EndElement();
			writer.BeginElement("pipeline", 4);
			WritePipeline(writer);
			writer.EndElement();
			// The cursor element is added for server 3.5 and later: 3.4 skips it, while 3.6 and
			// 4.0 include it.
			if (O.ServerVersion.Major == 3 && O.ServerVersion.Minor >= 5 || O.ServerVersion.Major > 3) {
				writer.BeginElement("cursor", 3);
				writer.EndElement();
			}
			if (O.i) {
				writer.BeginElement("allowDiskUse", 8);
				writer.WriteValue((object)true);
				writer.EndElement();
			}
		}

        private void WritePipeline(BsonWriter writer) {
			// stageIndex starts at -1, so the first stage present is named "0"; a query with only
			// WHERE and ORDER BY produces stages "0" and "1".
			int stageIndex = -1;
			if (null != cof) {
				//WHERE
				matchStage = 2;
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteMatch(writer, cof);
				writer.EndElement();
			}
			// DISTINCT groups on every selected column plus any GROUP BY items; duplicate keys are
			// dropped in WriteGroup.
			if (true == u) {
				stageIndex++;
				SqlCollection<SqlExpression> items = new SqlCollection<SqlExpression>();
				foreach (SqlColumn column in o) {
					items.Add(column);
				}
				if (null != K) {
					foreach (SqlExpression groupItem in K) {
						items.Add(groupItem);
					}
				}

				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteGroup (writer, items);
				writer.EndElement();
			} else if (null != K) {
				//GROUP BY
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteGroup (writer, K);
				writer.EndElement();
			}
			if (null != M) {
				//HAVING
				matchStage = 1;
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteMatch(writer, M);
				writer.EndElement();
			}
			if (null != g && g.Size () > 0) {
				//ORDER BY
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteSort(writer, g);
				writer.EndElement();
			}
			if (null != o && o.Size() > 0) {
				//select - project 
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteProject (writer, o);
				writer.EndElement();
			}
			// Only -1 counts as absent, so an offset of 0 still writes a $skip stage.
			if (e != -1) {
				//offset
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteSkip (writer, e);
				writer.EndElement();
			}
			if (cog != -1) {
				//limit
				stageIndex++;
				writer.BeginElement(String.Concat((object)stageIndex), 3);
				WriteLimit (writer, cog);
				writer.EndElement();
			}
		}

        protected internal override byte[] DN() {
			byte[] result = coh;
			return result;
		}

        // Nested Types

		internal sealed class ColumnNameMatcher<T> : ISqlElementComparable<T> where T: SqlColumn {

			// Fields

			private readonly String columnName;

			// Constructors

			public ColumnNameMatcher (String name) {
				columnName = name;
			}

			// Methods

			public int CompareTo (T column) {
				// CompareTo returns 0 only on a name match and -1 otherwise, null included; it
				// never returns a positive value, so it can test equality but cannot order
				// columns.
				if (null == (object)column) {
					return -1;
				}
				if (true == StringUtil.wQ( columnName,column.GetColumnName() )) {
					return 0;
				}
				return -1;
			}
		}
	}
}
