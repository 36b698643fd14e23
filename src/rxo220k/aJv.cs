/*
 * Adds per-statement preparation and execution to aJU. Dj rewrites the statement with WfS and WfB,
 * feeding WfB the source tables' column lists when the data access chain holds an aCP. DF
 * simplifies the query, for example by dropping a WHERE that is always true, and reports whether
 * the statement changed. TE runs the statement and reuses the prepared etg when its text matches.
 */
using System;
using EvdeFen.Sql;

namespace rxo220k;

internal class aJv : aJU
{
    protected internal override void Dj()
    {
        base.Dj();
        // Only statements with a select, insert, update, delete, upsert or GetDeleted part are
        // rewritten.
        if (!F.d() && (eti.GetSelect() != null || eti.GetInsert() != null || eti.GetUpdate() != null || eti.GetDelete() != null || eti.GetUpsert() != null || eti.GetGetDeleted() != null))
        {
            new WfS(E).Modify(eti);
            IDataAccess iDataAccess = Z();
            JIR<string, WmB> tableColumns = new JIR<string, WmB>();
            // Walks the chain from Z() through GetNext and stops at the first aCP; if there is
            // none the map stays empty.
            while (iDataAccess != null)
            {
                if (iDataAccess is aCP)
                {
                    try
                    {
                        // Failures while reading columns are ignored, so WfB still runs with
                        // whatever columns were collected.
                        aCP metadataProvider = new aCP(E);
                        SqlCollection<SqlTable> sourceTables = SqlUtilities.GetSourceTables(eti.GetStatement());
                        if (sourceTables == null)
                        {
                            break;
                        }
                        foreach (SqlTable table in sourceTables)
                        {
                            ColumnInfo[] columns = metadataProvider.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), null);
                            if (columns != null)
                            {
                                // Entries are keyed by bare table name, and tables with no
                                // returned columns are left out.
                                tableColumns.hn(table.GetName(), new WmB(columns));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                }
                iDataAccess = iDataAccess.GetNext();
            }
            new WfB(E, tableColumns).Modify(eti);
        }
    }

    protected internal override IResultSet vb(IResultSet resultSet)
    {
        resultSet = base.vb(resultSet);
        E.IA().H(W, eti, resultSet);
        return resultSet;
    }

    protected internal override IResultSet TE()
    {
        int num = u();
        IDataAccess iDataAccess = Z();
        // The prepared statement is reused only when eth is set and its original text passes
        // WnC.Ep against the current one; otherwise a new one is prepared and stored in etg.
        if (etg != null && eth != null && WnC.Ep(etg.GetQuery().GetQuery().GetOriginal(), eti.GetOriginal()))
        {
            return iDataAccess.ExecuteQuery(etg, v, num);
        }
        SQLQuery sQLQuery = new SQLQuery(eti, this.f());
        if (etf.Oh(DbOptions.EnableCachedQueryMetadata, defaultValue: false))
        {
            JIR<string, object> settings = new JIR<string, object>();
            // With EnableCachedQueryMetadata on, the value of Hv() travels with the query under
            // the DataMetadata key.
            settings.hn("DataMetadata", this.Hv());
            sQLQuery.SetSettings(settings);
        }
        etg = ID(iDataAccess, sQLQuery);
        return iDataAccess.ExecuteQuery(etg, v, num);
    }

    public override bool DF()
    {
        bool result = false;
        if (eti.GetSelect() != null)
        {
            SqlUtilities.CheckQuerySemantic(eti.GetSelect());
        }
        SqlStatement statement = eti.GetStatement();
        DO(eti);
        if (W != null && !WnC.mU(W.GetName()) && !W.IsFunctionValueTable() && E.Oh(DbOptions.ExpandAsteriskColumn, defaultValue: false) && !F.d())
        {
            SqlParser sqlParser = WfG.y(eti, this);
            if (!sqlParser.Equals(eti))
            {
                result = true;
                l(sqlParser);
            }
        }
        // A constant WHERE is evaluated once: WHERE 1 = 0 sets k to 2, and WHERE 1 = 1 is removed
        // and the statement is reloaded with l. A non-boolean value leaves the criteria alone, and
        // a value that cannot be read as a bool counts as true.
        if (ShouldEvaluateCriteria())
        {
            SqlValue sqlValue = eti.GetSelect().GetCriteria().Evaluate();
            if (sqlValue.GetValueType() == SqlValueType.BOOLEAN)
            {
                if (!sqlValue.GetValueAsBool(defValue: true))
                {
                    k = 2;
                }
                else
                {
                    eti.GetSelect().SetCriteria(null);
                    l(eti);
                    result = true;
                }
            }
        }
        // A LIMIT of 0 also sets k to 2.
        if (eti.GetSelect() != null && eti.GetSelect().GetLimit() == 0)
        {
            k = 2;
        }
        // Any replacement of the statement object above also counts as a change and calls HD().
        if (statement != eti.GetStatement())
        {
            result = true;
            HD();
        }
        // The non-short-circuit | makes base.DF run even when a change was already found.
        return result | base.DF();
    }

    public override bool DR()
    {
        bool defaultValue = E.Oh(DbOptions.SupportNoTableQuery, defaultValue: false);
        // Matches the no-table check in aJU.DW: a select with no table, or one IsNoTable accepts,
        // yields false unless F.d() is true or SupportNoTableQuery is on.
        if (!F.d() && !defaultValue && eti.GetSelect() != null && (eti.GetSelect().GetTable() == null || SqlUtilities.IsNoTable(eti.GetSelect().GetTable().GetName())))
        {
            return false;
        }
        return true;
    }

    private bool ShouldEvaluateCriteria()
    {
        if (!E.Oh(DbOptions.AllowEvaluateCriteria, defaultValue: true))
        {
            return false;
        }
        SqlQueryStatement select = eti.GetSelect();
        if (select == null || select.GetCriteria() == null)
        {
            return false;
        }
        // Criteria on a table that resolves to a function value table are not evaluated.
        if (select.GetTable() != null && select.GetTable().Resolve() != null && select.GetTable().Resolve().IsFunctionValueTable())
        {
            return false;
        }
        return select.GetCriteria().IsEvaluatable();
    }
}
