/*
 * Supplies column and table metadata for a server connection. Column requests choose a document
 * source: coj when it is set, otherwise UNJ, which reads the whole collection, when SampleSize is
 * -1, and otherwise UNm, which reads a limited sample. The chosen source is handed to a
 * SampledColumnReader, and that reader's answer is returned. DK lists only the views of a
 * database: it runs a command through a cursor and keeps the entries whose type is VIEW.
 */
using System.Data.CData.MongoDB;
using ColumnInfo = EvdeFen.Sql.ColumnInfo;
using SqlColumn = EvdeFen.Sql.SqlColumn;
using SqlStatement = EvdeFen.Sql.SqlStatement;
using TableInfo = EvdeFen.Sql.TableInfo;
namespace dgp220t
{
	internal sealed class UNH : ColumnReader
	{
		private readonly ColumnReader schemaReader;

		public UNH( ServerConnection connection, string name ) : base(connection, name)
		{
			schemaReader = new SampledColumnReader(o, l);
		}

		protected internal override ColumnInfo[] iy( string database, string table )
		{
			IDocumentSource source;
			if (null != coj)
			{
				source = coj;
			}
			else if (-1 == base.Y.SampleSize)
			{
				source = new UNJ(o, database, table);
			}
			else
			{
				source = new UNm(o, database, table);
			}
			// The same schemaReader instance is reused across calls and is given a fresh source
			// through T each time.
			schemaReader.T(source);
			ColumnInfo[] columns = schemaReader.iy(database, table);
			return columns;
		}

		protected internal override ColumnInfo[] iE( string database, object query )
		{
			SqlStatement statement = (SqlStatement)query;
			IDocumentSource source;
			if (null != coj)
			{
				source = coj;
			}
			else if (-1 == base.Y.SampleSize)
			{
				// This is the same source choice as in iy, but the source is limited to the
				// statement's table and columns.
				source = new UNJ(o, database, statement.GetTableName(), statement.GetColumns());
			}
			else
			{
				source = new UNm(o, database, statement.GetTableName(), statement.GetColumns());
			}
			schemaReader.T(source);
			ColumnInfo[] columns = schemaReader.iE(database, query);
			return columns;
		}

		protected internal override TableInfo[] DK( string database )
		{
			QueryRequest command;
			// Servers older than 3.4 get an empty list: 3.2 returns here, while 3.4 and 4.0 go on.
			if (base.Y.ServerVersion.Major < 3 || (base.Y.ServerVersion.Major == 3 && base.Y.ServerVersion.Minor < 4))
			{
				return new TableInfo[0];
			}
			command = new QueryRequest(database, dgp220t.WireMessageBuilder.cpr, base.Y.y);
			// This is true only before 5.3: 5.2 takes Q, while 5.3 and 6.0 take A, which also gets
			// the database name.
			if (base.Y.ServerVersion.Major <= 5 && (base.Y.ServerVersion.Major != 5 || base.Y.ServerVersion.Minor < 3))
			{
				command.U = dgp220t.WireMessageBuilder.Q(base.Y.ServerVersion.Major);
			}
			else
			{
				command.U = dgp220t.WireMessageBuilder.A(base.Y.ServerVersion.Major, database);
			}
			command.j = -1;
			ItemList<string> views = new ItemList<string>();
			FieldPathNode[] statusColumns = FieldPathNode.k("ok, code, errmsg, cursor.id", "ok, code, errmsg, cursor.id");
			FieldPathNode firstBatch = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
			FieldPathNode nextBatch = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");
			// The four empty leading entries match the four status fields, and the loop reads name
			// and type back at positions 4 and 5.
			FieldPathNode[] columns = FieldPathNode.k(",,,,name,type", ",,,,name,type");
			ReplyParserFactory firstReader = new UxH(base.Y, firstBatch, columns, statusColumns);
			ReplyParserFactory nextReader = new UxH(base.Y, nextBatch, columns, statusColumns);
			IReplyCursor results = new UtL(o, command, firstReader, nextReader, statusColumns.Length - 1);
			while (results.DP())
			{
				// A row failing the check at position 0 is reported through o.ih with the code and
				// errmsg at positions 1 and 2.
				if (!A(results, 0))
				{
					o.ih(dgp220t.ErrorFormatter.n("Error code: [{0}] - \"{1}\".", results.Dx(1), results.Dx(2)), 0);
				}
				else
				{
					string type = (string)results.Dx(5);
					if (StringUtil.wQ("VIEW", type))
					{
						views.Add((string)results.Dx(4));
					}
				}
			}
			// Each kept name becomes a TableInfo of type VIEW in this database; with no views the
			// result is an empty array.
			TableInfo[] tables = new TableInfo[views.Mx()];
			for (int i = 0; i < tables.Length; i++)
			{
				string viewName = views.lb(i);
				TableInfo table = new TableInfo(l, database, viewName, "VIEW", null, null, false, ColumnReader.w);
				tables[i] = table;
			}
			return tables;
		}
	}
}
