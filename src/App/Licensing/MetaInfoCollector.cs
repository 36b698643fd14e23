/*
 * Builds a ColumnInfoSet that describes a query's result columns, with one CollectColumn call per
 * selected column. Each call picks a table name (the table alias when a table is given) and a
 * column name (the select alias unless the column came from a * expansion). It drops hidden
 * columns and unselected pseudo columns from * expansions, then appends a MetaInfo whose ordinal
 * comes from columns.c(). With allowUnknownColumns set, a column without metadata gets a VARCHAR
 * placeholder, and MarkColumnMissing flags COLUMN_NOT_FOUND errors in the caller's array.
 * reportAllColumns forces fixed nullable, key and auto-increment values, and serverName feeds the
 * pseudo-column filter lookup.
 */
using System;
#pragma warning disable 419

namespace App.Licensing
{
    internal sealed class MetaInfoCollector : MetaCollectorBase
    {
        /*
        **  static member declarations
        */
        internal static char[] Separators;

        public MetaInfoCollector(bool allowUnknownColumns) : base()
        {
            columns = new ColumnInfoSet();
            this.allowUnknownColumns = allowUnknownColumns;
        }

        public void SetReportAllColumns(bool value)
        {
            reportAllColumns = value;
        }

        public void SetServerName(string s)
        {
            serverName = s;
        }

        /// <summary>
        /// info may be null only when allowUnknownColumns is set. In that case it is replaced by a
        /// VARCHAR placeholder that carries the table's name (or an empty string when table is
        /// null) and the column's name.
        /// </summary>
        public void CollectColumn(MetadataSink filter, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlColumn column, EvdeFen.Sql.ColumnInfo info)
        {
            if (allowUnknownColumns)
            {
                string defaultTable;
                if (table != null)
                {
                    defaultTable = table.GetName();
                }
                else
                {
                    defaultTable = "";
                }
                string defaultColumn = column.GetColumnName();
                if (info == null)
                {
                    info = new EvdeFen.Sql.ColumnInfo(-1, "", "", defaultTable, defaultColumn, (int) EvdeFen.Sql.DataType.VARCHAR, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
                }
            }

            string tableName = info.GetTableName();
            string columnName = info.GetColumnName();

            // A non-null table replaces the metadata table name with the table's alias, and that
            // alias is also the key for the pseudo-column filter.
            if (table != null)
            {
                tableName = table.GetAlias();
            }

            bool skip = false;
            // Only *-expanded columns can be skipped; an explicitly named column is always kept
            // and renamed to its alias.
            if (column is EvdeFen.Sql.SqlWildcardColumn)
            {
                try
                {
                    // A pseudo column is kept only when the filters for its table list it; a
                    // hidden column is dropped in either case. If anything here throws, the
                    // exception goes to lastError and the column is kept, since skip is still
                    // false.
                    bool isPseudoColumn = PlatformFilter.ToBoolean(info.GetExtraInfo("IsPseudoColumn"), false);
                    if (isPseudoColumn && !IsPseudoColumnSelected(tableName, columnName))
                    {
                        skip = true;
                    }
                    else if (info.GetIsHidden())
                    {
                        skip = true;
                    }
                }
                catch (System.Exception ee)
                {
                    lastError = ee;
                }
            }
            else
            {
                columnName = column.GetAlias();
            }

            if (!skip)
            {
                columns.L((EvdeFen.Sql.ColumnInfo) CreateMetaInfo(columns.c(), info, tableName, columnName));
            }
        }

        /// <summary>
        /// Only ever sets missing[0] to true and never clears it, so missing needs at least one
        /// element. Other error codes, or a collector created without allowUnknownColumns, leave
        /// the array untouched.
        /// </summary>
        public void MarkColumnMissing(MetadataSink filter, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlColumn column, DataException error, bool[] missing)
        {
            if (allowUnknownColumns)
            {
                if (PlatformFilter.EqualsIgnoreCase(error.f(), "COLUMN_NOT_FOUND"))
                {
                    missing[0] = true;
                }
            }
        }

        public ColumnInfoSet GetColumns()
        {
            return columns;
        }

        /// <summary>
        /// Holds only the latest exception caught in CollectColumn; each new one overwrites the
        /// previous.
        /// </summary>
        public System.Exception GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// c becomes the base table name, and d becomes both the column name and the base column
        /// name; the table name itself still comes from b. With reportAllColumns, IsNullable is
        /// forced to true and IsKey and IsAutoIncrement to false; otherwise all three are read from
        /// b.
        /// </summary>
        private EvdeFen.Sql.MetaInfo CreateMetaInfo(int a, EvdeFen.Sql.ColumnInfo b, string c, string d)
        {
            if (reportAllColumns)
            {
                return new EvdeFen.Sql.MetaInfo(
                /* CData.Sql.MetaInfo.OrdinalPosition */a, /* CData.Sql.MetaInfo.CatalogName */b.GetCatalogName(), /* CData.Sql.MetaInfo.SchemaName */b.GetSchemaName(), /* CData.Sql.MetaInfo.TableName */b.GetTableName(), /* CData.Sql.MetaInfo.BaseTableName */c, /* CData.Sql.MetaInfo.ColumnName */d, /* CData.Sql.MetaInfo.BaseColumnName */d, /* CData.Sql.MetaInfo.DataType */b.GetDataType(), /* CData.Sql.MetaInfo.BinaryDataType */b.GetBinaryDataType(), /* CData.Sql.MetaInfo.ColumnSize */b.GetColumnSize(), /* CData.Sql.MetaInfo.Precision */b.GetPrecision(), /* CData.Sql.MetaInfo.Scale */b.GetScale(), /* CData.Sql.MetaInfo.IsDbGenerated */b.GetIsDbGenerated(), /* CData.Sql.MetaInfo.IsOwnedByDB */b.GetIsOwnedByDB(), /* CData.Sql.MetaInfo.IsHidden */b.GetIsHidden(), /* CData.Sql.MetaInfo.IsNullable */true, /* CData.Sql.MetaInfo.IsReadOnly */b.GetIsReadonly(), /* CData.Sql.MetaInfo.IsKey */false, /* CData.Sql.MetaInfo.IsAutoIncrement */false, /* CData.Sql.MetaInfo.Description */b.GetDescription(), /* CData.Sql.MetaInfo.Reference */b.GetReference(), /* CData.Sql.MetaInfo.ExtraInfo */EvdeFen.Sql.InfoUtilities.CloneExtraInfo(b));
            }
            else
            {
                return new EvdeFen.Sql.MetaInfo(
                /* CData.Sql.MetaInfo.OrdinalPosition */a, /* CData.Sql.MetaInfo.CatalogName */b.GetCatalogName(), /* CData.Sql.MetaInfo.SchemaName */b.GetSchemaName(), /* CData.Sql.MetaInfo.TableName */b.GetTableName(), /* CData.Sql.MetaInfo.BaseTableName */c, /* CData.Sql.MetaInfo.ColumnName */d, /* CData.Sql.MetaInfo.BaseColumnName */d, /* CData.Sql.MetaInfo.DataType */b.GetDataType(), /* CData.Sql.MetaInfo.BinaryDataType */b.GetBinaryDataType(), /* CData.Sql.MetaInfo.ColumnSize */b.GetColumnSize(), /* CData.Sql.MetaInfo.Precision */b.GetPrecision(), /* CData.Sql.MetaInfo.Scale */b.GetScale(), /* CData.Sql.MetaInfo.IsDbGenerated */b.GetIsDbGenerated(), /* CData.Sql.MetaInfo.IsOwnedByDB */b.GetIsOwnedByDB(), /* CData.Sql.MetaInfo.IsHidden */b.GetIsHidden(), /* CData.Sql.MetaInfo.IsNullable */b.GetIsNullable(), /* CData.Sql.MetaInfo.IsReadOnly */b.GetIsReadonly(), /* CData.Sql.MetaInfo.IsKey */b.GetIsKey(), /* CData.Sql.MetaInfo.IsAutoIncrement */b.GetIsAutoIncrement(), /* CData.Sql.MetaInfo.Description */b.GetDescription(), /* CData.Sql.MetaInfo.Reference */b.GetReference(), /* CData.Sql.MetaInfo.ExtraInfo */EvdeFen.Sql.InfoUtilities.CloneExtraInfo(b));
            }
        }

        /// <summary>
        /// Filters for a table are computed once per upper-cased name (ToUpper uses the current
        /// culture) and then reused. A null table name shares the empty-string key, and changing
        /// serverName later does not refresh tables already cached.
        /// </summary>
        private bool IsPseudoColumnSelected(string tableName, string columnName)
        {
            if (filterCache == null)
            {
                filterCache = new ColumnLengthMap<string, ObjectList<TableFilter>>();
            }

            string key = (tableName != null? tableName.ToUpper() : "");

            ObjectList<TableFilter> filters;
            if (filterCache.ContainsKey(key))
            {
                filters = filterCache.w(key);
            }
            else
            {
                filters = NameUtilities.w(serverName, tableName);

                filterCache.JN(key, filters);
            }

            if (NameUtilities.L(filters, columnName))
            {
                return true;
            }

            return false;
        }

        /*
        **  private member declarations
        */
        private System.Exception lastError = null;
        private ColumnInfoSet columns;
        /// <summary>
        /// Created on the first call to IsPseudoColumnSelected.
        /// </summary>
        private ColumnLengthMap<string, ObjectList<TableFilter>> filterCache;
        private string serverName;
        private bool reportAllColumns = false;
        private bool allowUnknownColumns = false;
    }
}
