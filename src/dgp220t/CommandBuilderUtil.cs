using System;
using System.Globalization;
using System.Text;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Type choice and BSON writing shared by the command builders: filters, projections, group
	/// accumulators and values.
	/// </summary>
	internal static class CommandBuilderUtil
	{
		/// <summary>
		/// True for a row value that stands for null.
		/// </summary>
		public static bool s(string value)
		{
			return value == null;
		}

		/// <summary>
		/// The selected column the column names, by alias or by name, or null.
		/// </summary>
		public static SqlColumn s(SqlCollection<SqlColumn> columns, SqlColumn column)
		{
			foreach (SqlColumn selected in columns)
			{
				if (StringUtil.wQ(selected.GetAlias(), column.GetColumnName()) || StringUtil.wQ(selected.GetColumnName(), column.GetColumnName()) && !(selected is SqlFormulaColumn))
				{
					return selected;
				}
			}
			return null;
		}

		/// <summary>
		/// "$and" or "$or".
		/// </summary>
		public static string I(SqlLogicalOperator op)
		{
			return op == SqlLogicalOperator.Or ? "$or" : "$and";
		}

		/// <summary>
		/// The BSON type of a described column; text columns that hold object ids give 7.
		/// </summary>
		public static int k(ColumnInfo column)
		{
			if ("bson:ObjectId" == column.GetExtraInfo("__SOURCE_BSON_TYPE_NAME"))
			{
				return 7;
			}
			return ColumnReader.V(column.GetDataType());
		}

		/// <summary>
		/// The BSON type of a field: from the connection's description of the collection when
		/// there is one and it has the field, else from the SQL type of the value.
		/// </summary>
		public static int R(IDataConnection connection, string schema, string collection, string column, int dataType)
		{
			if (connection != null)
			{
				ColumnInfo[] columns = connection.GetColumns(null, schema, collection);
				foreach (ColumnInfo info in columns ?? new ColumnInfo[0])
				{
					if (StringUtil.wQ(column, info.GetColumnName()))
					{
						return k(info);
					}
				}
			}
			return ColumnReader.V(dataType);
		}

		/// <summary>
		/// Type 7 stays only for text that is an object id; other text is a string (2).
		/// </summary>
		public static int X(int type, SqlValue value, ObjectIdFormat mode)
		{
			if (type == 7 && (value == null || value.IsNull() || null == ObjectId.Parse(value.GetValueAsString(""), mode)))
			{
				return 2;
			}
			return type;
		}

		/// <summary>
		/// The text a value is written with for a type: an object id without its wrapper, a date
		/// in ISO form, a flag as true or false; null for a null value.
		/// </summary>
		public static string Q(SqlValue value, int type, bool quoted)
		{
			if (value == null || value.IsNull())
			{
				return null;
			}
			object original = value.GetOriginalValue();
			switch (type)
			{
			case 7:
				ObjectId id = ObjectId.Parse(value.GetValueAsString(""));
				return id == null ? value.GetValueAsString("") : id.Format(ObjectIdFormat.NORMAL);
			case 8:
				string flag = value.GetValueAsString("");
				return (flag == "1" || StringUtil.wQ("true", flag)) ? "true" : "false";
			case 9:
				if (original is DateTime)
				{
					return ((DateTime)original).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);
				}
				return value.GetValueAsString("");
			default:
				string text = original is double || original is float || original is decimal
					? Convert.ToString(original, CultureInfo.InvariantCulture) : value.GetValueAsString("");
				return quoted ? StringUtil.wv(text, true) : text;
			}
		}

		/// <summary>
		/// The group accumulator of an aggregate function: counts collect the values ($push, or
		/// $addToSet for distinct ones) and are sized afterwards.
		/// </summary>
		public static string Q(string function)
		{
			switch (function.ToUpperInvariant())
			{
			case "SUM": return "$sum";
			case "MIN": return "$min";
			case "MAX": return "$max";
			case "AVG": return "$avg";
			case "COUNT_DISTINCT": return "$addToSet";
			case "COUNT":
			case "COUNT_BIG": return "$push";
			default: throw ErrorFormatter.R(null, "The function '{0}' is not supported in an aggregation.", function);
			}
		}

		/// <summary>
		/// Writes a node as an element of its name, with its children.
		/// </summary>
		public static void R(BsonNode node, BsonWriter writer)
		{
			writer.BeginElement(node.a, node.n);
			if (node.n == 3 || node.n == 4)
			{
				for (int i = 0; i < node.ChildCount(); i++)
				{
					R(node.R(i), writer);
				}
			}
			else if (node.n != 10 && node.n != 6 && node.n != 127 && node.n != 255)
			{
				writer.WriteValue(node.Value);
			}
			writer.EndElement();
		}

		/// <summary>
		/// Writes name: { accumulator: source }.
		/// </summary>
		public static void R(BsonWriter writer, string name, string accumulator, string source)
		{
			writer.BeginElement(name, 3);
			writer.BeginElement(accumulator, 2);
			writer.WriteValue((object)source);
			writer.EndElement();
			writer.EndElement();
		}

		/// <summary>
		/// Writes the projection fields, each as field: 1.
		/// </summary>
		public static void f(BsonWriter writer, ItemList<ezx> fields)
		{
			foreach (ezx field in fields)
			{
				writer.BeginElement(field.s(), 16);
				writer.WriteValue((object)1);
				writer.EndElement();
			}
		}

		/// <summary>
		/// Writes name: "source" into a projection; no source leaves the field out (0).
		/// </summary>
		public static void f(BsonWriter writer, string name, string source)
		{
			if (source == null)
			{
				writer.BeginElement(name, 16);
				writer.WriteValue((object)0);
			}
			else
			{
				writer.BeginElement(name, 2);
				writer.WriteValue((object)source);
			}
			writer.EndElement();
		}

		/// <summary>
		/// Writes name: { op: value } with the value of the type.
		/// </summary>
		public static void f(BsonWriter writer, string name, string op, int type, string value)
		{
			writer.BeginElement(name, 3);
			writer.BeginElement(op, type);
			writer.WriteValue((object)value);
			writer.EndElement();
			writer.EndElement();
		}

		/// <summary>
		/// Writes name: { $size: source }, the count of the values a count collected.
		/// </summary>
		public static void H(BsonWriter writer, string name, string source)
		{
			H(writer, true, name, source);
		}

		/// <summary>
		/// Writes name: { $size: source }; the values were collected as a set for a distinct count
		/// and as a list otherwise, so both are counted by size.
		/// </summary>
		public static void H(BsonWriter writer, bool distinct, string name, string source)
		{
			writer.BeginElement(name, 3);
			writer.BeginElement("$size", 2);
			writer.WriteValue((object)source);
			writer.EndElement();
			writer.EndElement();
		}

		/// <summary>
		/// Writes name: value with the type; a null value is written as null.
		/// </summary>
		public static void W(string name, SqlValue value, int type, bool quoted, BsonWriter writer)
		{
			string text = Q(value, type, quoted);
			writer.BeginElement(name, text == null ? 10 : type);
			if (text != null)
			{
				writer.WriteValue((object)text);
			}
			writer.EndElement();
		}

		/// <summary>
		/// Writes the filter of one comparison: field: { $op: value }; LIKE becomes a regular
		/// expression, IN and NOT IN a list, IS and IS NOT a comparison with null.
		/// </summary>
		public static void K(string field, ComparisonType op, SqlExpression right, int type, BsonWriter writer, EngineSettings settings)
		{
			if (!right.IsEvaluatable() && !(right is SqlExpressionList))
			{
				throw ErrorFormatter.R(null, "The comparison of '{0}' with '{1}' is not supported.", field, right);
			}
			writer.BeginElement(field, 3);
			switch (op)
			{
			case ComparisonType.IN:
			case ComparisonType.NOT_IN:
				writer.BeginElement(op == ComparisonType.IN ? "$in" : "$nin", 4);
				SqlExpression[] items = right is SqlExpressionList ? ((SqlExpressionList)right).GetExprList() : new SqlExpression[] { right };
				for (int i = 0; i < items.Length; i++)
				{
					W(i.ToString(CultureInfo.InvariantCulture), items[i].Evaluate(), X(type, items[i].Evaluate(), settings.cqj), false, writer);
				}
				writer.EndElement();
				break;
			case ComparisonType.LIKE:
				writer.BeginElement("$regex", 2);
				writer.WriteValue((object)Like(right.Evaluate().GetValueAsString("")));
				writer.EndElement();
				break;
			case ComparisonType.IS:
			case ComparisonType.IS_NOT:
				writer.BeginElement(op == ComparisonType.IS ? "$eq" : "$ne", 10);
				writer.EndElement();
				break;
			default:
				SqlValue value = right.Evaluate();
				if (type == 4)
				{
					writer.BeginElement(Operator(op), 4);
					writer.EndElement();
				}
				else
				{
					W(Operator(op), value, type, false, writer);
				}
				break;
			}
			writer.EndElement();
		}

		private static string Operator(ComparisonType op)
		{
			switch (op)
			{
			case ComparisonType.EQUAL: return "$eq";
			case ComparisonType.NOT_EQUAL: return "$ne";
			case ComparisonType.BIGGER: return "$gt";
			case ComparisonType.BIGGER_EQUAL: return "$gte";
			case ComparisonType.SMALLER: return "$lt";
			case ComparisonType.SMALLER_EQUAL: return "$lte";
			default: throw ErrorFormatter.R(null, "The operator '{0}' is not supported.", op);
			}
		}

		/// <summary>
		/// The regular expression of a LIKE pattern: % is any text, _ one character.
		/// </summary>
		private static string Like(string pattern)
		{
			StringBuilder regex = new StringBuilder("^");
			foreach (char c in pattern)
			{
				if (c == '%')
				{
					regex.Append(".*");
				}
				else if (c == '_')
				{
					regex.Append('.');
				}
				else
				{
					regex.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
				}
			}
			return regex.Append('$').ToString();
		}
	}
}
