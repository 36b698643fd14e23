/*
 * Statement handlers that turn a parsed SQL statement into a server request, send it, and wrap the
 * reply in a result set. Most handlers follow the same order: create a statement writer in s, call
 * s.Dt with the statement, then copy s.Di() and s.DN() into a QueryRequest. They then pick a reply
 * parser factory and take column metadata from a column reader. The result is one of three kinds:
 * a column-only result when the limit is 0, a streaming result over a reply cursor, or an
 * in-memory MemoryResultSet. Server version checks decide between reading cursor batches
 * (firstBatch, then nextBatch) and reading the reply directly. UeS holds shared helpers for
 * building statements and tables, and UeH builds the column metadata used by AggregateExecutor.
 */
using System;
using System.Collections.Concurrent;
using EvdeFen;
using EvdeFen.Sql;

namespace dgp220t {
// Reads documents with a query.
internal sealed class UeL : StatementHandler {
    /// <summary>
    /// Passed as the fourth argument of UxY when the cursor reader is off. It stays false unless
    /// the six-argument constructor is used.
    /// </summary>
    private readonly bool readerOption;
    /// <summary>
    /// When true, DG uses ezC and UtR; when false, it uses ezR and UxY.
    /// </summary>
    private readonly bool useCursorReader;

    /// <summary>
    /// Both flags default to false.
    /// </summary>
    public UeL(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters):
      this(connection, context, statement, parameters, false, false) { }

    /// <summary>
    /// readerOption stays false; only the cursor reader flag is chosen.
    /// </summary>
    public UeL(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters, bool cursorReader):
      this(connection, context, statement, parameters, false, cursorReader) { }

    public UeL(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters, bool option, bool cursorReader):
      base(connection, context, statement, parameters) {

      readerOption = option;
      useCursorReader = cursorReader;
    }

    /// <summary>
    /// Builds the request from the query, picks how reply fields become columns, and reads the
    /// column metadata. With a limit of 0 the request is never written or checked for errors; only
    /// the columns come back. Otherwise the statement is written into u and the reply is wrapped in
    /// a Uxi.
    /// </summary>
    protected internal override IResultSet DG() {
      SqlQueryStatement query = (SqlQueryStatement) this.b;
      TextBuffer errors = new TextBuffer();
      // The errors buffer goes into the ezY constructor and is inspected only after Dt, Di and DN
      // have run.
      s = new ezY(L, a, errors);
      u = new QueryRequest(U, base.x.GetName(), a.y, a.cpu);

      // -1 means no limit was given, so u.j keeps its default. For example, LIMIT 10 sets u.j to
      // 10.
      if(! query.GetLimit().Equals(-1)) {
        u.j = query.GetLimit();
      }
      if(! query.GetOffset().Equals(-1)) {
        u.l = query.GetOffset();
      }

      // This choice has to match the one at the Uxi construction below: ezC goes with UtR and ezR
      // with UxY.
      if(useCursorReader) {
        P = new ezC(L, q, L.GetCatalogName());
      } else {
        P = new ezR(L, q, L.GetCatalogName());
      }

      // The projection path is taken when StatementUtil.R matches cqy or StatementUtil.f is false.
      // A single selected column gets UxW, and several columns get UxJ with the projection. Every
      // other query gets a Uxm built from the column paths and the first character of a.cpx.
      if(StatementUtil.R(query, StatementUtil.cqy) || !StatementUtil.f(query)) {
        ColumnProjections projection = ColumnProjections.Build(query, a);

        if(1 == query.GetColumns().Size()) {
          cqu = new UxW(a);
        } else {
          cqu = new UxJ(a, projection.E);
        }
      } else {
        cqu = new Uxm(a, FieldPathNode.m(query.GetColumns(), a.cpx[0]));
      }

      // Column metadata is read before the limit check, so both branches return the same columns.
      ColumnInfo[] columns = P.iE(U, this.b);
      IResultSet reader, result;

      // A limit of 0 only describes the columns.
      if(0 == query.GetLimit()) {
        result = new UxN(columns);
      } else {
        // Dt has to run before Di and DN, because u.U and u.Q are filled from what Dt produced.
        s.Dt(this.b);
        u.U = s.Di();
        u.Q = s.DN();

        // Any text collected by the writer aborts the call before anything is sent, and that text
        // is included in the exception message.
        if(0 < errors.s()) {
          throw ErrorFormatter.R(null, "Failed to write bson, {0}", errors.ToString());
        }

        reader = null;

        if(useCursorReader) {
          reader = new Uxi(columns, new UtR(q, u, cqu), a);
        } else {
          reader = new Uxi(columns, new UxY(q, u, cqu, readerOption), a);
        }

        result = reader;
      }

      return result;
    }
  }

  // Reads the server information.
  internal sealed class Uep : StatementHandler {
    /// <summary>
    /// Server information needs no parameters, so null goes to the base constructor.
    /// </summary>
    public Uep(IDataConnection connection, ServerConnection context, SqlStatement statement): base(connection, context, statement, null) { }

    protected internal override IResultSet DG() {
      IResultSet result;

      // a.cqh selects the command form; otherwise the statement is sent as a plain query.
      if(a.cqh) {
        result = ReadWithCommand();
      } else {
        result = ReadWithQuery();
      }

      return result;
    }

    /// <summary>
    /// Builds a new select from the original statement's table, criteria, limit and offset, but
    /// with an empty column list, and writes it with ezV. Each returned document lands whole in one
    /// column named $ROOT, placed after the status fields of the cursor reply.
    /// </summary>
    private IResultSet ReadWithCommand() {
      s = new ezV(L, a);
      SqlSelectStatement command = new SqlSelectStatement(null);
      command.SetTable(b.GetTable());
      // The empty column list means no fields are projected, so documents are returned whole and
      // go into $ROOT.
      command.SetColumns(new SqlCollection<SqlColumn>());
      command.SetCriteria(b.GetCriteria());
      command.SetLimitExpr(((SqlSelectStatement) b).GetLimitExpr());
      command.SetOffsetExpr(((SqlSelectStatement) b).GetOffsetExpr());
      s.Dt(command);
      u = new QueryRequest(U, b.GetTableName(), a.y);
      u.U = s.Di();
      u.Q = s.DN();

      // Do not use any query.
      u.j = -1;
      P = new ezR(L, q, L.GetCatalogName());

      ColumnInfo[] columns = P.iE(U, b);

      // The reply holds ok, code, errmsg and the cursor with its batches.
      FieldPathNode[] status = FieldPathNode.k("ok, code, errmsg, cursor.id", "ok, code, errmsg, cursor.id");
      FieldPathNode firstBatch = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
      FieldPathNode nextBatch = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");
      FieldPathNode[] fields = new FieldPathNode[]{ new FieldPathNode() };
      fields[0].Name = "$ROOT";
      // With, say, four status nodes, $ROOT would take column index 4, and UtL would get 3 at the
      // construction below.
      fields[0].ColumnIndex = status.Length;

      // The two factories differ only in the batch path: the first reply carries
      // cursor.firstBatch, and later replies carry cursor.nextBatch.
      ReplyParserFactory firstReader = new UxH(a, firstBatch, fields, status);
      ReplyParserFactory nextReader = new UxH(a, nextBatch, fields, status);

      // UtL gets the last status index (status.Length - 1), and Uxb gets the count of status
      // columns to skip.
      IResultSet reader = new Uxb(columns, new UtL(q, u, firstReader, nextReader, status.Length - 1),
                             status.Length, a);
      IResultSet result = reader;
      return result;
    }

    /// <summary>
    /// Follows the same steps as UeL.DG with the cursor reader off and readerOption false. It has
    /// no Uxm branch: the parser is always UxW for one column and UxJ for several.
    /// </summary>
    private IResultSet ReadWithQuery() {
      SqlQueryStatement query = (SqlQueryStatement) this.b;

      // This is sent to the server.
      TextBuffer errors = new TextBuffer();
      s = new ezY(L, a, errors);
      u = new QueryRequest(U, x.GetName(), a.y, a.cpu);

      if(! query.GetLimit().Equals(-1)) {
        u.j = query.GetLimit();
      }
      if(! query.GetOffset().Equals(-1)) {
        u.l = query.GetOffset();
      }

      P = new ezR(L, q, L.GetCatalogName());

      // The projection is built for every query here, even when only one column is selected and
      // UxW ignores it.
      ColumnProjections projection = ColumnProjections.Build(query, a);

      if(1 == query.GetColumns().Size()) {
        cqu = new UxW(a);
      } else {
        cqu = new UxJ(a, projection.E);
      }

      // Columns are read before the limit check, so a limit of 0 still describes them.
      ColumnInfo[] columns = P.iE(U, this.b);
      IResultSet result;

      // A limit of 0 only describes the columns.
      if(0 == query.GetLimit()) {
        result = new UxN(columns);
      } else {
        s.Dt(this.b);
        u.U = s.Di();
        u.Q = s.DN();

        // The error check follows Dt, Di and DN, just as in UeL.DG.
        if(0 < errors.s()) {
          throw ErrorFormatter.R(null, "Failed to write bson, {0}",
                      errors.ToString());
        }

        // readerOption is fixed to false here; the UeL constructor flag is not involved.
        result = new Uxi(columns, new UxY(q, u, cqu, false), a);
      }

      return result;
    }
  }

  // Supports simple aggregations such as count(*).
  internal sealed class ArraySelectExecutor : StatementHandler {
    public ArraySelectExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters):
      base(connection, context, statement, parameters) { }

    /// <summary>
    /// Resolves the array table from x and L, then picks the column reader by its shape: UNC for an
    /// array of arrays, UNR otherwise. The request is then sent either as an aggregate with a
    /// cursor or as a direct read.
    /// </summary>
    protected internal override IResultSet DG() {
      SqlQueryStatement query = (SqlQueryStatement) this.b;
      ArrayTable table = ArrayTable.R(x, L);
      // ezG is the writer for the direct path; ReadWithAggregate replaces it with ezo.
      s = new ezG(L, a, table);
      ColumnInfo[] columns;

      if(table.IsArrayOfArrays()) {
        P = new UNC(q, L.GetCatalogName());
      } else {
        P = new UNR(q, L.GetCatalogName());
      }

      columns = P.iE(U, this.b);

      IResultSet reader, result;

      // A limit of 0 only describes the columns.
      if(0 == query.GetLimit()) {
        result = new UxN(columns);
      } else {
        // Newer servers and command mode use the aggregate command with a
        // cursor; older servers read the result directly.
        ArrayTableFields fields = ArrayTableFields.k(this.b);
        // The request names table.s rather than the SQL table name.
        u = new QueryRequest(U, table.s, a.y);

        // Version check: a.cqh, or a server of 5.3 or later, takes the aggregate path. For
        // example, 5.3 and 6.0 use ReadWithAggregate, while 5.2 and 4.4 read directly.
        if(a.cqh || (a.ServerVersion.Major > 5 || (5 == a.ServerVersion.Major && a.ServerVersion.Minor >= 3))) {
          result = ReadWithAggregate(table, fields, columns);
        } else {
          // Limit and offset are copied only on the direct path; ReadWithAggregate sets u.j to -1
          // instead.
          if(! query.GetLimit().Equals(-1)) {
            u.j = query.GetLimit();
          }
          if(! query.GetOffset().Equals(-1)) {
            u.l = query.GetOffset();
          }

          // cqu is set only on this path; the aggregate path uses its own factories.
          cqu = new UxH(a, table, fields.R, fields.u);

          s.Dt(b);
          u.U = s.Di();
          u.Q = s.DN();
          reader = new Uxx(columns, new UxY(q, u, cqu), a);
          result = reader;
        }
      }

      return result;
    }

    /// <summary>
    /// Writes the statement with ezo into the request that DG already created, then reads the
    /// cursor batches through Uxb. The request fields are overwritten, so DG must create u before
    /// this call.
    /// </summary>
    private IResultSet ReadWithAggregate(ArrayTable table, ArrayTableFields fields, ColumnInfo[] columns) {
      s = new ezo(L, a, table);
      s.Dt(this.b);
      u.U = s.Di();
      u.Q = s.DN();
      u.j = -1;

      FieldPathNode[] status = FieldPathNode.k("ok, code, errmsg, cursor.id",
                         "ok, code, errmsg, cursor.id");
      FieldPathNode firstBatch = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
      FieldPathNode nextBatch = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");

      // The indices are shifted in place on the nodes held by fields, moving every data column
      // behind the status columns. A node at index 0 moves to status.Length.
      foreach(FieldPathNode field in fields.u) {
        field.ColumnIndex += status.Length;
      }

      foreach(FieldPathNode field in fields.R) {
        field.ColumnIndex += status.Length;
      }

      // Both factories share the array path and field lists and differ only in the batch node.
      ReplyParserFactory firstReader = new Uxq(a, firstBatch, table.ArrayPath, fields.R, fields.u, status);
      ReplyParserFactory nextReader = new Uxq(a, nextBatch, table.ArrayPath, fields.R, fields.u, status);

      IResultSet reader = new Uxb
        (columns, new UtL(q, u, firstReader, nextReader, status.Length - 1), status.Length, a);
      IResultSet result = reader;
      return result;
    }
  }

  // Lists the databases.
  internal sealed class AggregateExecutor : StatementHandler {
    /// <summary>
    /// These static nodes are shared by every instance. DG reads them but changes only the indices
    /// of fields.R.
    /// </summary>
    private static FieldPathNode[] StatusFields = FieldPathNode.k("ok, code, errmsg, cursor.id",
                                   "ok, code, errmsg, cursor.id");
    private static FieldPathNode FirstBatch = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
    private static FieldPathNode NextBatch = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");

    public AggregateExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement,
               QueryParameterCollection parameters):
      base(connection, context, statement, parameters) { }

    /// <summary>
    /// Rebuilds the select list so that each column has a plain name, writes the statement with
    /// ezp, and reads column metadata through UeH. The result is a column-only result, a single
    /// empty row for an aggregate over no rows, or a streaming result read either from cursor
    /// batches or directly.
    /// </summary>
    protected internal override IResultSet DG() {
      TextBuffer errors = new TextBuffer();
      s = new ezp(L, a, errors);
      // The request targets WireMessageBuilder.cpr. The array table below is named from the same
      // value.
      u = new QueryRequest(U, WireMessageBuilder.cpr, a.y);

      // Do not use any query.
      u.j = -1;

      ArrayTable table;
      bool useCursor = false;

      // && binds tighter than ||, so this reads (major 3 and minor at least 5) or major above 3.
      // For example, 3.6 and 4.0 use the cursor path, while 3.4 and 2.6 read ".result".
      if(a.ServerVersion.Major == 3 && a.ServerVersion.Minor >= 5 || 3 < a.ServerVersion.Major) {
        table = ArrayTable.Parse(new SqlTable(WireMessageBuilder.cpr + ".cursor.firstBatch"));
        useCursor = true;
      } else {
        table = ArrayTable.Parse(new SqlTable(WireMessageBuilder.cpr + ".result"));
      }

      SqlSelectStatement select = new SqlSelectStatement(null);
      SqlCollection<SqlColumn> selectColumns = new SqlCollection<SqlColumn>();
      // The enumerator is walked by hand, and the finally block disposes it even when a column
      // throws.
      SqlCollectionEnum<SqlColumn> columnEnum = this.b.GetColumns().GetEnumerator();

      try {
        while (columnEnum.MoveNext()) {
          SqlColumn column = columnEnum.Current;

          // An aliased column is selected by its alias alone. Other columns get a name from
          // FieldPathNode.B with "_" as its second argument.
          if (column.HasAlias()) {
            selectColumns.Add (new SqlGeneralColumn(column.GetAlias()));
            continue;
          }

          FieldPathNode field = FieldPathNode.e(column.GetAlias (), column.GetColumnName(), ",", a.cpx [0]);
          selectColumns.Add (new SqlGeneralColumn(FieldPathNode.B (field, "_")));
        }
      } finally {
        if (columnEnum != null)
          ((IDisposable) columnEnum).Dispose ();
      }

      select.SetColumns(selectColumns);
      select.SetTable(b.GetTable());
      // Fields come from the rebuilt select, not from this.b, so their names match the renamed
      // columns.
      ArrayTableFields fields = ArrayTableFields.k(select);
      // cqu is used only when useCursor is false.
      cqu = new UxH(a, table.ArrayPath, fields.R, fields.u);

      s.Dt(this.b);
      u.U = s.Di();
      u.Q = s.DN();

      if(0 < errors.s()) {
        throw ErrorFormatter.R(null, "Failed to write bson, {0}",
                    errors.ToString());
      }

      // UeH gets q, L and U as its context, data connection and schema name, and builds the
      // metadata from the original statement's columns.
      ColumnInfo[] columns = new UeH(q, L, U).iE(U, this.b);
      IResultSet result;

      // A limit of 0 only describes the columns.
      if(0 == ((SqlQueryStatement) this.b).GetLimit()) {
        result = new UxN(columns);
      } else {
        int index;
        // The loop runs only when useCursor is true; without a cursor, the indices from
        // ArrayTableFields.k stay as they are. For example, field 0 gets index
        // StatusFields.Length, and field 1 gets that plus one.
        for(index = 0; useCursor && index < fields.R.Length; ++ index) {
          fields.R[index].ColumnIndex = index + StatusFields.Length;
        }

        ReplyParserFactory firstReader = new UxH(a, FirstBatch, fields.R, StatusFields);
        ReplyParserFactory nextReader = new UxH(a, NextBatch, fields.R, StatusFields);
        IReplyCursor reader = null;

        if(useCursor) {
          // This UtL form also takes the table name, unlike the other cursor readers.
          reader = new UtL(q, u, this.b.GetTable().GetName(), firstReader, nextReader, StatusFields.Length - 1);
        } else {
          reader = new UxY(q, u, cqu);
        }

        // For count(), min(), max(), sum() etc.
        if(0 == reader.Dv() && StatementUtil.R((SqlQueryStatement) this.b, StatementUtil.E) &&
           0 == ((SqlQueryStatement) this.b).GetGroupBy().Size()) {
          MemoryResult rows = new MemoryResult(columns);
          rows.s.Add(kie.s());
          result = new MemoryResultSet(rows);
        } else {
          if(useCursor) {
            // The cast holds because useCursor made reader a UtL a few lines above.
            result = new Uxb(columns, (UtL) reader, StatusFields.Length, a);
          } else {
            result = new Uxx(columns, reader, a);
          }
        }
      }

      return result;
    }
  }

  // Builds the column information of the database list.
  internal sealed class UeH: ColumnReader {
    /// <summary>
    /// Used to get the type mapper and the column list of the queried table.
    /// </summary>
    private IDataConnection connection;
    /// <summary>
    /// Passed to GetColumns and stored in every MetaInfo built here.
    /// </summary>
    private string schemaName;

    /// <summary>
    /// The base receives null as its second argument; only the context is forwarded.
    /// </summary>
    public UeH(ServerConnection context, IDataConnection dataConnection, string schema): base(context, null) {
      connection = dataConnection;
      schemaName = schema;
    }

    /// <summary>
    /// Lookup by catalog and table is refused; metadata is served only through iE with a statement.
    /// </summary>
    protected internal override ColumnInfo[] iy(string catalog, string table) {
      throw new keH("No support.");
    }

    /// <summary>
    /// Builds one ColumnInfo per selected column, in select order, with the position as its index.
    /// The type mapper comes from the connection when it is a pR; otherwise a
    /// DelegatingDataTypeMapper over null is used. The table's real columns, fetched once, back the
    /// lookups for every column.
    /// </summary>
    protected internal override ColumnInfo[] iE(string catalog, object statement) {
      SqlQueryStatement query = (SqlQueryStatement) statement;
      ColumnInfo[] columns = new ColumnInfo[query.GetColumns().Size()];
      DataTypeMapper typeMapper = null;

      if(connection is pR) {
        typeMapper = ((pR) connection).GetTypeMapper();
      } else {
        typeMapper = new DelegatingDataTypeMapper(null);
      }

      ColumnFinder lookup = new ColumnFinder(connection.GetColumns(null, schemaName, query.GetTable().GetName()));

      // Set metadata information.
      SqlCollection<SqlColumn> queryColumns = query.GetColumns();

      for(int index = 0; index < columns.Length; ++ index) {
        SqlColumn column = queryColumns.Get(index);
        ColumnInfo info = null;

        // Formula columns get a type derived from the function name; other columns copy the
        // table's metadata.
        if(column is SqlFormulaColumn) {
          info = FormulaColumnInfo((SqlFormulaColumn) column, index, typeMapper, lookup);
        } else {
          info = PlainColumnInfo(column, index, lookup);
        }

        columns[index] = info;
      }

      ColumnInfo[] result = columns;
      return result;
    }

    /// <summary>
    /// Picks a type code by function name. COUNT and COUNT_DISTINCT give 11, COUNT_BIG gives 12,
    /// and AVG gives 8. SUM and MAX/MIN take the type of their argument column, and SUM widens 11
    /// to 12. Any other name keeps -99. For example, SUM(qty) with qty of type 11 ends as 12.
    /// </summary>
    private ColumnInfo FormulaColumnInfo(SqlFormulaColumn column, int index, DataTypeMapper typeMapper,
                         ColumnFinder lookup) {
      int dataType = -99;

      if(StringUtil.wQ("COUNT", column.GetColumnName()) ||
         StringUtil.wQ("COUNT_DISTINCT", column.GetColumnName())) {

        dataType = 11;
      } else if(StringUtil.wQ("COUNT_BIG", column.GetColumnName())) {
        dataType = 12;
      } else if(StringUtil.wQ("SUM", column.GetColumnName())) {
        // The sum keeps the type of its column.
        SqlGeneralColumn parameter = (SqlGeneralColumn) column.GetParameters().Get(0);
        ColumnInfo parameterInfo = lookup.A(parameter.GetColumnName());
        dataType = parameterInfo.GetDataType();

        // A sum of integers is widened.
        if(11 == parameterInfo.GetDataType()) {
          dataType = 12;
        }
      } else if(StringUtil.wQ("MAX", column.GetColumnName()) ||
                StringUtil.wQ("MIN", column.GetColumnName())) {

        // The first parameter is cast to SqlGeneralColumn; any other parameter kind throws
        // InvalidCastException.
        SqlGeneralColumn parameter = (SqlGeneralColumn) column.GetParameters().Get(0);
        ColumnInfo parameterInfo = lookup.A(parameter.GetColumnName());
        dataType = parameterInfo.GetDataType();
      } else if(StringUtil.wQ("AVG", column.GetColumnName())) {
        dataType = 8;
      }

      // Only the type code is supplied; the -1 arguments leave size, precision and scale to the
      // mapper.
      ResultDataType resultType = typeMapper.Map(dataType, -1, -1, -1);

      ColumnInfo info = new MetaInfo
        (index, null, schemaName, null, null, column.GetColumnName(),
         column.GetAlias(), dataType, 0, resultType.ColumnSize, resultType.Precision,
         resultType.Scale, false, false, false, false,
         true, false, false, null,
         null, null);

      return info;
    }

    /// <summary>
    /// Metadata already attached to the column wins. Otherwise the table's column with the same
    /// name is copied. The table name comes from the column's table alias when one is set, and from
    /// the source column otherwise.
    /// </summary>
    private ColumnInfo PlainColumnInfo(SqlColumn column, int index, ColumnFinder lookup) {
      if(null != column.GetMetadata()) {
        return column.GetMetadata().GetInfo();
      }

      ColumnInfo source = lookup.A(column.GetColumnName());
      ColumnInfo info = new MetaInfo
        (index, null, schemaName, null, column.GetTable() != null ?
         column.GetTable().GetAlias() : source.GetTableName(),
         column.GetColumnName(), column.GetAlias(), source.GetDataType(),
         source.GetBinaryDataType(), source.GetColumnSize(), source.GetPrecision(),
         source.GetScale(), false, false, false,
         source.GetIsNullable(), source.GetIsReadonly(), source.GetIsKey(),
         source.GetIsAutoIncrement(), source.GetDescription(), source.GetReference(),
         null);

      return info;
    }
  }

  // Counts documents with the count command; the reply is { n : 3, ok : 1 }.
  internal sealed class CountExecutor : StatementHandler {
    public CountExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters):
      base(connection, context, statement, parameters) { }

    /// <summary>
    /// Writes the count command with ezA, reads one reply, and returns a one-row, one-column result
    /// holding n as text. The column's type code is 11.
    /// </summary>
    protected internal override IResultSet DG() {
      s = new ezA(L, a);
      // The command goes to WireMessageBuilder.cpr, not to the table being counted.
      u = new QueryRequest(U, WireMessageBuilder.cpr, a.y);
      // Do not use any query.
      u.j = -1;

      s.Dt(this.b);
      u.U = s.Di();
      u.Q = s.DN();
      FieldPathNode fields = FieldPathNode.g("ok, code, errmsg,n", "ok, code, errmsg,n");
      ReplyParserFactory fieldReader = new Uxm(a, fields);
      UxY reader = new UxY(q, u, fieldReader);
      // DP must come before reading a field with Dx, and Dt closes the reader once n has been
      // read.
      reader.DP();
      // string.Concat of a null object gives an empty string, so a missing n yields "".
      string count = string.Concat(reader.Dx(fields.V("n")));
      reader.Dt();

      SqlColumn column = this.b.GetColumns().Get(0);

      MetaInfo info = new MetaInfo
        (-1, "", U, x.GetName(),
         x.GetAlias(), column.GetColumnName(),
         column.GetAlias(), 11,
         0, DataTypeSizes.DisplaySize(11),
         0, 0, false,
         false, false, true,
         true, false, false, null,
         null, null);

      MemoryResult rows = new MemoryResult(new MetaInfo[]{info});
      NamedRow row = kie.s();
      // The value is stored under the column's name, matching the single MetaInfo.
      row.Set(info.GetColumnName(), count);
      rows.s.Add(row);
      IResultSet result = new MemoryResultSet(rows, true);
      return result;
    }
  }

  // Reads the documents of a collection view, filtered to its columns.
  internal sealed class UeW : StatementHandler {
    private readonly UxV view;

    public UeW (IDataConnection connection, ServerConnection context, UxV collectionView): base(connection, context, null, null) {
      view = collectionView;
    }

    /// <summary>
    /// Reads a collection view. The first part of the view path names the collection. A view for
    /// which W() returns true yields each document as one DOCUMENT column. Otherwise the view's
    /// columns are read and a parser is built for them. Servers of 5.3 or later are read through
    /// cursor batches.
    /// </summary>
    protected internal override IResultSet DG() {
      s = new ezL(L, a, q, view);
      ColumnReader columnReader = new Uxz(q, L.GetCatalogName(), view);
      QueryRequest command;

      SqlTable table = new SqlTable(view.W().lb(0));
      command = new QueryRequest(U, table.GetName(), a.y);
      ColumnInfo[] columns = null;

      // The cast requires the view to be a Uxo; any other UxV throws InvalidCastException here.
      if(((Uxo) view).W()) {
        columns = new ColumnInfo[1];
        // A single column of type 16 and size 2000 holds the whole document.
        columns[0] = new MetaInfo
          (-1, null, null, null, null, "DOCUMENT", "DOCUMENT",
           16, 0, 2000, 0, 0,
           false, false, false, true,
           true, false, false, null,
           null, null);
        cqu = new UxW(a);
      } else {
        // GetColumns, filter the columns.
        columns = columnReader.iE(U, view);
        // The select built by UeS.g is used only for its column list; it is not sent.
        SqlStatement select = UeS.g(columns, table);
        cqu = new Uxm(a, FieldPathNode.m(select.GetColumns(), a.cpx[0]));
      }

      command.U = s.Di();
      command.Q = s.DN();

      IResultSet reader;

      // Same cutoff as ArraySelectExecutor: for example, 5.3 and 7.0 read batches, while 5.2 reads
      // directly through cqu.
      if(a.ServerVersion.Major > 5 || (5 == a.ServerVersion.Major && a.ServerVersion.Minor >= 3)) {
        FieldPathNode[] status = FieldPathNode.k("ok, code, errmsg, cursor.id",
                           "ok, code, errmsg, cursor.id");
        FieldPathNode firstBatch = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
        FieldPathNode nextBatch = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");
        FieldPathNode[] fields = new FieldPathNode[columns.Length];

        for(int index = 0; index < columns.Length; ++ index) {
          ColumnInfo column = columns[index];
          FieldPathNode field = FieldPathNode.e(column.GetColumnName(), column.GetColumnName(),
                         ",", a.cpx[0]);
          // Each field sits behind the status columns. For example, column 2 gets index 2 +
          // status.Length.
          field.ColumnIndex = index + status.Length;
          fields[index] = field;
        }

        ReplyParserFactory firstReader = new UxH(a, firstBatch, fields, status);
        ReplyParserFactory nextReader = new UxH(a, nextBatch, fields, status);

        reader = new Uxb(columns, new UtL(q, command, firstReader, nextReader, status.Length - 1),
                    status.Length, a);
      } else {
        reader = new Uxx(columns, new UxY(q, command, cqu), a);
      }

      IResultSet result = reader;
      return result;
    }
  }

  /// <summary>
  /// Static helpers that turn column lists and path parts into the statement and table objects used
  /// by the view handlers.
  /// </summary>
  internal sealed class UeS {
    // Builds a select statement of the given columns.
    public static SqlStatement g(ColumnInfo[] a, SqlTable c) {
      // Only column names are kept; the other metadata in a is dropped, and the statement has no
      // criteria.
      SqlSelectStatement d = new SqlSelectStatement(null);
      SqlCollection<SqlColumn> f = new SqlCollection<SqlColumn>();

      // Columns are added in array order, so select positions match the positions in a.
      for(int h = 0; h < a.Length; ++ h) {
        ColumnInfo j = a[h];
        f.Add(new SqlGeneralColumn(j.GetColumnName()));
      }

      d.SetColumns(f);
      d.SetTable(c);
      SqlStatement k = d;
      return k;
    }

    // Joins the path parts with the separator into one table name.
    public static SqlTable I(ItemList<string> a, string c) {
      // Joins the parts in order with c between them. For example, parts "a", "b", "c" with "."
      // give table "a.b.c", and an empty list gives an empty name.
      TextBuffer d = new TextBuffer();

      foreach(string f in a) {
        // The check on d.s() keeps the separator out before the first part.
        if(0 < d.s()) {
          d.Append(c);
        }

        d.Append(f);
      }

      SqlTable h = new SqlTable(d.ToString());
      SqlTable j = h;
      return j;
    }
  }

  // Reads the documents of a nested table of a collection view.
  internal sealed class UeF : StatementHandler {
    private readonly UxV view;

    public UeF (IDataConnection connection, ServerConnection context, UxV collectionView): base(connection, context, null, null) {
      view = collectionView;
    }

    /// <summary>
    /// Reads a nested table of a view. The view path parts are joined with a.cpx into one table
    /// name, which is parsed as an array table, and the rows come from its array path. There is no
    /// version branch here; the reply is always read directly through UxY.
    /// </summary>
    protected internal override IResultSet DG() {
      s = new ezL(L, a, q, view);
      ColumnReader columnReader = new Uxz(q, L.GetCatalogName(), view);
      ColumnInfo[] columns = columnReader.iE(U, view);
      QueryRequest command;

      SqlTable table = UeS.I(view.W(), a.cpx);
      ArrayTable tableInfo = ArrayTable.Parse(table);
      command = new QueryRequest(U, tableInfo.s, a.y);

      // Fields come from a select over the view's columns, so their order follows those columns.
      ArrayTableFields fields = ArrayTableFields.k(UeS.g(columns, table));
      cqu = new UxH(a, tableInfo.ArrayPath, fields.R, fields.u);

      command.U = s.Di();
      command.Q = s.DN();
      IResultSet reader = new Uxx(columns, new UxY(q, command, cqu), a);
      IResultSet result = reader;
      return result;
    }
  }

  // Inserts one document and returns its _id.
  internal sealed class InsertExecutor : StatementHandler {
    /// <summary>
    /// Built once in the static constructor and attached to generated _id columns through
    /// IdColumnMeta.
    /// </summary>
    private static ColumnInfo IdColumn = null;
    private static SqlColumnMeta IdColumnMeta = null;

    static InsertExecutor() {
      // The four strings are passed as the last ColumnInfo argument of the _id column.
      ItemList<string> typeInfo = new ItemList<string>();
      typeInfo.Add("SystemDataType");
      typeInfo.Add("bson:ObjectId");
      typeInfo.Add("__SOURCE_BSON_TYPE_NAME");
      typeInfo.Add("bson:ObjectId");
      IdColumn = new ColumnInfo
        (0, null, null, null, "_id",
         16, 0, 2000,
         0, 0, false, false,
         false, false, false, false,
         false, null, null, typeInfo);
      IdColumnMeta = new SqlColumnMeta(IdColumn);
    }

    /// <summary>
    /// Each DG call adds one row to this list, so a reused instance returns the rows of every
    /// earlier call as well.
    /// </summary>
    private readonly MemoryResult rows =
      new MemoryResult(new ColumnInfo[]{new ColumnInfo(0, new ColumnInfo
                                              ("_id",
                                               16,
                                               2000))});
    protected internal InsertExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters):
      base(connection, context, statement, parameters) { }

    /// <summary>
    /// Finds or, when a.l is set, generates the _id and writes the insert with ezm. It sends the
    /// command, throws on a reported write error, and otherwise returns the _id as a one-row
    /// result. When L is a pR, the row is also passed to its cache.
    /// </summary>
    protected internal override IResultSet DG() {
      bool hasId = false;
      SqlColumn idColumn = null;

      // Only the first column matched by StringUtil.wQ against "_id" is used.
      foreach(SqlColumn column in b.GetColumns()) {
        if(StringUtil.wQ("_id", column.GetColumnName())) {
          hasId = true;
          idColumn = column;
          break;
        }
      }

      // The generated id is added to the statement's own columns, so it is written into the
      // document and the statement is changed for later use.
      if(!hasId && a.l) {
        String id = StatementUtil.U();
        idColumn = new SqlGeneralColumn
          ("_id", new SqlValueExpression(new SqlValue
                                          (SqlValueType.STRING, id)));
        idColumn.SetMetadata(IdColumnMeta);
        b.GetColumns().Add(idColumn);
      }

      TextBuffer errors = new TextBuffer();
      s = new ezm(L, a, new NamedRow[0], errors);
      s.Dt(this.b);

      QueryRequest command = new QueryRequest(U, WireMessageBuilder.cpr, a.y);
      command.j = -1;
      command.U = s.Di();
      command.Q = s.DN();

      // Writer errors are checked only after Di and DN have filled the command.
      if(0 < errors.s()) {
        throw ErrorFormatter.R(null, "Failed to write bson, {0}", errors.ToString());
      }

      NamedRow record = kie.s();

      // Without an _id column, and with a.l false, the returned row carries no _id value.
      if(null != idColumn) {
        record.Set("_id", idColumn.GetValueExpr().Evaluate().GetValueAsString(""));
      }

      this.rows.s.Add(record);

      // Reply fields are read by position in this list: 2 is the index, 3 the code, and 4 the
      // message of the first write error.
      ReplyParserFactory fieldReader = new Uxm(a, FieldPathNode.g("ok,n,writeErrors.0.index,writeErrors.0." +
                                 "code,writeErrors.0.errmsg",
                                 "ok,n,writeErrors.0.index,writeErrors.0." +
                                 "code,writeErrors.0.errmsg"));
      UxY reader = new UxY(q, command, fieldReader);

      reader.DP();
      // errorIndex stays null when no write error came back. Code and message use "" + value, so a
      // null becomes "".
      string errorIndex = (null != reader.Dx(2)) ? "" + reader.Dx(2) : null;
      string errorCode = "" + reader.Dx(3);
      string errorMessage = "" + reader.Dx(4);
      reader.Dt();

      // When StringUtil.pv is false for errorIndex, the insert fails with the index, code and
      // message of the first write error.
      if(!StringUtil.pv(errorIndex)) {
        throw ErrorFormatter.R(null, "Error Message: index:{0}, code:{1}, errmsg: \"{2}\".",
                    errorIndex, errorCode, errorMessage);
      }

      // Only pR connections receive the cache update, which gets the whole row list and the result
      // of its Mx().
      if(L is pR) {
        zW cache = ((pR) L).hJ();
        cache.R(x, cache.lZ(), this.rows.s, this.rows.s.Mx());
      }

      IResultSet reply = new MemoryResultSet(this.rows);
      IResultSet result = reply;
      return result;
    }
  }

  // Runs a write command and returns an empty result.
  internal sealed class ArrayInsertExecutor : StatementHandler {
    /// <summary>
    /// Has no columns; each DG call adds one empty row, so the row count grows with every call on
    /// the same instance.
    /// </summary>
    private readonly MemoryResult emptyResult = new MemoryResult(new ColumnInfo[0]);

    protected internal ArrayInsertExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement, QueryParameterCollection parameters):
      base(connection, context, statement, parameters) { }

    /// <summary>
    /// Writes the statement with ezW and sends it, then reads and closes the reply. Its ok and n
    /// fields are not inspected, so a failed write is not reported here.
    /// </summary>
    protected internal override IResultSet DG() {
      s = new ezW(L, a, new NamedRow[0]);
      s.Dt(this.b);

      QueryRequest command = new QueryRequest(base.U, WireMessageBuilder.cpr, a.y);
      command.j = -1;
      command.U = s.Di();
      command.Q = s.DN();

      ReplyParserFactory fieldReader = new Uxm(a, FieldPathNode.g("ok,n", "ok,n"));
      UxY reader = new UxY(q, command, fieldReader);
      reader.DP();
      reader.Dt();

      this.emptyResult.s.Add(kie.s());

      IResultSet reply = new MemoryResultSet(this.emptyResult);
      IResultSet result = reply;
      return result;
    }
  }

  // Inserts the rows of the last result and collects the write errors.
  internal sealed class BatchInsertExecutor : StatementHandler {
    /// <summary>
    /// Taken in the constructor; the cast there requires L to be a pR, otherwise construction
    /// throws InvalidCastException.
    /// </summary>
    private readonly ResultStore resultStore;
    private readonly MemoryResult emptyResult = new MemoryResult(new EvdeFen.Sql.MetaInfo[0]);
    /// <summary>
    /// Parsed once and shared by all instances to pick index, code and errmsg out of the write
    /// errors array of the reply.
    /// </summary>
    private static readonly ArrayTableFields WriteErrorsQuery = ArrayTableFields.k(SqlParser.Parse
                                 ("SELECT index, code, errmsg FROM " +
                                  "[$cmd.writeErrors]").GetStatement());
    private static readonly ArrayTable WriteErrorsTable = ArrayTable.Parse(new SqlTable("$cmd.writeErrors"));

    public BatchInsertExecutor(IDataConnection connection, ServerConnection context, SqlStatement statement):
      base(connection, context, statement, new QueryParameterCollection()) {
      resultStore = ((pR) L).hD();
    }

    /// <summary>
    /// Takes the rows of a #TEMP table from the result store and filters them by the SELECT's
    /// WHERE. It adds generated _id values when a.l is set, writes all rows into one BsonWriter,
    /// and sends them as a single command. Write errors are stored against the rows, and the result
    /// holds one empty row per written document.
    /// </summary>
    protected internal override IResultSet DG() {
      SqlInsertStatement insert = (SqlInsertStatement) this.b;
      string tableName = insert.GetSelect().GetTableName();
      // The check ignores case, so "orders#temp" is accepted; "orders" is rejected with both table
      // names in the message.
      if(!tableName.EndsWith("#TEMP", StringComparison.OrdinalIgnoreCase)) {
        throw ErrorFormatter.R(null, "INSERT INTO {0} ... SELECT reads only the rows kept in a temporary table (name#TEMP), not {1}.", insert.GetTableName(), tableName);
      }
      resultStore.j("LastResultInfo");
      NamedRow[] records = Where(resultStore.s(tableName), insert.GetSelect().GetCriteria());
      // With no matching rows, nothing is sent and the empty result comes back.
      if(records.Length == 0) {
        return new MemoryResultSet(emptyResult);
      }

      if(a.l) {
        bool hasId = false;

        // The check covers the statement's columns, not the fields already present in the rows.
        foreach(SqlColumn column in this.b.GetColumns()) {
          if(StringUtil.wQ("_id", column.GetColumnName())) {
            hasId = true;
            break;
          }
        }

        if(!hasId) {
          // Each row gets its own call to StatementUtil.U(), and a single _id column is added to
          // the statement to carry those values.
          for(int index = 0; index < records.Length; ++ index) {
            NamedRow record = records[index];
            record.Set("_id", StatementUtil.U());
          }

          SqlColumn idColumn = new SqlGeneralColumn("_id");
          this.b.GetColumns().Add(idColumn);
        }
      }

      BsonWriter documents = new BsonWriter(null);
      s = new ezJ(L, a, records, new TextBuffer(), documents);
      s.Dt(this.b);
      // The return value is not used. The documents are collected into the BsonWriter passed to the
      // writer and sent as the command body.
      s.Di();

      QueryRequest command = new QueryRequest(base.U, WireMessageBuilder.cpr, a.y);
      command.j = -1;
      // The documents go in command.h; command.U is not set on this path.
      command.h = documents;
      command.Q = s.DN();

      ReplyParserFactory fieldReader = new UxH(a, WriteErrorsTable.ArrayPath, WriteErrorsQuery.R, WriteErrorsQuery.u);
      UxY reader = new UxY(q, command, fieldReader);
      ItemList<NamedRow> writeErrors = new ItemList<NamedRow>();
      // UUL.H fills writeErrors from the reply, and UUL.C records them against the rows in the
      // store.
      UUL.H(q, reader, writeErrors);
      reader.Dt();
      UUL.C(resultStore, records, writeErrors);

      // The rows written: all but the refused ones; an ordered insert stops at the first refusal.
      int written = records.Length - writeErrors.Count;
      // When a.cpy is false and there are errors, the count comes from parsing the
      // MemoryResultSet.c field of the first error; int.Parse throws on text that is not a number.
      // For example, 5 rows with 2 errors give 3 when a.cpy is true, while a first-error value of
      // "2" gives 2 when a.cpy is false.
      if(!a.cpy && writeErrors.Count > 0) {
        written = int.Parse(writeErrors[0].Get(MemoryResultSet.c));
      }
      // The result's row count reports the written documents; the rows themselves are empty.
      for(int index = 0; index < written; ++ index) {
        emptyResult.s.Add(kie.s());
      }
      IResultSet reply = new MemoryResultSet(emptyResult);
      IResultSet result = reply;
      return result;
    }

    // The kept rows that the SELECT's WHERE takes, their values read as text.
    private NamedRow[] Where(NamedRow[] rows, SqlConditionNode condition) {
      // A SELECT without WHERE keeps every row, in the same array.
      if(condition == null) {
        return rows;
      }
      ItemList<NamedRow> taken = new ItemList<NamedRow>();
      foreach(NamedRow row in rows) {
        // Each row builds its own columns from its name-to-position map, all with type 16. For
        // example, names a→0 and b→1 give columns [a, b]. A position outside the value count
        // throws IndexOutOfRangeException.
        ColumnInfo[] columns = new ColumnInfo[row.ty().Count];
        foreach(System.Collections.DictionaryEntry name in row.vZ()) {
          columns[(int) name.Value] = new ColumnInfo((string) name.Key, 16, 0);
        }
        RowEvaluator evaluator = new RowEvaluator(columns, L, null);
        evaluator.SetRow(row.ty().ToArray(), null);
        // Only rows for which the condition tests true are kept, in their original order.
        if(evaluator.Test(condition)) {
          taken.Add(row);
        }
      }
      return taken.ToArray();
    }
  }
}
