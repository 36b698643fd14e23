/*
 * Serves rows from a source supplied by a subclass and holds the cursor and value-reading logic
 * shared by result sets built this way. The constructor captures the statement's table and
 * columns. Initialize then resolves each column into a ColumnInfo in X through a ColumnResolver
 * and attaches a SqlColumnMeta back onto the column. Cursor moves only change RowIndex, which
 * starts at -1 before the first row. ReadValue reads either a named field from the row object
 * given to SetRowData, a binary value fetched through a configured BinaryOperation and cached per
 * row, or text from ReadColumnText handed to j[column].dV with the requested type and scale.
 */
using System;
using System.IO;
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal abstract class BaseResultSet : ResultSetBase
  {
    /// <summary>
    /// The statement may be null, in which case Table and Columns stay null and BuildMetadata
    /// builds an empty X.
    /// </summary>
    protected internal Sql.SqlStatement Statement;
    protected internal Sql.SqlTable Table;
    protected internal Sql.SqlCollection<Sql.SqlColumn> Columns;
    /// <summary>
    /// Names used by ReadValue to read straight from the row object set by SetRowData. They are
    /// built once, on the first SetRowData. A null entry, or a null array, sends the read to
    /// ReadColumnText instead.
    /// </summary>
    protected internal String[] ColumnNames;
    protected internal ColumnResolver Resolver;
    /// <summary>
    /// Zero-based current row. It is -1 before the first row and after RestoreState or Close, and
    /// GetRow returns it unchanged.
    /// </summary>
    protected internal int RowIndex;
    /// <summary>
    /// When true, SourceResultSet.ReplaceSource does not call jSP on the old source.
    /// PagedResultSet.EnableCache sets it before saving page states.
    /// </summary>
    protected internal bool PreserveSource;
    /// <summary>
    /// Row count of the current source, used as the upper bound by Next and Absolute and by
    /// PagedResultSet when it advances its row offset.
    /// </summary>
    public abstract override int RowCount();
    /// <summary>
    /// Installs a new page of rows. Callers pass the object a PageFetcher returned, and both
    /// implementations move the cursor back to -1.
    /// </summary>
    internal abstract void ReplaceSource(Object source);
    /// <summary>
    /// Raw text of a column in the current row. ReadValue calls it only when no ColumnNames entry
    /// applies.
    /// </summary>
    protected internal abstract String ReadColumnText(int column);
    /// <summary>
    /// ResultSetBase gets no inner result set here, because rows come from the subclass through
    /// RowCount and ReadColumnText.
    /// </summary>
    protected internal BaseResultSet(DataContext context, Sql.SqlStatement statement)
      : base(context, (EvdeFen.Sql.IResultSet) null)
    {
      this.Statement = statement;
      if (statement != null)
      {
        this.Table = statement.GetTable();
        this.Columns = statement.GetColumns();
      }
      else
      {
        this.Table = (Sql.SqlTable) null;
        this.Columns = (Sql.SqlCollection<Sql.SqlColumn>) null;
      }
      // GetRowsAffected reports -1 until SetRowsAffected is called.
      this.rowsAffected = -1;
      this.RowIndex = -1;
      this.cachedRow = -1;
      this.cachedColumn = -1;
      this.ColumnNames = (String[]) null;
    }

    /// <summary>
    /// Creates a SchemaColumnResolver only when SetResolver has not supplied one, passing the
    /// result of h.SQ for FlexibleSchema. It then builds X from Columns before calling base.y(). A
    /// column the resolver cannot match throws here, so values can only be read after this
    /// succeeds.
    /// </summary>
    public virtual void Initialize(LookupTable<String, ColumnInfoList> columnInfos)
    {
      if (this.Resolver == null)
        this.Resolver = (ColumnResolver) new SchemaColumnResolver(this.h, this.Statement, columnInfos, this.h.SQ(Sql.DbOptions.FlexibleSchema, false));
      this.BuildMetadata(this.Columns);
      base.y();
    }

    public void SetPreserveSource(bool value)
    {
      this.PreserveSource = value;
    }

    public void SetRowsAffected(int value)
    {
      this.rowsAffected = value;
    }

    public void SetResolver(ColumnResolver resolver)
    {
      this.Resolver = resolver;
    }
    private int rowsAffected;

    /// <summary>
    /// ColumnNames is computed only on the first call, so later rows reuse names derived from the
    /// column metadata as it was then.
    /// </summary>
    public void SetRowData(JsonNodeBuilder row)
    {
      this.rowData = row;
      if (this.ColumnNames != null)
        return;
      this.BuildColumnNames();
    }

    /// <summary>
    /// The base keeps no page state and returns null. CachedResultSet overrides this so
    /// PagedResultSet can store and restore whole pages.
    /// </summary>
    public virtual Object SaveState()
    {
      return (Object) null;
    }

    /// <summary>
    /// The binary cache is keyed only by row index, so it is dropped here. Otherwise a cached value
    /// from the same row index of another page could be returned for the restored page.
    /// </summary>
    public virtual void RestoreState(Object state)
    {
      this.RowIndex = -1;
      this.binaryStream = (ByteSource2) null;
      this.cachedRow = -1;
      this.cachedColumn = -1;
      this.binaryCache = (Object[]) null;
    }

    /// <summary>
    /// From RowIndex 0 or -1 this returns false and the cursor does not move.
    /// </summary>
    public override bool Previous()
    {
      if (this.RowIndex <= 0)
        return false;
      --this.RowIndex;
      return true;
    }
    private BinaryOperation binaryOperation;

    /// <summary>
    /// With 3 rows, RowIndex goes -1, 0, 1, 2. At 2 the test 2 &gt;= 3 - 1 returns false and leaves
    /// the cursor on the last row. With 0 rows the first call fails because -1 &gt;= -1.
    /// </summary>
    public override bool Next()
    {
      int count = this.RowCount();
      if (this.C != null)
        this.C.Log(6, (Sql.ILogModule) LogModules.Dj, "QueryRS.Cursor: {0} of {1}", new Object[2]
        {
          (Object) (this.RowIndex + 1),
          (Object) count
        });
      if (this.RowIndex >= count - 1)
        return false;
      ++this.RowIndex;
      return true;
    }

    /// <summary>
    /// Accepts -1, meaning before the first row, up to count - 1. Any other index throws instead of
    /// returning false.
    /// </summary>
    public override bool Absolute(int index)
    {
      int count = this.RowCount();
      if (index >= -1 && index < count)
      {
        this.RowIndex = index;
        return true;
      }
      throw new ConnectorException("QueryResultSet", ErrorFactory2.J("Index out of range: The index must be between 1 and {0}.", new Object[2]
      {
        (Object) 0,
        (Object) count
      }));
    }

    /// <summary>
    /// After this, RowIndex is -1, so a later GetValue throws at the guard in ReadValue instead of
    /// reading released state.
    /// </summary>
    public override void Close()
    {
      this.Statement = (Sql.SqlStatement) null;
      this.Table = (Sql.SqlTable) null;
      this.Columns = (Sql.SqlCollection<Sql.SqlColumn>) null;
      this.rowsAffected = -1;
      this.RowIndex = -1;
      this.rowData = (JsonNodeBuilder) null;
      this.Resolver = (ColumnResolver) null;
      this.ReleaseBinary();
      base.Close();
    }

    /// <summary>
    /// -99 tells ReadValue to use the column's own type from X. A scale of -1 tells it to take the
    /// scale from metadata when the type needs one.
    /// </summary>
    public override Object GetValue(int column)
    {
      return this.ReadValue(column, -99, -1);
    }

    public override Object GetValue(int column, int dataType)
    {
      return this.ReadValue(column, dataType, -1);
    }

    public override int GetRowsAffected()
    {
      return this.rowsAffected;
    }

    public override int GetRow()
    {
      return this.RowIndex;
    }
    private int cachedRow;
    private int cachedColumn;

    /// <summary>
    /// Reads the SqlColumnMeta that BuildMetadata attached to each column. Only columns for which
    /// AttributeMatcher.DT(ExtensionType) is false get a name here; the rest stay null and are read
    /// as text.
    /// </summary>
    private void BuildColumnNames()
    {
      int length = this.Columns.Size();
      this.ColumnNames = new String[length];
      for (int index = 0; index < this.Columns.Size(); ++index)
      {
        Sql.SqlColumnMeta metadata = this.Columns.Get(index).GetMetadata();
        if (!AttributeMatcher.DT(metadata.ExtensionType))
          this.ColumnNames[index] = metadata.GetInfo().GetColumnName();
      }
    }
    private Object[] binaryCache;

    /// <summary>
    /// Resolves every statement column against Table through the resolver. An unresolved column
    /// throws, naming its alias if it has one, otherwise its column name. The table alias is taken
    /// from the column's own table, then from the statement's table, and finally falls back to the
    /// resolved table name.
    /// </summary>
    private void BuildMetadata(Sql.SqlCollection<Sql.SqlColumn> columns)
    {
      int length = columns != null ? columns.Size() : 0;
      this.X = new Sql.ColumnInfo[length];
      for (int index1 = 0; index1 < length; ++index1)
      {
        Sql.SqlColumn column = columns.Get(index1);
        Sql.ColumnInfo columnInfo = this.Resolver.WB(this.Table, column);
        if (columnInfo == null)
          throw ErrorFactory2.D("", "The column '{0}' was not found.", new Object[1]
          {
            !column.HasAlias() ? (Object) column.GetColumnName() : (Object) column.GetAlias()
          });
        String s1 = columnInfo.GetTableName();
        String s2;
        // When DT holds for the resolved table name, both the table name and the alias are stored
        // as null in the MetaInfo.
        if (AttributeMatcher.DT(s1))
        {
          s1 = (String) null;
          s2 = (String) null;
        }
        else
        {
          Sql.SqlTable sqlTable = column.GetTable();
          if (sqlTable == null)
            sqlTable = this.Statement.GetTable();
          s2 = sqlTable == null ? s1 : sqlTable.GetAlias();
        }
        this.X[index1] = Sql.MetaInfo.CreateFrom(index1, s1, s2, columnInfo.GetColumnName(), column.GetAlias(), columnInfo);
        // BuildColumnNames and CachedResultSet.BuildBindings later read the metadata attached
        // here.
        column.SetMetadata(this.CreateColumnMeta(column, this.X[index1]));
      }
    }
    private JsonNodeBuilder rowData;

    /// <summary>
    /// Decides OriginalName, the name later used to find the column's value in a row. It starts as
    /// the resolved column name. It may become the internalcolumnname extra info when
    /// UseInternalName is on. It is replaced by the lowercased alias for every column that is not a
    /// SqlGeneralColumn, or under SourceResolvesAliases for an aliased column. For example, a
    /// formula column aliased Total ends with OriginalName total.
    /// </summary>
    private Sql.SqlColumnMeta CreateColumnMeta(Sql.SqlColumn column, Sql.ColumnInfo info)
    {
      Sql.SqlColumnMeta sqlColumnMeta = new Sql.SqlColumnMeta(info);
      sqlColumnMeta.OriginalName = sqlColumnMeta.GetInfo().GetColumnName();
      String str1 = column.GetAlias();
      if (AttributeMatcher.DT(sqlColumnMeta.OriginalName))
        sqlColumnMeta.OriginalName = "";
      if (AttributeMatcher.DT(str1))
        str1 = "";
      String lower = str1.ToLower();
      // A usable extension extra info becomes ExtensionType. This sends the column to row-object
      // reads in BuildColumnNames and to key bindings in CachedResultSet.
      String extraInfo1 = sqlColumnMeta.GetInfo().GetExtraInfo("extension");
      if (!AttributeMatcher.DT(extraInfo1))
        sqlColumnMeta.ExtensionType = extraInfo1;
      String str2 = sqlColumnMeta.GetInfo().GetTableName();
      // When the info carries no table name, the result set's own table name is used for the
      // internal-name check.
      if (AttributeMatcher.DT(str2) && this.Table != null)
        str2 = this.Table.GetName();
      if (this.h != null && !AttributeMatcher.DT(str2) && this.h.SQ(Sql.DbOptions.UseInternalName, false) && !NameHelper.h(str2))
      {
        string extraInfo2 = (string) info.GetExtraInfo("internalcolumnname");
        if (!AttributeMatcher.DT(extraInfo2))
          sqlColumnMeta.OriginalName = extraInfo2;
      }
      if (!(column is Sql.SqlGeneralColumn))
        sqlColumnMeta.OriginalName = lower;
      if (this.h.SQ(Sql.DbOptions.SourceResolvesAliases, false) && this.Table != null && !NameHelper.h(this.Table.GetName()) && column.HasAlias())
        sqlColumnMeta.OriginalName = lower;
      return sqlColumnMeta;
    }

    /// <summary>
    /// Requires a successful Next or Absolute first. The lookup order is a named field of rowData,
    /// then a binary fetch for qualifying columns, then text conversion. If conversion fails and
    /// y(dataType) holds, the error is logged and null is returned. Otherwise it throws, including
    /// the raw text and inner exception only when v is false.
    /// </summary>
    private Object ReadValue(int column, int dataType, int scale)
    {
      if (this.RowIndex == -1)
        throw new ConnectorException("CBaseResultSet", ErrorFactory2.J("You must iterate through the result set and check for the next row before reading from it.", Array.Empty<Object>()));
      Sql.ColumnInfo columnInfo = (Sql.ColumnInfo) null;
      if (dataType == -99)
      {
        columnInfo = this.X[column];
        dataType = columnInfo.GetDataType();
      }
      // The unsigned cast folds a range test into one compare. Only 7 and 8 give 0 or 1, while 6
      // wraps to a huge value. For those types and 15, a scale of -1 is replaced by the column's
      // metadata scale.
      if ((uint) (dataType - 7) <= 1U || dataType == 15)
      {
        if (scale == -1)
        {
          if (columnInfo == null)
            columnInfo = this.X[column];
          scale = columnInfo.GetScale();
        }
      }
      // A named column is read straight from rowData. This bypasses both the requested dataType
      // and conversion.
      if (this.ColumnNames != null)
      {
        String str = this.ColumnNames[column];
        if (!AttributeMatcher.DT(str))
          return this.rowData.jlu(str);
      }
      String text = this.ReadColumnText(column);
      if (columnInfo == null)
        columnInfo = this.X[column];
      // The binary path needs a requested type of 1, a stored type of 1, a binary data type of 3
      // and a configured BinaryOperation. Otherwise the text goes through normal conversion.
      if (dataType == 1 && columnInfo.GetDataType() == 1 && columnInfo.GetBinaryDataType() == (short) 3)
      {
        BinaryOperation operation = this.GetBinaryOperation();
        if (operation != null)
          return this.ReadBinaryValue(operation, columnInfo, column, text);
      }
      try
      {
        return this.j[column].dV(text, dataType, scale);
      }
      catch (Exception ex)
      {
        TextBuffer message = new TextBuffer();
        if (this.v)
          message.jFF("Error obtaining value for column '" + columnInfo.GetColumnName() + "'. ");
        else
          message.jFF("Error obtaining value '" + text + "' for column '" + columnInfo.GetColumnName() + "'. ");
        message.jFF("Failed to convert  to datatype: '" + NameHelper.y(dataType) + "'. The original datatype of the column is: '" + NameHelper.y((int) columnInfo.GetDataType()) + "'.");
        if (!this.v)
          message.jFF(" Original Exception: " + AttributeMatcher.fy(ex));
        if (this.y(dataType))
        {
          if (this.C != null)
            this.C.Log(0, (Sql.ILogModule) LogModules.DD, message.ToString(), Array.Empty<Object>());
          return (Object) null;
        }
        if (this.v)
          throw new ConnectorException("", message.ToString());
        throw new ConnectorException("", message.ToString(), ex);
      }
    }

    /// <summary>
    /// Caches binary values for one row. The array is rebuilt whenever GetRow differs from
    /// cachedRow. A cached byte[] is returned unchanged. DBNull.Value marks a column already
    /// fetched as null, so it is not fetched again. A miss wraps the text as the Value parameter
    /// for operation.dQ, which is only called when h is a ConnectionContext2.
    /// </summary>
    private Object ReadBinaryValue(BinaryOperation operation, Sql.ColumnInfo info, int column, String text)
    {
      Object value = (Object) null;
      if (this.binaryCache == null || this.cachedRow != this.GetRow())
      {
        this.binaryCache = new Object[this.GetColumnCount()];
      }
      else
      {
        value = this.binaryCache[column];
        if (value is byte[])
          return value;
        if (value == DBNull.Value)
          return (Object) null;
      }
      JsonNodeBuilder parameters = JsonObjectFactory.T();
      parameters.cB("Value", (Object) text);
      if (this.h is ConnectionContext2)
        value = operation.dQ((ConnectionContext2) this.h, info, parameters);
      this.cachedRow = this.GetRow();
      this.cachedColumn = column;
      if (value != null)
      {
        // The stream is read in 1024-byte chunks until D returns 0 or less. It is then closed with
        // jkk, so the cached value is a plain byte array.
        MemoryStream memoryStream = new MemoryStream();
        ByteSource2 stream = (ByteSource2) value;
        byte[] buffer = new byte[1024];
        while (true)
        {
          int num = stream.D(buffer, 0, 1024);
          if (num > 0)
            memoryStream.Write(buffer, 0, num);
          else
            break;
        }
        stream.jkk();
        value = (Object) memoryStream.ToArray();
      }
      this.binaryCache[column] = value == null ? (Object) DBNull.Value : value;
      return value;
    }
    private ByteSource2 binaryStream;

    /// <summary>
    /// Errors while closing the stream are swallowed so Close can go on to base.Close. The row
    /// cache is cleared whether or not a stream was held.
    /// </summary>
    private void ReleaseBinary()
    {
      if (this.binaryStream != null)
      {
        try
        {
          this.binaryStream.jkk();
        }
        catch (Exception)
        {
        }
        finally
        {
          this.binaryStream = (ByteSource2) null;
        }
      }
      this.cachedRow = -1;
      this.cachedColumn = -1;
      this.binaryCache = (Object[]) null;
    }

    /// <summary>
    /// Creates the BinaryOperation once from the Type stored in the BinaryDataOperation option and
    /// reuses it. With no option set it returns null, and the option is read again on the next
    /// binary read.
    /// </summary>
    private BinaryOperation GetBinaryOperation()
    {
      if (this.binaryOperation == null)
      {
        Object dbOption = this.h.GetDbOption(Sql.DbOptions.BinaryDataOperation);
        if (dbOption != null)
          this.binaryOperation = (BinaryOperation) Activator.CreateInstance((Type) dbOption);
      }
      return this.binaryOperation;
    }
  }
}
