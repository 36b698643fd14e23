using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Excel {
  /// <summary>
  /// SQL through the session an opened ExcelConnection uses (DefaultConnectionHandle, whose
  /// statements run through the data-access chain ProviderSetup builds) and the statements its
  /// StatementFactory makes, on local workbooks; writes go straight to the file (BufferChanges=false).
  /// </summary>
  public class ExcelStatementTests {
    private static ConnectionContext2 Session() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty", "Twice" }, new[] { "apple", "2", "4" }, new[] { "pear", "5", "10" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.SetConnectionProperty("BufferChanges", "false");
      session.Open();
      return session;
    }

    internal static IResultSet Run(ConnectionContext2 session, string sql) {
      return new StatementFactory().CreateStatement(session, 1, sql).jSH(new QueryParameterCollection());
    }

    internal static List<string> Rows(ConnectionContext2 session, string sql) {
      IResultSet rs = Run(session, sql);
      var rows = new List<string>();
      while (rs.Next()) {
        var values = new List<string>();
        for (int i = 0; i < rs.GetColumnCount(); i++) values.Add(Convert.ToString(rs.GetValue(i)));
        rows.Add(string.Join("|", values));
      }
      return rows;
    }

    [Fact]
    public void CommandTextsThatDifferInCaseAreParsedApart() {
      var command = new System.Data.CData.Excel.ExcelCommand();
      command.GetSqlParser("SELECT Item FROM Orders WHERE Item = 'apple'");
      Assert.Contains("'APPLE'", command.GetSqlParser("SELECT Item FROM Orders WHERE Item = 'APPLE'").GetStatement().ToString());
    }

    [Fact]
    public void SelectFromASheetFiltersItsRows() {
      Assert.Equal(new[] { "pear|5" }, Rows(Session(), "SELECT Item, Qty FROM Orders WHERE Qty > 3"));
    }

    [Fact]
    public void SelectFromARangeReadsOnlyTheRange() {
      Assert.Equal(new[] { "apple|2|2" }, Rows(Session(), "SELECT * FROM [Orders#A1:B2]"));
    }

    [Fact]
    public void InsertedFormulaIsEvaluated() {
      var session = Session();
      Assert.Equal(1, Run(session, "INSERT INTO Orders (Item, Qty, Twice) VALUES ('plum', '7', '=B4*2')").GetRowsAffected());
      Assert.Equal(new[] { "plum|14" }, Rows(session, "SELECT Item, Twice FROM Orders WHERE Item = 'plum'"));
    }

    [Fact]
    public void BufferedInsertIsSavedWhenTheSessionCloses() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.Open();
      Run(session, "INSERT INTO Orders (Item, Qty) VALUES ('plum', '7')");
      session.Close();
      var reopened = new DefaultConnectionHandle("test");
      reopened.SetConnectionProperty("ExcelFile", path);
      reopened.Open();
      Assert.Equal(new[] { "apple|2", "plum|7" }, Rows(reopened, "SELECT Item, Qty FROM Orders"));
    }

    [Fact]
    public void UpdateChangesTheRowsItsConditionSelects() {
      var session = Session();
      Run(session, "UPDATE Orders SET Qty = '9' WHERE Item = 'apple'");
      Assert.Equal(new[] { "apple|9", "pear|5" }, Rows(session, "SELECT Item, Qty FROM Orders"));
    }

    [Fact]
    public void DeleteRemovesEveryRowItsConditionSelects() {
      var session = Session();
      Run(session, "INSERT INTO Orders (Item, Qty) VALUES ('fig', '1')");
      Run(session, "DELETE FROM Orders WHERE Qty > 1");
      Assert.Equal(new[] { "fig" }, Rows(session, "SELECT Item FROM Orders"));
    }

    [Fact]
    public void LimitAndOffsetApplyAfterTheOrder() {
      var session = Session();
      Run(session, "INSERT INTO Orders (Item, Qty) VALUES ('fig', '1')");
      Assert.Equal(new[] { "apple", "fig" }, Rows(session, "SELECT Item FROM Orders ORDER BY Item LIMIT 2"));
      Assert.Equal(new[] { "pear", "fig" }, Rows(session, "SELECT Item FROM Orders LIMIT 2 OFFSET 1"));
    }

    [Fact]
    public void ListColumnsNamesTheSheetsColumns() {
      string listed = string.Join(";", Rows(Session(), "EXEC ListColumns @TableName = 'Orders'"));
      Assert.Contains("Item", listed);
      Assert.Contains("Qty", listed);
    }

    [Fact]
    public void WorkbookWithADefinedNameIsSavedWholeAfterAChange() {
      string path = XlsxFixture.Write("Fruit=Orders!$A$1:$B$2", ("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" } }), ("Stock", new[] { new[] { "Sku" }, new[] { "S-1" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.SetConnectionProperty("BufferChanges", "false");
      session.Open();
      Run(session, "UPDATE Orders SET Qty = '3' WHERE Item = 'apple'");
      session.Close();
      var reopened = new DefaultConnectionHandle("test");
      reopened.SetConnectionProperty("ExcelFile", path);
      reopened.Open();
      Assert.Equal(new[] { "Orders", "Stock" }, Array.ConvertAll(reopened.GetTables(null, null, null), t => t.GetTableName()));
      Assert.Equal(new[] { "apple|3" }, Rows(reopened, "SELECT Item, Qty FROM Orders"));
      Assert.Equal(new[] { "apple|3|2" }, Rows(reopened, "SELECT * FROM Fruit"));
    }

    [Fact]
    public void DefinedNameReadsLikeTheRangeItNames() {
      string path = XlsxFixture.Write("Fruit=Orders!$A$1:$B$2", ("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" }, new[] { "pear", "5" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.Open();
      Assert.Equal(new[] { "apple|2|2" }, Rows(session, "SELECT * FROM Fruit"));
    }

    [Fact]
    public void RowScanTypesNumbersSoTheyOrderAsNumbers() {
      string path = XlsxFixture.Write(("Stock", new[] { new[] { "Sku", "Amount", "Twice" }, new[] { "S-1", "10", "=B2*2" }, new[] { "S-2", "5", "=B3*2" }, new[] { "S-3", "100", "=B4*2" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.SetConnectionProperty("TypeDetectionScheme", "RowScan");
      session.Open();
      Assert.Equal(new[] { "S-2", "S-1", "S-3" }, Rows(session, "SELECT Sku FROM Stock ORDER BY Amount"));
      Assert.Equal((int)DataType.DOUBLE, session.GetColumns(null, null, "Stock")[2].GetDataType());
    }

    [Fact]
    public void ColumnStyleKeepsWholeNumbersBeyondAnIntAsNumbers() {
      string path = XlsxFixture.Write(("Stock", new[] { new[] { "Sku", "Amount" }, new[] { "S-1", "3000000000" }, new[] { "S-2", "20000000000" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.SetConnectionProperty("TypeDetectionScheme", "ColumnStyle");
      session.Open();
      Assert.Equal(new[] { "S-1", "S-2" }, Rows(session, "SELECT Sku FROM Stock ORDER BY Amount"));
    }

    [Fact]
    public void TextBeyondADoubleInANumberColumnKeepsItsText() {
      string path = XlsxFixture.Write(("Stock", new[] { new[] { "Sku", "Amount" }, new[] { "S-1", "10" }, new[] { "S-2", "1e999" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.SetConnectionProperty("TypeDetectionScheme", "RowScan");
      session.Open();
      Assert.Equal(new[] { "S-1|10", "S-2|1e999" }, Rows(session, "SELECT Sku, Amount FROM Stock"));
    }

    [Fact]
    public void SelectedColumnsNameTheirTableAndTheRowIdKey() {
      ColumnInfo[] columns = Run(Session(), "SELECT Item, RowId FROM Orders").GetMetadata();
      Assert.Equal(new[] { "Orders", "Orders" }, Array.ConvertAll(columns, c => c.GetTableName()));
      Assert.Equal(new[] { false, true }, Array.ConvertAll(columns, c => c.GetIsKey()));
    }

    [Fact]
    public void FormulasOfTheFileAreEvaluatedOnRead() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty", "Twice", "Running" }, new[] { "apple", "2", "=B2*2", "=SUM($B$2:B2)" }, new[] { "pear", "5", "=B3*2", "=SUM($B$2:B3)" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.Open();
      Assert.Equal(new[] { "apple|4|2", "pear|10|7" }, Rows(session, "SELECT Item, Twice, Running FROM Orders"));
    }

    [Fact]
    public void BufferedChangesAreSeenByTheSameConnection() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" } }));
      var session = new DefaultConnectionHandle("test");
      session.SetConnectionProperty("ExcelFile", path);
      session.Open();
      Run(session, "INSERT INTO Orders (Item, Qty) VALUES ('plum', '7')");
      Assert.Equal(new[] { "plum|7" }, Rows(session, "SELECT Item, Qty FROM Orders WHERE Item = 'plum'"));
      Assert.Equal(1, Run(session, "UPDATE Orders SET Qty = '8' WHERE Item = 'plum'").GetRowsAffected());
      session.Close();
      var reopened = new DefaultConnectionHandle("test");
      reopened.SetConnectionProperty("ExcelFile", path);
      reopened.Open();
      Assert.Equal(new[] { "apple|2", "plum|8" }, Rows(reopened, "SELECT Item, Qty FROM Orders"));
    }

    [Fact]
    public void CreatedSheetIsListedAndDroppedSheetIsGone() {
      var session = Session();
      Run(session, "CREATE TABLE Stock (Sku VARCHAR(20), Amount INT)");
      Assert.Equal(new[] { "Sku", "Amount", "RowId" }, Array.ConvertAll(session.GetColumns(null, null, "Stock"), c => c.GetColumnName()));
      Run(session, "DROP TABLE Stock");
      Assert.Empty(session.GetTables(null, null, "Stock"));
    }

    [Fact]
    public void DroppingTheLastSheetIsRefused() {
      var e = Assert.ThrowsAny<Exception>(() => Run(Session(), "DROP TABLE Orders"));
      Assert.Contains("at least one visible worksheet", e.Message);
    }

    [Fact]
    public void SelectFromAnUnknownSheetIsRefused() {
      var e = Assert.ThrowsAny<Exception>(() => Run(Session(), "SELECT * FROM Nope"));
      Assert.Contains("Sheet is invalid: Nope", e.Message);
    }

    [Fact]
    public void SelectFromABadRangeIsRefused() {
      var e = Assert.ThrowsAny<Exception>(() => Run(Session(), "SELECT * FROM [Orders#ZZ]"));
      Assert.Contains("out of range", e.Message);
    }

    [Fact]
    public void FormulaErrorIsReadAsItsErrorCode() {
      var session = Session();
      Run(session, "INSERT INTO Orders (Item, Qty, Twice) VALUES ('none', '0', '=1/0')");
      Assert.Equal(new[] { "#DIV/0!" }, Rows(session, "SELECT Twice FROM Orders WHERE Item = 'none'"));
    }

    [Fact]
    public void BatchInsertsOneRowPerParameterSet() {
      var session = Session();
      IBatchOperationMgr batch = session.CreateBatchOperationMgr(null);
      SqlParser insert = SqlParser.Parse("INSERT INTO Orders (Item, Qty) VALUES (@item, @qty)");
      foreach (var row in new[] { new[] { "kiwi", "3" }, new[] { "fig", "4" } }) {
        var values = new QueryParameterCollection();
        values.Add(new QueryParameter("@item", row[0]));
        values.Add(new QueryParameter("@qty", row[1]));
        batch.AddBatch(insert, values);
      }
      batch.ExecuteBatch();
      Assert.Equal(new[] { "kiwi|3", "fig|4" }, Rows(session, "SELECT Item, Qty FROM Orders WHERE RowId > 3"));
    }
  }
}
