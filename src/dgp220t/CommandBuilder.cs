using System;
using EvdeFen.Sql;
namespace dgp220t
{
	abstract class CommandBuilder : eoF
	{
		/// <summary>
		/// The table of the statement
		/// </summary>
		protected internal SqlTable p = null;

		/// <summary>
		/// Connection to MongoDB 
		/// </summary>
		protected internal readonly IDataConnection q;

		/// <summary>
		/// Statement 
		/// </summary>
		protected internal SqlStatement v = null;

		/// <summary>
		/// Condition 
		/// </summary>
		protected internal SqlConditionNode cof = null;

		/// <summary>
		/// Connection properties 
		/// </summary>
		protected internal readonly EngineSettings O;

		protected internal readonly ValueConverter g;

		protected internal readonly ValueConverter y;

		protected internal bool u = false;

		/// <summary>
		/// The list of SqlColumn
		/// </summary>
		protected internal SqlCollection<SqlColumn> o = new SqlCollection<SqlColumn>();

		protected internal int cog = -1;

		protected internal int e = -1;

		/// <summary>
		/// Collected messages
		/// </summary>
		private readonly TextBuffer messages;

		/// <summary>
		/// Every statement shares this one array through Di and DN, so a change to its contents
		/// reaches all of them.
		/// </summary>
		protected internal static byte[] coh = new byte[] { 5, 0, 0, 0, 0 };

		/// <summary>
		/// For query
		/// </summary>
		protected internal CommandBuilder(IDataConnection connection, EngineSettings properties, TextBuffer messages)
		{
			q = connection;
			O = properties;
			bool b;
			// Only a pR connection supplies its own g and y values; every other connection gets
			// ValueConverter.Default for both.
			b = !(connection is pR);
			if (b) {
				g = ValueConverter.Default;
				y = ValueConverter.Default;
			}
			else {
				g = ((pR) connection).hh();
				y = ((pR) connection).hw();
			}
			this.messages = messages;
		}
		
		/// <summary>
		/// Takes the table, the columns and the criteria of the statement.
		/// </summary>
		protected internal virtual void Dt(SqlStatement statement)
		{
			v = statement;
			this.SetTable(statement.GetTable());
			SetColumns(statement.GetColumns());
			SetCriteria(statement.GetCriteria());
		}
		
		/// <summary>
		/// Read preference
		/// </summary>
		protected internal static void V(BsonWriter writer, string mode)
		{
			writer.BeginElement("$readPreference", 3);
			writer.BeginElement("mode", 2);
			writer.WriteValue((object) mode);
			writer.EndElement(); // end of $readPreference
			// This second close pairs with an element the caller opened before the call, so the
			// caller must open exactly one.
			writer.EndElement();
		}
		
		protected internal virtual byte[] Di()
		{
			byte[] flags = coh;
			return flags;
		}
		
		protected internal virtual byte[] DN()
		{
			byte[] flags = coh;
			return flags;
		}

		/// <summary>
		/// Writes the $db field.
		/// </summary>
		/// <param name="writer">
		///            Buffer to write a message into </param>
		protected internal void U(BsonWriter writer)
		{
			bool b;
			// Commands sent to servers older than 5.3 get no $db field, so the method returns
			// before writing anything.
			b = O.ServerVersion.Major <= 5 && (O.ServerVersion.Major != 5 || O.ServerVersion.Minor < 3);
			if (b) {
				return;
			}
			writer.BeginElement("$db", 2);
			// With no table or no schema on the table, the database from the connection properties
			// is used.
			b = p == null || p.GetSchema() == null;
			if (b) {
				writer.WriteValue((object) O.u);
			}
			else {
				writer.WriteValue((object) p.GetSchema());
			}
			writer.EndElement(); //end of $db
		}

		/// <summary>
		/// Writes the filter for a single comparison.
		/// </summary>
		/// <param name="criteria">
		///            the comparison to write </param>
		protected internal virtual void MZ(BsonWriter writer, SqlCriteria criteria)
		{
			SqlExpression left = criteria.GetLeft();
			SqlExpression right = criteria.GetRight();
			SqlColumn sqlColumn = (SqlColumn)left;
			int type;
			bool b;
			if (right.IsEvaluatable()){
				SqlValue evaluate = right.Evaluate();
				type = evaluate.GetDataType();
			}else{
				// Right sides that cannot be evaluated, such as a column, take type 16 as a
				// placeholder for the type lookup.
				type = 16;
			}
			
			b = left is SqlFormulaColumn;
			if(b){
				SqlFormulaColumn formula = (SqlFormulaColumn) left;
				// A formula column with a registered parser writes its own filter and skips the
				// ordinary comparison.
				ezz parser = Utk.B(formula.GetColumnName(), formula.GetParameters());
				if(parser != null){
					parser.Do(writer);
					return;
				}
			}
			
			string fullName;
			if (sqlColumn.GetTable() != null){
				fullName = StatementUtil.T(sqlColumn.GetTable(), O);
			}else{
				fullName = StatementUtil.T(p, O);
			}			
			string collection = sqlColumn.GetTable() != null ? sqlColumn.GetTable().GetName() : p.GetValidName();
			int columnType = 2;
			// Column metadata wins; without it the type is looked up from the collection through
			// the connection.
			if(sqlColumn.GetMetadata() != null){
				columnType = CommandBuilderUtil.k(sqlColumn.GetMetadata().GetInfo());
			}else{
				columnType = CommandBuilderUtil.R(q, fullName, collection, sqlColumn.GetColumnName(), type);
			}
			
			b = criteria.GetOperator() == ComparisonType.BIGGER || criteria.GetOperator() == ComparisonType.BIGGER_EQUAL || criteria.GetOperator() == ComparisonType.SMALLER || criteria.GetOperator() == ComparisonType.SMALLER_EQUAL;
			if (b && right.IsEvaluatable()){
				SqlValue value = right.Evaluate();
				// An ordered comparison against the string "[]" is treated as an array comparison
				// (type 4).
				b = ((value.GetValueType() == SqlValueType.STRING) && StringUtil.wQ("[]", value.GetValueAsString("")));
				if (b){
					columnType = 4;
				}
			}
			
			FieldPathNode fieldPath = FieldPathNode.e(sqlColumn.GetColumnName(), sqlColumn.GetColumnName(), ",", O.cpx[0]);
			
			// Type 7 is narrowed again from the actual value and the cqj mode before the filter is
			// written.
			b = columnType == 7;
			if (b) {
				SqlValue value = right.Evaluate();
				columnType = CommandBuilderUtil.X(columnType, value, O.cqj);
			}
			
			CommandBuilderUtil.K(FieldPathNode.B(fieldPath, "."), criteria.GetOperator(), right, columnType, writer, O);
		}

		/// <summary>
		/// Generate the projected fields from a collection of columns
		/// </summary>
		/// <param name="columns">
		///            the columns of the <see cref="SqlStatement">SqlStatement</see> </param>
		/// <returns> list of fields which can be applied to the find command </returns>
		protected internal virtual ItemList<ezx> DD(SqlCollection<SqlColumn> columns)
		{
			char key = O.cpx[0];
			
			ItemList<ezx> result = new ItemList<ezx>();			
			for (int count = 0; count < columns.Size(); count++){
				SqlColumn column = columns.Get(count);
				string fullName = column.GetColumnName();
				object[] temp = new object[]{fullName};
				bool b;
				// If the name cannot be split, the whole name is kept as a single field.
				try{
					temp = StringUtil.ul(fullName, key, true);
				}catch(System.Exception){}
				
				int field = 0;
				
				// The field index stops at the first int element, and stops after the first
				// element unless O.h is set. For ["a","b",0] with O.h set, field ends at 1 and two
				// fields are kept.
				for (int ii = 0; ii < temp.Length; ii++){
					b = temp[ii] is int;
					if (b){
						break;
					}
					field = ii;
					
					b = O.h;
					if(!b){
						break;
					}
				}
				
				// Servers from 4.4 on pass true to ezx.B, which merges paths that share a prefix;
				// older servers pass false.
				b = (O.ServerVersion.Major == 4 && O.ServerVersion.Minor >= 4) || (O.ServerVersion.Major > 4);
				if (b){
					ezx.B(result, temp, field + 1, true);
				}else{
					ezx.B(result, temp, field + 1, false);
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the column's value into the document, nested at the column's path, or under its
		/// whole dotted name when <paramref name="dotted"/> is set (a $set of a nested field).
		/// </summary>
		protected internal void s(BsonNode writer, SqlColumn column, SqlValue value, bool dotted = false)
		{
			string fullName = StatementUtil.T(p, O);
			int type;
			bool b;
			// Null values always get type 10, whatever the column metadata says.
			b = value == SqlValue.GetNullValueInstance() || value.GetValueType() == SqlValueType.NULL;
			if (b){
				type = 10;
			}else{
				b = column.GetMetadata() != null;
				if (b){
					type = ColumnReader.V(column.GetMetadata().GetInfo().GetDataType());
				}else{
					b = O.cqo != TypeDetectionScheme.MULTIPLE;
					if (!b) {
						type = CommandBuilderUtil.R(null, fullName, p.GetName(), column.GetColumnName(), value.GetDataType());
						// With MULTIPLE mode, a string "_id" that parses as an object id is
						// written as type 7.
						b = StringUtil.wQ("_id", column.GetColumnName()) && type == 2;
						if (b) {
							ObjectId instance = ObjectId.Parse(value.GetValueAsString(""), O.cqj);
							b = null != instance;
							if (b) {
								type = 7;
							}
						}
					}else{
						type = CommandBuilderUtil.R(q, fullName, p.GetName(), column.GetColumnName(), value.GetDataType());
					}
				}
			}
			b = type == 7 && (O.cqo == TypeDetectionScheme.SINGLE);
			if (b) {
				type = CommandBuilderUtil.X(type, value, O.cqj);
			}
			FieldPathNode cur = FieldPathNode.e(column.GetColumnName(), column.GetColumnName(), ",", dotted ? '\0' : O.cpx[0]);
			string str = CommandBuilderUtil.Q(value, type, false);
			FieldPathWriter.R(cur, writer, type, str);
		}

		private void SetColumns(SqlCollection<SqlColumn> columns)
		{
			o = columns;
		}

		private void SetTable(SqlTable table){
			p = table;
		}
		
		private void SetCriteria(SqlConditionNode criteria){
			cof = criteria;
		}
		
		protected internal void R(BsonWriter writer, SqlExpression expression)
		{
			bool c;
			c = expression is SqlCriteria;
			if (c) {
				MZ(writer, (SqlCriteria) expression);
				// A comparison is a leaf and writes its filter directly.
				return;
			}
			c = expression is SqlCondition;
			SqlCondition cnd;
			string name;
			if (c) {
				cnd = (SqlCondition) expression;
				name = CommandBuilderUtil.I(cnd.GetLogicOp());
				// Each AND or OR has exactly two sides, written as array elements "0" and "1". NOT
				// is written as $nor with one element, which matches documents that do not match
				// it.
				writer.BeginElement(name, 4);
				writer.BeginElement("0", 3);
				R(writer, cnd.GetLeft());
				writer.EndElement(); // End
				writer.BeginElement("1", 3);
				R(writer, cnd.GetRight());
				writer.EndElement(); // End
				writer.EndElement(); // End
				return;
			}
			c = expression is SqlConditionNot;
			SqlConditionNot condNot;
			if (c) {
				condNot = (SqlConditionNot) expression;
				writer.BeginElement("$nor", 4);
				writer.BeginElement("0", 3);
				R(writer, condNot.GetCondition());
				writer.EndElement(); // End
				writer.EndElement(); // End
				return;
			}
		}
		
		protected internal void Ec(BsonWriter writer, int w, bool journal, int timeout){
			writer.BeginElement("writeConcern", 3);
			writer.BeginElement("w", 16);
			writer.WriteValue((object) w);
			writer.EndElement(); // end of w
			writer.BeginElement("j", 8); // j is named journal
			writer.WriteValue((object) journal);
			writer.EndElement(); // end of j
			writer.BeginElement("wtimeout", 16);
			writer.WriteValue((object) timeout);
			writer.EndElement(); // end of wtimeout
			writer.EndElement(); // end of writeConcern
		}
		
		/// <param name="expressions">
		///            target expressions </param>
		protected internal void U(BsonNode writer, SqlColumn column, SqlExpression[] expressions)
		{
			bool b;
			b = expressions.Length > 0;
			if (b) {
				// Each evaluatable element becomes a column named column + separator + index, for
				// example "tags.0" when the separator is "."; elements that cannot be evaluated
				// are skipped, but their index is still used up.
				for (int count = 0; count < expressions.Length; count++) {
					SqlExpression body = expressions[count];
					b = !body.IsEvaluatable();
					if (b){
						continue;
					}
					SqlGeneralColumn element = new SqlGeneralColumn(column.GetColumnName() + O.cpx + count);
					s(writer, element, body.Evaluate());
				}
			} else {
				// An empty list writes an empty array (type 4).
				FieldPathNode cur = FieldPathNode.e(column.GetColumnName(), column.GetColumnName(), ",", O.cpx[0]);
				FieldPathWriter.R(cur, writer, 4, new object[0]);
			}
		}
		
		/// <summary>
		/// Add an error message to be transmitted.
		/// </summary>
		public void Mc(int code, string message)
		{
			// Messages after the first are separated by StringUtil.w.
			if (messages.s() > 0)
			{
				messages.Append(StringUtil.w);
			}
			messages.Append("Error code " + code + ", " + message);
		}
	}
}
