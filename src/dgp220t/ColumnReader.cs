using System;
using System.Globalization;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Base of the column readers: iy describes a table's columns, iE the columns of a statement,
	/// DK the views of a database. o is the session, l the catalog, Y the settings and coj the
	/// document source set with T.
	/// </summary>
	internal abstract class ColumnReader
	{
		/// <summary>Extra information of view tables.</summary>
		public static readonly ItemList<string> w = new ItemList<string> { "____INTERNAL_TYPE", "____VIEW" };

		protected internal readonly ServerConnection o;

		protected internal readonly string l;

		protected internal readonly EngineSettings Y;

		protected internal IDocumentSource coj;

		protected internal ColumnReader(ServerConnection session, string catalog)
		{
			o = session;
			l = catalog;
			Y = session == null ? null : session.Y();
		}

		public void T(IDocumentSource source)
		{
			coj = source;
		}

		protected internal abstract ColumnInfo[] iy(string database, string table);

		protected internal abstract ColumnInfo[] iE(string database, object statement);

		protected internal virtual TableInfo[] DK(string database)
		{
			return new TableInfo[0];
		}

		/// <summary>
		/// True when the reply row's status field at the index says ok (1).
		/// </summary>
		public static bool A(IReplyCursor reader, int index)
		{
			object ok = reader.Dx(index);
			return ok != null && Convert.ToDouble(ok, CultureInfo.InvariantCulture) == 1;
		}

		/// <summary>
		/// The BSON type code a SQL data type is written as.
		/// </summary>
		public static int V(int dataType)
		{
			switch (dataType)
			{
			case 1: return 5;
			case 3: return 8;
			case 5:
			case 6:
			case 17: return 9;
			case 7: return 19;
			case 8:
			case 15: return 1;
			case 10:
			case 11: return 16;
			case 12: return 18;
			default: return 2;
			}
		}
	}
}
