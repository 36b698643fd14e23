/*
 * Holds the select-statement state shared by ezG and ezp. Dt copies ORDER BY, HAVING, GROUP BY,
 * limit, offset and DISTINCT from the statement into fields, so it has to run before Di or DN read
 * them. Di writes a $query element from cof, optional V, an $orderby element from g, then U; DN
 * writes the projection built by DD from o.
 */
namespace dgp220t {
	using EvdeFen.Sql;
	internal class ezY : CommandBuilder {
		// Fields

		protected internal SqlConditionNode M;
		protected internal SqlCollection<SqlOrderSpec> g = new SqlCollection<SqlOrderSpec>();
		protected internal SqlCollection<SqlExpression> K = new SqlCollection<SqlExpression>();

		// Constructors

		public ezY (IDataConnection connection, EngineSettings statement, TextBuffer options) : base(connection, statement, options) {}

		// Methods

        private void SetOrderBy (SqlCollection<SqlOrderSpec> orderBy) {
			g = orderBy;
		}

		private void SetHaving (SqlConditionNode having) {
			M = having;
		}

		private void SetGroupBy (SqlCollection<SqlExpression> groupBy) {
			K = groupBy;
		}

        protected internal override ItemList<ezx> DD (SqlCollection<SqlColumn> columns) {
			if ((v is SqlQueryStatement)) {
				// When StatementUtil.R matches the cqy flag, the projection is built from an empty column
				// set.
				if (true == StatementUtil.R ((SqlQueryStatement)v, StatementUtil.cqy)) {
					return base.DD (new SqlCollection<SqlColumn>());
				}
			}
			return base.DD (columns);
		}

        protected internal override byte[] Di() {
			BsonWriter writer = new BsonWriter(this);
			writer.R();
			//$query
			writer.BeginElement("$query", 3);
			R (writer, cof);
			writer.EndElement();
			// V(writer, O.cpv) is added only when StringUtil.pv(O.cpv) is false.
			if (false == StringUtil.pv (O.cpv)) {
				V (writer, O.cpv);
			}
			//$orderby
			writer.BeginElement("$orderby", 3);
			iw (writer, g);
			writer.EndElement();
			base.U(writer);
			writer.d();
			byte[] result = writer.ToArray();
			return result;
		}

        protected internal override byte[] DN() {
			BsonWriter writer = new BsonWriter(null);
			writer.R();
			ItemList<ezx> fields = DD(o);
			CommandBuilderUtil.f(writer, fields);
			writer.d();
			byte[] result = writer.ToArray();
			return result;
		}

        protected internal override void Dt (SqlStatement statement) {
			base.Dt (statement);
			// The cast expects v to be a select statement after base.Dt; any other statement type
			// throws InvalidCastException.
			SqlSelectStatement select = (SqlSelectStatement)v;
			SetOrderBy (select.GetOrderBy ());
			SetHaving (select.GetHavingClause ());
			SetGroupBy (select.GetGroupBy ());
			// ezp treats -1 in cog or e as "no limit" or "no offset", so these values decide
			// whether its $limit and $skip stages appear.
			cog = select.GetLimit();
			e = select.GetOffset();
			u = select.IsDistinct();
		}

        protected internal virtual void iw (BsonWriter writer, SqlCollection<SqlOrderSpec> orderBy) {
			SqlCollectionEnum<SqlOrderSpec> orders = orderBy.GetEnumerator();
			try {
				while(orders.MoveNext()) { SqlOrderSpec order = orders.Current;
					{
					// Each order spec becomes one key, built from the resolved column name and
					// joined with ".", whose value is "1" for ascending and "-1" for anything
					// else.
					FieldPathNode path = FieldPathNode.e (order.GetResolvedColumnName(), order.GetResolvedColumnName(), ",", O.cpx [0]);
					writer.BeginElement(FieldPathNode.B(path,"."), 16);
					if (order.GetOrder() == SortOrder.Asc) {
						writer.WriteValue((object)"1");
					} else {
						writer.WriteValue((object)"-1");
					}
					writer.EndElement();
					}
				}
				} finally {
				if (orders != null) {
					orders.Dispose();
				}
			}
		}
	}
}
