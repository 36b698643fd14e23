using System;
using EvdeFen.Sql;

namespace rxo220k;
internal sealed class aJz : aJv
{
    private SqlTable targetTable;
    private string targetDatabase;
    private string exportProvider;
    private string exportConnection;

    protected internal override void Dj()
    {
        SqlSelectIntoStatement selectInto = eti.GetSelectInto();
        targetTable = selectInto.GetSelectIntoTable();
        targetDatabase = selectInto.GetSelectIntoDatabase();
        // The text to split is the target database, else the table's catalog, schema or name,
        // taking the first that WnC.mU does not accept.
        string text = targetDatabase;
        SqlTable table = targetTable;
        if (WnC.mU(text))
        {
            text = table.GetCatalog();
        }
        if (WnC.mU(text))
        {
            text = table.GetSchema();
        }
        if (WnC.mU(text))
        {
            text = table.GetName();
        }
        string[] urlParts = SplitDatabaseUrl(text);
        if (urlParts != null && urlParts.Length == 2)
        {
            exportProvider = urlParts[0];
            exportConnection = urlParts[1];
        }
        if (!WnC.mU(exportProvider))
        {
            // The inner SELECT is rebuilt in the connection's dialect: the Sqlite builder when
            // none is set, the Dialect object itself, or else the dialect name as a string.
            object dialect = etf.CU(DbOptions.Dialect);
            if (dialect == null)
            {
                eti = SqlParser.Parse(SqlBuilder.CreateBuilder("Sqlite").Build(selectInto.GetSelectStatement()));
            }
            else if (dialect is Dialect)
            {
                eti = SqlParser.Parse(SqlBuilder.CreateBuilder((Dialect)dialect).Build(selectInto.GetSelectStatement()), (Dialect)dialect);
            }
            else
            {
                eti = SqlParser.Parse(SqlBuilder.CreateBuilder((string)dialect).Build(selectInto.GetSelectStatement()));
            }
        }
        // base.Dj runs after the rewrite so it prepares the plain SELECT.
        base.Dj();
    }

    protected internal override void DI()
    {
        base.DI();
        // The operation is refused when ((WEf)this).M is true and etf.Gw(WPR.V) is false.
        if (((WEf)this).M && !etf.Gw(WPR.V))
        {
            throw WPy.d("SelectIntoStatement", "The provider does not allow the \"{0}\" operation.", "SELECT INTO");
        }
    }

    protected internal override IResultSet DW()
    {
        IResultSet iResultSet = base.DW();
        // Without an export provider the base result is returned as is, and the finally block
        // below is not reached.
        if (WnC.mU(exportProvider))
        {
            return iResultSet;
        }
        try
        {
            Wmf property = null;
            Wmt propertyWriter = new Wmt();
            WmU propertyReader = new WmU(exportConnection);
            // Copies every connection property into a writer and adds OutputBom, read from etf
            // with true as the default, before rebuilding the connection text.
            while ((property = propertyReader.t()) != null)
            {
                propertyWriter.M(property.x, property.W);
            }
            propertyWriter.M("OutputBom", WnC.mH(etf.OC("OutputBom", defaultValue: true)));
            exportConnection = propertyWriter.q();
            IDataAccess iDataAccess = CreateExportAccess(exportProvider, exportConnection);
            iDataAccess.Connect();
            ColumnInfo[] metadata = iResultSet.GetMetadata();
            SqlParser sqlParser = SqlParser.Parse(BuildCreateTable(targetTable, metadata));
            // The CREATE TABLE result is closed at once because only the table it creates is
            // needed.
            etg = ID(iDataAccess, new SQLQuery(sqlParser, 1));
            iDataAccess.ExecuteQuery(etg, null, 0).Close();
            SQLQuery sQLQuery = new SQLQuery(SqlParser.Parse(BuildInsert(targetTable, metadata)), 1);
            IDataStatement dataStatement = iDataAccess.CreateStatement(sQLQuery);
            iDataAccess.PrepareQuery(dataStatement);
            QueryParameterCollection queryParameterCollection = CreateParameters(metadata);
            int num = 0;
            while (iResultSet.Next())
            {
                for (int i = 0; i < queryParameterCollection.Size(); i++)
                {
                    // Parameter i takes result column i; this lines up because the INSERT and the
                    // parameters are both built from the same metadata order.
                    queryParameterCollection.Get(i).SetValue(iResultSet.GetValue(i));
                }
                IResultSet iResultSet2 = iDataAccess.ExecuteQuery(dataStatement, queryParameterCollection, 0);
                // Each row runs the prepared INSERT once, so 3 rows that each affect 1 give a
                // total of 3.
                num += iResultSet2.GetRowsAffected();
                iResultSet2.Close();
            }
            iDataAccess.Disconnect();
            return new aKt(etf).r(num).d();
        }
        finally
        {
            // The source result is closed on both success and failure.
            iResultSet.Close();
        }
    }

    private static string BuildCreateTable(SqlTable table, ColumnInfo[] columns)
    {
        SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
        SqlCreateTableStatement sqlCreateTableStatement = new SqlCreateTableStatement();
        sqlBuilder.SetCreateStatement(sqlCreateTableStatement);
        sqlBuilder.SetTable(table);
        SqlCollection<SqlColumnDefinition> sqlCollection = new SqlCollection<SqlColumnDefinition>();
        for (int i = 0; i < columns.Length; i++)
        {
            ColumnInfo columnInfo = columns[i];
            SqlColumnDefinition sqlColumnDefinition = new SqlColumnDefinition();
            // Columns are named by alias, so the export table uses the names the SELECT produced.
            sqlColumnDefinition.ColumnName = columnInfo.GetColumnAlias();
            sqlColumnDefinition.ColumnSize = columnInfo.GetColumnSize() + "";
            sqlColumnDefinition.Scale = columnInfo.GetScale() + "";
            sqlColumnDefinition.DataType = GetSqlTypeName(columnInfo.GetDataType());
            sqlColumnDefinition.IsKey = columnInfo.GetIsKey();
            sqlCollection.Add(sqlColumnDefinition);
        }
        sqlBuilder.SetCreateColumns(sqlCollection);
        return sqlBuilder.Build();
    }

    private static string GetSqlTypeName(int dataType)
    {
        // Any type code not listed falls back to VARCHAR.
        return dataType switch
        {
            16 => "VARCHAR",
            11 => "INT",
            12 => "BIGINT",
            10 => "SMALLINT",
            3 => "BIT",
            15 => "FLOAT",
            8 => "DOUBLE",
            7 => "DECIMAL",
            6 => "TIMESTAMP",
            5 => "DATE",
            17 => "TIME",
            1 => "BINARY",
            _ => "VARCHAR",
        };
    }

    private static string BuildInsert(SqlTable table, ColumnInfo[] columns)
    {
        SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
        SqlInsertStatement sqlInsertStatement = new SqlInsertStatement();
        sqlBuilder.SetStatement(sqlInsertStatement);
        sqlBuilder.SetTable(table);
        SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
        for (int i = 0; i < columns.Length; i++)
        {
            ColumnInfo columnInfo = columns[i];
            sqlCollection.Add(new SqlGeneralColumn(columnInfo.GetColumnAlias(), new SqlValueExpression("?")));
        }
        sqlBuilder.SetColumns(sqlCollection);
        // The same collection serves as both column list and value list, so each column pairs with
        // its own ? placeholder in order.
        sqlBuilder.SetValues(sqlCollection);
        return sqlBuilder.Build();
    }
    private static QueryParameterCollection CreateParameters(ColumnInfo[] columns)
    {
        QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
        for (int i = 0; i < columns.Length; i++)
        {
            ColumnInfo columnInfo = columns[i];
            // Parameters start with null values, and DW sets them for each row.
            queryParameterCollection.Add(new QueryParameter(columnInfo.GetColumnAlias(), columnInfo.GetDataType(), null));
        }
        return queryParameterCollection;
    }
    private static IDataAccess CreateExportAccess(string provider, string connectionString)
    {
        WEK exportConnectionSettings = new WGf("Data Export Provider");
        // The whole connection text is kept under _connection as well as split into single
        // properties.
        exportConnectionSettings.SetConnectionProperty("_connection", connectionString);
        WmU propertyReader = new WmU(connectionString);
        try
        {
            // A failure while reading properties is ignored, and the properties already set are
            // kept.
            for (Wmf property = propertyReader.t(); property != null; property = propertyReader.t())
            {
                exportConnectionSettings.SetConnectionProperty(property.q, property.W);
            }
        }
        catch (Exception)
        {
        }
        IDataAccess result;
        // Only a provider that JIt.o accepts against csv gets a WoJ; any other throws an invalid
        // URL error.
        if (JIt.o(provider, "csv"))
        {
            result = new WoJ(exportConnectionSettings);
        }
        else
        {
            throw new IDH("", WPy.u("Invalid database URL: '{0}'", provider));
        }
        return result;
    }
    private static string[] SplitDatabaseUrl(string url)
    {
        if (url != null)
        {
            // Only the first :// counts; the parts run from the start up to it and from the three
            // characters after it to the end.
            int separator = url.ToLower().IndexOf("://");
            if (separator > -1)
            {
                return new string[2]
                {
                        JIt.o(url, 0, separator),
                        JIt.o(url, separator + 3, url.Length)
                };
            }
        }
        return null;
    }
}
