using System;
using System.Data;
using System.Data.Common;
using App.Licensing;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Generates single-table INSERT, UPDATE and DELETE commands for a JSONDataAdapter, and derives
	/// the parameters of a command.
	/// </summary>
	public class JSONCommandBuilder : DbCommandBuilder
	{
		public JSONCommandBuilder()
		{
			// QuoteIdentifier escapes these brackets inside names.
			this.QuotePrefix = "[";
			this.QuoteSuffix = "]";
		}

		public JSONCommandBuilder(JSONDataAdapter dataAdapter) : this()
		{
			DataAdapter = dataAdapter;
		}

		public static void DeriveParameters(JSONCommand command)
		{
			if (command == null)
			{
				throw ExceptionTranslator.Translate(new ArgumentNullException("command"));
			}
			command.FillDeriveParameters();
		}

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow dataRow, StatementType statementType, bool whereClause)
		{
		}

		public override string QuoteIdentifier(string unquoted)
		{
			// Backslashes are escaped first; otherwise the backslashes added before brackets would
			// be doubled. Example: a]b becomes [a\]b], and a\b becomes [a\\b].
			unquoted = unquoted.Replace(@"\", @"\\").Replace(@"[", @"\[").Replace("]", @"\]");
			return QuotePrefix + unquoted + QuoteSuffix;
		}

		public override string UnquoteIdentifier(string quoted)
		{
			if (string.IsNullOrEmpty(quoted))
			{
				return quoted;
			}
			// Only a leading '[' unquotes; the last character is dropped without checking that it
			// is ']'.
			if (quoted[0] == '[')
			{
				quoted = quoted.Substring(1, quoted.Length - 2);
				quoted = quoted.Replace(@"\[", @"[").Replace(@"\]", @"]").Replace(@"\\", @"\");
			}
			return quoted;
		}

		public JSONDataAdapter DataAdapter
		{
			get { return (JSONDataAdapter)base.DataAdapter; }
			set { base.DataAdapter = value; }
		}

		public JSONCommand GetDeleteCommand()
		{
			return (JSONCommand)base.GetDeleteCommand();
		}

		public JSONCommand GetDeleteCommand(bool useColumnsForParameterNames)
		{
			return (JSONCommand)base.GetDeleteCommand(useColumnsForParameterNames);
		}

		public JSONCommand GetInsertCommand()
		{
			return (JSONCommand)base.GetInsertCommand();
		}

		public JSONCommand GetInsertCommand(bool useColumnsForParameterNames)
		{
			return (JSONCommand)base.GetInsertCommand(useColumnsForParameterNames);
		}

		public JSONCommand GetUpdateCommand()
		{
			return (JSONCommand)base.GetUpdateCommand();
		}

		public JSONCommand GetUpdateCommand(bool useColumnsForParameterNames)
		{
			return (JSONCommand)base.GetUpdateCommand(useColumnsForParameterNames);
		}

		protected override string GetParameterName(int ordinal)
		{
			// Positional names and placeholders are the same, such as @p0, @p1 and @p2, so
			// generated statements use named placeholders.
			return "@p" + ordinal.ToString();
		}

		protected override string GetParameterName(string name)
		{
			// For example, a column named Name gives @Name.
			return "@" + name;
		}

		protected override string GetParameterPlaceholder(int ordinal)
		{
			return GetParameterName(ordinal);
		}

		protected override DataTable GetSchemaTable(DbCommand srcCommand)
		{
			// KeyInfo with SchemaOnly gives key columns without reading rows. The reader is closed
			// even if GetSchemaTable throws.
			IDataReader reader = srcCommand.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly);
			try
			{
				return reader.GetSchemaTable();
			}
			finally
			{
				reader.Close();
			}
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			// The base class calls this with the adapter being replaced, which still equals
			// base.DataAdapter, to detach. It calls it with the new adapter, not yet stored, to
			// attach.
			if (adapter == base.DataAdapter)
			{
				((JSONDataAdapter)adapter).RowUpdating -= new EventHandler<RowUpdatingEventArgs>(OnRowUpdatingHandler);
			}
			else
			{
				((JSONDataAdapter)adapter).RowUpdating += new EventHandler<RowUpdatingEventArgs>(OnRowUpdatingHandler);
			}
		}

		void OnRowUpdatingHandler(object sender, RowUpdatingEventArgs e)
		{
			this.RowUpdatingHandler(e);
		}
	}
}
