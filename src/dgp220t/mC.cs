using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Connection look-ups of the command builders.
	/// </summary>
	internal static class mC
	{
		/// <summary>
		/// The columns of a table, as the connection discovers them.
		/// </summary>
		public static ColumnFinder g(IDataConnection connection, string catalog, string schema, string table)
		{
			return new ColumnFinder(connection == null ? null : connection.GetColumns(catalog, schema, table));
		}

		/// <summary>
		/// The parameter of that name, with or without its @ sign, or null.
		/// </summary>
		public static QueryParameter j(QueryParameterCollection parameters, string name)
		{
			foreach (QueryParameter parameter in parameters)
			{
				if (parameter != null && StringUtil.wQ(parameter.GetName().TrimStart('@'), name.TrimStart('@')))
				{
					return parameter;
				}
			}
			return null;
		}

		/// <summary>
		/// The transport settings of the connection's Other property, one "Name=Value" a line
		/// (lines or semicolons separate them).
		/// </summary>
		public static ItemList<string> mw(Yp connection)
		{
			ItemList<string> settings = new ItemList<string>();
			string other = connection.GetConnectionProperty("Other");
			foreach (string line in (other ?? "").Split(new[] { '\r', '\n', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.Trim().Length > 0)
				{
					settings.Add(line.Trim());
				}
			}
			return settings;
		}
	}
}
