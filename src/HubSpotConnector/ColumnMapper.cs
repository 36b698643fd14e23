using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Lookups between the columns of a statement, the table metadata and the fields of answers.
    /// </summary>
    internal static class ColumnMapper
    {
        private static readonly Dictionary<ComparisonType, string> Symbols = new Dictionary<ComparisonType, string>
        {
            { ComparisonType.EQUAL, "=" }, { ComparisonType.NOT_EQUAL, "!=" }, { ComparisonType.BIGGER, ">" },
            { ComparisonType.SMALLER, "<" }, { ComparisonType.BIGGER_EQUAL, ">=" }, { ComparisonType.SMALLER_EQUAL, "<=" },
            { ComparisonType.LIKE, "LIKE" }, { ComparisonType.IN, "IN" }
        };

        /// <summary>
        /// Resolves a comparison of a column with a value (either side): lhs gets the column (from
        /// the columns, by name) and its name, rhs the value or, for a list, the values. False when
        /// one side is not a known column or the other not a value.
        /// </summary>
        public static bool ResolveComparison(SqlCriteria criteria, ComparisonSide lhs, ComparisonSide rhs, ColumnCollection columns, ComparisonType op, string extraInfoName)
        {
            SqlExpression column = criteria.GetLeft(), value = criteria.GetRight();
            if (!(column is SqlColumn) || column is SqlFormulaColumn)
            {
                column = criteria.GetRight();
                value = criteria.GetLeft();
            }
            SqlColumn sqlColumn = column as SqlColumn;
            if (sqlColumn == null || sqlColumn is SqlFormulaColumn || columns == null) return false;
            lhs.Text = sqlColumn.GetColumnName();
            lhs.Column = columns.Find(lhs.Text);
            if (lhs.Column == null) return false;
            if (value is SqlValueExpression)
            {
                rhs.Text = ((SqlValueExpression)value).GetParameterValueAsString();
                rhs.Values = new string[] { rhs.Text };
                return true;
            }
            SqlExpressionList list = value as SqlExpressionList;
            if (list == null || !list.GetExprList().All(e => e is SqlValueExpression)) return false;
            rhs.Values = list.GetExprList().Select(e => ((SqlValueExpression)e).GetParameterValueAsString()).ToArray();
            return true;
        }

        /// <summary>True when the comma-separated operator list ("=, !=, >") has the operator.</summary>
        public static bool SupportsOperator(string supported, ComparisonType op)
        {
            string symbol;
            return Symbols.TryGetValue(op, out symbol) && StringUtil.SplitList(supported, true, ',').Any(s => StringUtil.EqualsIgnoreCase(s, symbol));
        }

        /// <summary>
        /// Fills map with answer field to column name, for each column whose internal name (or the
        /// field named by the extra info) the answer has.
        /// </summary>
        public static void MapFields(FormParameters names, ColumnCollection columns, SqlStatement statement, FormParameters map, string extraInfoName)
        {
            if (columns == null || map == null) return;
            for (int i = 0; i < columns.GetCount(); i++)
            {
                ColumnInfo column = columns.Get(i);
                string field = StringUtil.Coalesce(column.GetExtraInfo(extraInfoName), column.GetExtraInfo("other:internalname"));
                if (!StringUtil.IsNullOrEmpty(field) && names.ContainsKey(field) && !map.ContainsKey(field)) map.Set(field, column.GetColumnName());
            }
        }

        /// <summary>Gives each mapped answer field its column name as well, pointing at the same value.</summary>
        public static void AliasMappedFields(FormParameters names, ValueList values, FormParameters map)
        {
            if (map == null) return;
            foreach (DictionaryEntry entry in map)
            {
                object position = names.Get(entry.Key);
                string column = (string)entry.Value;
                if (position != null && !names.ContainsKey(column)) names.Set(column, position);
            }
        }

        /// <summary>True when the tables asked for are in the schema of the connection.</summary>
        public static bool IsConnectionSchema(IConnectionSettings d)
        {
            string wanted = d.GetProperty("schemaname");
            IDataConnection connection = d.GetObject("connection") as IDataConnection;
            return StringUtil.IsNullOrEmpty(wanted) || connection == null || StringUtil.EqualsIgnoreCase(wanted, connection.GetSchemaName());
        }

        /// <summary>The table's metadata as the connection lists it; with required set a missing table is an error.</summary>
        public static TableInfo FindTable(IDataConnection conn, string catalog, string schema, string table, bool required, bool refresh)
        {
            TableInfo found = conn.GetTables(catalog, schema, table).FirstOrDefault(t => StringUtil.EqualsIgnoreCase(t.GetTableName(), table));
            if (found == null && required) throw new ConnectorException("500", "The table " + table + " was not found.");
            return found;
        }

        /// <summary>The table's columns as the connection lists them.</summary>
        public static ColumnCollection GetTableColumns(IDataConnection conn, string catalog, string schema, string table) => new ColumnCollection(conn.GetColumns(catalog, schema, table));

        /// <summary>Settings for running on the connection outside a request (reading its files).</summary>
        public static IConnectionSettings CreateContext(ConnectionSettings conn)
        {
            System.Collections.Hashtable objects = new System.Collections.Hashtable();
            objects["connection"] = conn;
            return new RequestContext(new Response(), objects, new List<IResponse>());
        }

        private static IDataConnection Connection(IConnectionSettings d) => (IDataConnection)d.GetObject("connection");

        /// <summary>The table of the operation's connection.</summary>
        public static TableInfo FindTable(IConnectionSettings d, string table, bool required)
        {
            IDataConnection conn = Connection(d);
            return FindTable(conn, conn.GetCatalogName(), conn.GetSchemaName(), table, required, false);
        }

        /// <summary>The columns of the table of the operation's connection.</summary>
        public static ColumnCollection GetColumnCollection(IConnectionSettings d, string table) => GetTableColumns(Connection(d), table);

        public static ColumnInfo[] GetColumns(IConnectionSettings d, string table) => GetColumnCollection(d, table).ToArray();

        public static ColumnCollection GetTableColumns(IDataConnection conn, string table) => GetTableColumns(conn, conn.GetCatalogName(), conn.GetSchemaName(), table);

        public static ColumnInfo[] GetTableColumnArray(IDataConnection conn, string table) => GetTableColumns(conn, table).ToArray();

        /// <summary>The value the criteria compare the column with ("column = value", joined by AND), else null.</summary>
        public static string FindCriteriaValue(SqlExpression criteria, string column)
        {
            SqlCondition condition = criteria as SqlCondition;
            if (condition != null) return condition.GetLogicOp() == SqlLogicalOperator.And ? FindCriteriaValue(condition.GetLeft(), column) ?? FindCriteriaValue(condition.GetRight(), column) : null;
            SqlCriteria comparison = criteria as SqlCriteria;
            if (comparison == null || comparison.GetOperator() != ComparisonType.EQUAL) return null;
            SqlColumn left = comparison.GetLeft() as SqlColumn;
            SqlValueExpression right = comparison.GetRight() as SqlValueExpression;
            return left != null && right != null && StringUtil.EqualsIgnoreCase(left.GetColumnName(), column) ? right.GetParameterValueAsString() : null;
        }

        /// <summary>Gives each static name the position of the column its path (as "a_b") has, where it has none.</summary>
        public static void AddStaticPositions(FormParameters positions, LookupTable<string, string> staticPaths)
        {
            foreach (string name in staticPaths.Keys())
            {
                string alias = staticPaths.Get(name).Trim('/').Replace('/', '_');
                if (!positions.ContainsKey(name) && positions.ContainsKey(alias)) positions.Set(name, positions.Get(alias));
            }
        }

        /// <summary>Keeps in each result only the named values (all when no names are given).</summary>
        public static void MapResults(string[] names, HubSpotConnection source, SchemaList<IResponse> results)
        {
            if (names == null) return;
            foreach (IResponse row in results)
                foreach (DictionaryEntry entry in new Hashtable(row.GetNames()))
                    if (!StringUtil.ContainsItem(names, (string)entry.Key, true)) row.ClearValue((string)entry.Key);
        }
    }
}
