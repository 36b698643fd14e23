/*
 * Serves rows from a RowSource, reading each cell's text by current row index and column through
 * QB, and the row count through jSY. ReplaceSource installs a new page, calling jSP on the
 * previous source unless PreserveSource is set, then rewinds the cursor to -1.
 */
using System;
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal sealed class SourceResultSet : BaseResultSet
  {
    private RowSource source;

    public SourceResultSet(DataContext context, Sql.SqlStatement statement, RowSource source)
      : base(context, statement)
    {
      this.source = source;
    }

    public override void Initialize(LookupTable<string, ColumnInfoList> columnInfos)
    {
      base.Initialize(columnInfos);
    }

    public override int RowCount()
    {
      if (this.source != null)
        return this.source.jSY();
      return 0;
    }

    protected internal override String ReadColumnText(int column)
    {
      if (this.source != null)
        return this.source.QB(this.RowIndex, column);
      return (String) null;
    }

    internal override void ReplaceSource(Object source)
    {
      if (this.source != null && !this.PreserveSource)
        this.source.jSP();
      this.source = (RowSource) source;
      this.Absolute(-1);
    }
  }
}
