/*
 * Wraps an array of TableInfo for ComparerBase, supplying how entries are compared, named, read by
 * attribute and filtered. Entries compare by catalog, then schema, then table name. Attribute
 * reads map CatalogName, SchemaName, TableName, InternalTableName and TableType to TableInfo
 * values, and fall back to the table name for any other attribute. jSB and jSg throw a
 * ConnectorException carrying the bad index or name.
 */
using System;
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal class TableInfoList : ComparerBase<TableInfo>
	{
		public TableInfoList(TableInfo[] b)
			: base(b)
		{
		}

		public TableInfoList()
			: base(new TableInfo[0])
		{
		}

		public TableInfo GetAt(int b)
		{
			return x(b);
		}

		public TableInfo GetByName(string b)
		{
			return o(b);
		}

		public TableInfo[] ToArray()
		{
			return A.f();
		}

		/// <summary>
		/// A linear search using a probe TableInfo that holds only the three names, compared with
		/// Ql, so the first entry equal on catalog, schema and name wins. A comparison that throws
		/// counts as no match and the search goes on. The result is -1 when nothing is found.
		/// </summary>
		public int IndexOf(string catalog, string schema, string table)
		{
			int num = r();
			TableInfo tableInfo = new TableInfo(catalog, schema, table, null, null, null, false, null);
			for (int i = 0; i < num; i++)
			{
				try
				{
					if (Ql(tableInfo, GetAt(i)) == 0)
					{
						return i;
					}
				}
				catch (Exception)
				{
				}
			}
			return -1;
		}

		public override string Qk(int b, string c)
		{
			return x(b).GetExtraInfo(c);
		}

		public override string Qk(string b, string c)
		{
			return o(b).GetExtraInfo(c);
		}

		public override string[] QE(int b, string c)
		{
			return x(b).ListExtraInfoNames();
		}

		public override string[] jSP(string b)
		{
			return o(b).ListExtraInfoNames();
		}

		/// <summary>
		/// Null sorts before non-null, and two nulls are equal. Otherwise D compares the catalog,
		/// schema and table name in turn, and the first nonzero result decides.
		/// </summary>
		public override int Ql(TableInfo b, TableInfo c)
		{
			if (b != null)
			{
				if (c != null)
				{
					int num = D(b.GetCatalogName(), c.GetCatalogName());
					if (num != 0)
					{
						return num;
					}
					num = D(b.GetSchemaName(), c.GetSchemaName());
					if (num != 0)
					{
						return num;
					}
					return D(b.GetTableName(), c.GetTableName());
				}
				return 1;
			}
			if (c != null)
			{
				return -1;
			}
			return 0;
		}

		protected internal override string jSV(TableInfo b)
		{
			return b.GetTableName();
		}

		protected internal override string Qj(TableInfo b, string c)
		{
			if (AttributeMatcher.EqualsIgnoreCase("CatalogName", c))
			{
				return b.GetCatalogName();
			}
			if (AttributeMatcher.EqualsIgnoreCase("SchemaName", c))
			{
				return b.GetSchemaName();
			}
			if (AttributeMatcher.EqualsIgnoreCase("TableName", c))
			{
				return b.GetTableName();
			}
			if (AttributeMatcher.EqualsIgnoreCase("InternalTableName", c))
			{
				return b.GetExtraInfo("InternalTableName");
			}
			if (AttributeMatcher.EqualsIgnoreCase("TableType", c))
			{
				return b.GetTableType();
			}
			return b.GetTableName();
		}

		/// <summary>
		/// Filter code 1001 ignores d and g and keeps only entries that are not hidden. A TableName
		/// filter first tries a non-empty InternalTableName value and, if that does not pass, falls
		/// back to the normal check on the table name.
		/// </summary>
		protected internal override bool kc(TableInfo b, int c, string d, string g)
		{
			if (c == 1001)
			{
				return !b.GetIsHidden();
			}
			if (g != null && g.Equals("TableName"))
			{
				string extraInfo = b.GetExtraInfo("InternalTableName");
				if (extraInfo != null && extraInfo.Length > 0 && base.kc(b, c, d, "InternalTableName"))
				{
					return true;
				}
			}
			return base.kc(b, c, d, g);
		}

		protected internal override void jSB(int index)
		{
			throw new ConnectorException("SqlException", ErrorFactory2.J("Invalid table index [{0}].", index));
		}

		protected internal override void jSg(string name)
		{
			throw new ConnectorException("SqlException", ErrorFactory2.J("Invalid table name '{0}'", name));
		}
	}
}
