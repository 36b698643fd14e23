/*
 * Presents the statement's columns over an inner result set, mapping each column to an inner
 * column ordinal or evaluating a formula for it. Initialize must follow any setters. It ensures a
 * RowStateTracker and FormulaBuilder, fills X and the formulas array in BuildColumns, then builds
 * the ordinal map from the inner metadata in BuildColumnMaps, which relies on the formulas array.
 * Cursor moves go to the inner set after clearing the row state, with rowPosition kept in step.
 * Binary reads are forwarded when the inner set supports them, and inner failures are rethrown as
 * ConnectorException.
 */
using System;
using System.Text;
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal sealed class MappedResultSet : ResultSetBase, IRowObserver, IBinaryColumnSource
  {
    private Sql.SqlStatement statement;
    private Sql.SqlTable table;
    private Sql.SqlCollection<Sql.SqlColumn> columns;
    /// <summary>
    /// One entry per statement column. InnerOrdinal -1 means the value comes from the formula at
    /// the same index.
    /// </summary>
    private MappedResultSet.ColumnMap[] columnMaps;
    private Sql.IFormula[] formulas;
    /// <summary>
    /// Passed to formulas during evaluation and cleared before each cursor move, so per-row state
    /// never carries over to another row.
    /// </summary>
    private RowStateTracker rowState;
    private FormulaBuilder formulaBuilder;
    private ColumnResolver resolver;
    /// <summary>
    /// When true, general columns are matched to inner columns by alias instead of by column name.
    /// </summary>
    private bool useAliasNames;
    /// <summary>
    /// Follows the inner cursor. It is -1 before the first row and changes only when the inner move
    /// succeeds.
    /// </summary>
    private int rowPosition;

    public MappedResultSet(DataContext context, Sql.SqlStatement statement, Sql.IResultSet inner)
      : base(context, inner)
    {
      this.statement = statement;
      if (this.statement != null)
      {
        this.table = this.statement.GetTable();
        this.columns = this.statement.GetColumns();
      }
      this.useAliasNames = false;
      this.rowPosition = -1;
    }

    public void SetFormulaBuilder(FormulaBuilder builder)
    {
      this.formulaBuilder = builder;
    }

    public void SetResolver(ColumnResolver resolver)
    {
      this.resolver = resolver;
    }

    public void SetRowState(RowStateTracker tracker)
    {
      this.rowState = tracker;
    }

    public void SetUseAliasNames(bool value)
    {
      this.useAliasNames = value;
    }

    /// <summary>
    /// D(this) is called even when the tracker came from SetRowState.
    /// </summary>
    public void Initialize()
    {
      if (this.rowState == null)
        this.rowState = new RowStateTracker(this.h, this.statement, this._innerRS.GetMetadata());
      this.rowState.D(this);
      if (this.formulaBuilder == null)
        this.formulaBuilder = new FormulaBuilder();
      this.BuildColumns(this.columns);
      this.BuildColumnMaps();
    }

    public int GetRowPosition()
    {
      return this.rowPosition;
    }

    /// <summary>
    /// Row state is cleared even when the inner move then fails.
    /// </summary>
    public override bool Previous()
    {
      if (this.x)
        return false;
      try
      {
        this.rowState.ClearRowState();
        if (this._innerRS.Previous())
        {
          --this.rowPosition;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
      }
    }

    public override bool Next()
    {
      if (this.x)
        return false;
      try
      {
        this.rowState.ClearRowState();
        if (this._innerRS.Next())
        {
          ++this.rowPosition;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
      }
    }

    /// <summary>
    /// rowPosition takes the requested index only when the inner set accepts it.
    /// </summary>
    public override bool Absolute(int index)
    {
      if (this.x)
        return false;
      try
      {
        this.rowState.ClearRowState();
        if (this._innerRS.Absolute(index))
        {
          this.rowPosition = index;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
      }
    }

    public override void Close()
    {
      if (this.x)
        return;
      this.table = (Sql.SqlTable) null;
      this.columns = (Sql.SqlCollection<Sql.SqlColumn>) null;
      this.X = (Sql.ColumnInfo[]) null;
      this.j = null;
      this.columnMaps = (MappedResultSet.ColumnMap[]) null;
      this.rowState.ClearRowState();
      this.rowState = (RowStateTracker) null;
      this.rowPosition = -1;
      base.Close();
    }

    public override Object GetValue(int column)
    {
      return this.ReadValue(column, -99, -1);
    }

    public override Object GetValue(int column, int dataType)
    {
      return this.ReadValue(column, dataType, -1);
    }

    /// <summary>
    /// Formula columns have InnerOrdinal -1 and so give false. A mapped column needs an inner set
    /// that implements IBinaryColumnSource and accepts that ordinal and type.
    /// </summary>
    public bool CanReadBinary(int column, int dataType)
    {
      return this.columnMaps != null && this.columnMaps[column].InnerOrdinal > -1 && (this._innerRS is IBinaryColumnSource && ((IBinaryColumnSource) this._innerRS).CanReadBinary(this.columnMaps[column].InnerOrdinal, dataType));
    }

    /// <summary>
    /// Casts the inner set without checking, so callers are expected to have received true from
    /// CanReadBinary for the column.
    /// </summary>
    public bool ReadBinary(int column, out byte[] buffer, out int offset, out int length, out Encoding encoding)
    {
      return ((IBinaryColumnSource) this._innerRS).ReadBinary(this.columnMaps[column].InnerOrdinal, out buffer, out offset, out length, out encoding);
    }

    /// <summary>
    /// A formula column keeps its formula only when it is not bound to a server-side function.
    /// Otherwise formulas[i] stays null, it gets info from CreateColumnInfo, and BuildColumnMaps
    /// later looks it up among the inner columns by alias. A constant column uses its formula when
    /// the builder returns one.
    /// </summary>
    private void BuildColumns(Sql.SqlCollection<Sql.SqlColumn> columns)
    {
      int capacity = columns == null ? 0 : columns.Size();
      this.X = new Sql.ColumnInfo[capacity];
      this.formulas = new Sql.IFormula[capacity];
      for (int index1 = 0; index1 < capacity; ++index1)
      {
        Sql.SqlColumn column = columns.Get(index1);
        Sql.SqlTable table = column.GetTable();
        Sql.ColumnInfo columnInfo = null;
        string tableAlias = table == null ? null : table.GetAlias();
        if (column is Sql.SqlFormulaColumn)
        {
          Sql.IFormula formula = this.formulaBuilder.Build(column);
          Sql.IFunction serverFunction = null;
          if (formula is FormulaBinding)
            serverFunction = ((FormulaBinding) formula).GetFunction(this.rowState);
          if (serverFunction == null || !serverFunction.IsServerSideFunction())
          {
            columnInfo = this.CreateFormulaColumnInfo(index1, tableAlias, column, formula);
            this.formulas[index1] = formula;
          }
        }
        else if (column is Sql.SqlConstantColumn)
        {
          this.formulas[index1] = this.formulaBuilder.Build(column);
          if (this.formulas[index1] != null)
            columnInfo = this.CreateFormulaColumnInfo(index1, tableAlias, column, this.formulas[index1]);
        }
        if (columnInfo == null)
          columnInfo = this.CreateColumnInfo(index1, tableAlias, column);
        this.X[index1] = columnInfo;
      }
    }

    /// <summary>
    /// Mapped columns read from the inner set, passing the column's declared type from X when no
    /// type is requested. Formula columns are evaluated against rowState and the inner set. With
    /// -99, or when the requested type equals the formula's result type, the raw result is
    /// returned; otherwise the client converter converts it.
    /// </summary>
    private object ReadValue(int column, int dataType, int scale)
    {
      // A null inner set yields null instead of throwing.
      if (this._innerRS == null)
        return (object) null;
      int innerOrdinal = this.columnMaps[column].InnerOrdinal;
      object obj;
      if (innerOrdinal > -1)
      {
        try
        {
          if (dataType == -99)
          {
            Sql.ColumnInfo columnInfo = this.X[column];
            obj = columnInfo == null ? this._innerRS.GetValue(innerOrdinal) : this._innerRS.GetValue(innerOrdinal, (int) columnInfo.GetDataType());
          }
          else
            obj = this._innerRS.GetValue(innerOrdinal, dataType);
        }
        catch (Exception ex)
        {
          throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
        }
      }
      else
      {
        Sql.IFormula formula = this.formulas[column];
        try
        {
          obj = formula.Evaluate(this.rowState, this._innerRS);
        }
        catch (Exception ex)
        {
          if (this.C != null)
            this.C.Log(0, (Sql.ILogModule) LogModules.Dj, ex);
          throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
        }
        if (dataType == -99)
          return obj;
        Sql.ResultDataType resultDataType;
        try
        {
          resultDataType = formula.GetResultDataType(this.rowState);
        }
        catch (Exception ex)
        {
          if (this.C != null)
            this.C.Log(0, (Sql.ILogModule) LogModules.Dj, ex);
          throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
        }
        if (dataType == resultDataType.DataType)
          return obj;
        try
        {
          return this.rowState.GetClientConverter().GetValueAsObject(obj, dataType, scale, (string) null);
        }
        catch (Exception ex)
        {
          // A conversion failure returns null after logging when y(dataType) holds. Otherwise,
          // when v is false the original exception is rethrown. When v is true, a message naming
          // the function and both types is thrown without the inner exception.
          if (this.y(dataType))
          {
            if (this.C != null)
              this.C.Log(0, (Sql.ILogModule) LogModules.Dj, ex);
            return (object) null;
          }
          if (!this.v)
            throw;
          TextBuffer message = new TextBuffer();
          message.jFF("Error obtaining value for column '" + formula.GetFunction(this.rowState).GetName() + "'. ");
          message.jFF("Failed to convert  to datatype: '" + NameHelper.y(dataType) + "'. The original datatype of the column is: '" + NameHelper.y((int) resultDataType.DataType) + "'.");
          throw new ConnectorException("", message.ToString());
        }
      }
      return obj;
    }

    /// <summary>
    /// Indexes the inner metadata by lowercased alias, or column name when there is no alias. For
    /// join queries the key is prefixed with the lowercased table alias, taken from the info or
    /// else this table. The first ordinal wins for duplicate keys. Each non-formula statement
    /// column then builds a key of the same shape. Example: in a join, inner column ID with table
    /// alias A at position 2 gives key a.id, and a general column ID on table A finds ordinal 2.
    /// </summary>
    private void BuildColumnMaps()
    {
      bool isJoinQuery = this.statement != null && this.statement.IsJoinQuery();
      HeaderCollection ordinals = (HeaderCollection) null;
      if (this._innerRS != null)
      {
        try
        {
          Sql.ColumnInfo[] metadata = this._innerRS.GetMetadata();
          if (metadata != null && metadata.Length != 0)
          {
            ordinals = new HeaderCollection();
            int num = 0;
            foreach (Sql.ColumnInfo columnInfo in metadata)
            {
              string str1 = columnInfo.GetColumnAlias() != null ? columnInfo.GetColumnAlias().ToLower() : columnInfo.GetColumnName().ToLower();
              if (isJoinQuery)
              {
                string str2 = columnInfo.GetTableAlias();
                if (AttributeMatcher.DT(str2))
                {
                  Sql.SqlTable sqlTable = this.table;
                  str2 = sqlTable != null ? sqlTable.GetAlias() : (string) null;
                }
                string str3;
                if (AttributeMatcher.DT(str2))
                  str3 = str1;
                else
                  str3 = str2.ToLower() + "." + str1;
                if (!ordinals.ContainsKey((object) str3))
                  ordinals.J(str3, (object) num);
              }
              else if (!ordinals.ContainsKey((object) str1))
                ordinals.J(str1, (object) num);
              ++num;
            }
          }
        }
        catch (Exception ex)
        {
          // A failure reading inner metadata aborts the mapping with a ConnectorException.
          throw new ConnectorException("WrapperResultSet", ExceptionHelper.L(ex), ex);
        }
      }
      Sql.SqlTable sqlTable1 = this.table;
      int num1 = this.columns == null ? 0 : this.columns.Size();
      this.columnMaps = new MappedResultSet.ColumnMap[num1];
      for (int index = 0; index < num1; ++index)
      {
        Sql.SqlColumn sqlColumn = this.columns.Get(index);
        string columnName = sqlColumn.GetColumnName();
        // Formula-backed columns never map to an inner column.
        if (this.formulas[index] != null)
        {
          this.columnMaps[index] = new MappedResultSet.ColumnMap(-1, columnName);
        }
        else
        {
          int num2 = -1;
          if (ordinals != null)
          {
            object obj1 = (object) null;
            if (sqlColumn is Sql.SqlGeneralColumn)
            {
              string str1 = !this.useAliasNames ? sqlColumn.GetColumnName() : sqlColumn.GetAlias();
              if (isJoinQuery)
              {
                Sql.SqlTable sqlTable2 = sqlColumn.GetTable();
                if (sqlTable2 == null)
                  sqlTable2 = sqlTable1;
                if (sqlTable2 != null)
                {
                  string str2 = sqlTable2.GetAlias();
                  if (!AttributeMatcher.DT(str2))
                    str1 = str2.ToLower() + "." + str1;
                }
              }
              if (str1 != null)
                obj1 = ordinals.G(str1.ToLower());
            }
            else if (sqlColumn is Sql.SqlFormulaColumn)
            {
              string alias = sqlColumn.GetAlias();
              if (isJoinQuery && sqlTable1 != null)
              {
                string str = sqlTable1.GetAlias();
                if (!AttributeMatcher.DT(str))
                  alias = str.ToLower() + "." + alias;
              }
              obj1 = ordinals.G(alias.ToLower());
            }
            else
            {
              // Columns that are neither general nor formula use their own alias, or else the
              // column alias the resolver reports.
              Sql.SqlTable table = sqlColumn.GetTable();
              if (table == null)
                table = sqlTable1;
              string columnAlias = sqlColumn.GetAlias();
              if (columnAlias == null)
                columnAlias = this.resolver.WB(table, (Sql.SqlColumn) sqlColumn).GetColumnAlias();
              string str1 = columnAlias;
              if (isJoinQuery)
              {
                string str2 = table.GetAlias();
                if (!AttributeMatcher.DT(str2))
                  str1 = str2.ToLower() + "." + str1;
              }
              obj1 = ordinals.G(str1.ToLower());
            }
            if (obj1 != null)
              num2 = (int) obj1;
          }
          this.columnMaps[index] = new MappedResultSet.ColumnMap(num2, columnName);
        }
      }
    }

    /// <summary>
    /// Built only from the formula's result type and the column alias. Catalog and schema are empty
    /// strings, table name and alias are null, and the column is marked nullable and read-only.
    /// </summary>
    private Sql.ColumnInfo CreateFormulaColumnInfo(int index, String tableAlias, Sql.SqlColumn column, Sql.IFormula formula)
    {
      Sql.ResultDataType resultDataType = formula.GetResultDataType(this.rowState);
      return (Sql.ColumnInfo) new Sql.MetaInfo(index, "", "", (string) null, (string) null, column.GetAlias(), column.GetAlias(), resultDataType.DataType, (short) 0, resultDataType.ColumnSize, resultDataType.Precision, resultDataType.Scale, false, false, false, true, true, false, false, (string) null, (string) null, null);
    }

    /// <summary>
    /// Tries the resolver without a table, then with this.table, and returns null if neither
    /// resolves. General columns are named by column name, others by alias; when both are null the
    /// resolved names are used. For join queries the info is forced nullable and loses its key and
    /// auto-increment flags, while other queries copy them.
    /// </summary>
    private Sql.ColumnInfo CreateColumnInfo(int index, string tableAlias, Sql.SqlColumn column)
    {
      Sql.ColumnInfo columnInfo = this.resolver.WB((Sql.SqlTable) null, column);
      if (columnInfo == null)
        columnInfo = this.resolver.WB(this.table, column);
      string columnName = column is Sql.SqlGeneralColumn ? column.GetColumnName() : column.GetAlias();
      string alias = column.GetAlias();
      if (columnName == null && alias == null && columnInfo != null)
      {
        columnName = columnInfo.GetColumnName();
        alias = columnInfo.GetColumnAlias();
      }
      if (columnInfo != null)
      {
        if (this.statement.IsJoinQuery())
          return (Sql.ColumnInfo) new Sql.MetaInfo(index, columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName(), tableAlias, columnName, alias, columnInfo.GetDataType(), columnInfo.GetBinaryDataType(), columnInfo.GetColumnSize(), columnInfo.GetPrecision(), columnInfo.GetScale(), columnInfo.GetIsDbGenerated(), columnInfo.GetIsOwnedByDB(), columnInfo.GetIsHidden(), true, columnInfo.GetIsReadonly(), false, false, columnInfo.GetDescription(), columnInfo.GetReference(), Sql.InfoUtilities.CloneExtraInfo(columnInfo));
        return (Sql.ColumnInfo) new Sql.MetaInfo(index, columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName(), tableAlias, columnName, alias, columnInfo.GetDataType(), columnInfo.GetBinaryDataType(), columnInfo.GetColumnSize(), columnInfo.GetPrecision(), columnInfo.GetScale(), columnInfo.GetIsDbGenerated(), columnInfo.GetIsOwnedByDB(), columnInfo.GetIsHidden(), columnInfo.GetIsNullable(), columnInfo.GetIsReadonly(), columnInfo.GetIsKey(), columnInfo.GetIsAutoIncrement(), columnInfo.GetDescription(), columnInfo.GetReference(), Sql.InfoUtilities.CloneExtraInfo(columnInfo));
      }
      return (Sql.ColumnInfo) null;
    }

    /// <summary>
    /// Link from a statement column to the inner column that supplies its value, or -1 for a
    /// formula.
    /// </summary>
    private sealed class ColumnMap
    {
      public readonly int InnerOrdinal;
      public readonly string ColumnName;

      public ColumnMap(int innerOrdinal, string columnName)
      {
        this.InnerOrdinal = innerOrdinal;
        this.ColumnName = columnName;
      }
    }
  }
}
