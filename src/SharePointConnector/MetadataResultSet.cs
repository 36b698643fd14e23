/*
 * Wraps an inner result set and sets X to the column metadata the caller supplies.
 */
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal sealed class MetadataResultSet : ResultSetBase
  {
    public MetadataResultSet(DataContext context, Sql.IResultSet inner, Sql.ColumnInfo[] metadata)
      : base(context, inner)
    {
      this.X = metadata;
    }
  }
}
