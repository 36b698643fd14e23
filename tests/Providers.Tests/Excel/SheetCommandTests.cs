using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Excel {
  /// <summary>
  /// The sheet operations a connection runs (ListSheetsCommand, SelectCommand) on a local .xlsx,
  /// each given its input the way the operation host gives it.
  /// </summary>
  public class SheetCommandTests {
    private static List<JsonNodeBuilder> Run(ICommand command, params string[] input) {
      var node = new JsonNodeBuilder();
      // "name#i" gives value number i of a multi-valued input.
      for (int i = 0; i < input.Length; i += 2) {
        int hash = input[i].IndexOf('#');
        if (hash < 0) node.cB(input[i], input[i + 1]);
        else node.dS(input[i].Substring(0, hash), input[i + 1], int.Parse(input[i].Substring(hash + 1)));
      }
      var context = new ConnectionContext(node);
      command.Execute(context);
      return context.GetRecords();
    }

    [Fact]
    public void ListSheetsGivesEverySheet() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }), ("Stock", new[] { new[] { "Sku" } }));
      var records = Run(new ListSheetsCommand(), "file", path);
      Assert.Equal(new[] { "Orders", "Stock" }, new[] { records[0].jlu("sheet"), records[1].jlu("sheet") });
      Assert.Equal("TABLE", records[0].jlu("TableType"));
    }

    [Fact]
    public void SheetListGivesEachTableOnce() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" }, new[] { "apple" } }), ("Stock", new[] { new[] { "Sku" } }));
      using (var zip = new ZipArchive(File.Open(path, FileMode.Open), ZipArchiveMode.Update)) {
        using (var w = new StreamWriter(zip.CreateEntry("xl/worksheets/_rels/sheet1.xml.rels").Open()))
          w.Write("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/table\" Target=\"../tables/table1.xml\"/></Relationships>");
        using (var w = new StreamWriter(zip.CreateEntry("xl/tables/table1.xml").Open()))
          w.Write("<table xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" id=\"1\" name=\"Items\" displayName=\"Items\" ref=\"A1:A2\"/>");
      }
      var records = Run(new SheetListReader(), "MetadataFile", path, "includecustomnames", "true");
      Assert.Equal(new[] { "Orders", "Stock", "Items" }, records.ConvertAll(r => r.jlu("sheet")).ToArray());
    }

    [Fact]
    public void SheetScopedNameIsKeyedByItsSheetPosition() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }), ("Stock", new[] { new[] { "Sku" } }));
      using (var zip = new ZipArchive(File.Open(path, FileMode.Open), ZipArchiveMode.Update)) {
        string wb;
        using (var r = new System.IO.StreamReader(zip.GetEntry("xl/workbook.xml").Open())) wb = r.ReadToEnd();
        zip.GetEntry("xl/workbook.xml").Delete();
        using (var w = new StreamWriter(zip.CreateEntry("xl/workbook.xml").Open()))
          w.Write(wb.Replace("sheetId=\"2\"", "sheetId=\"3\"").Replace("</sheets>", "</sheets><definedNames><definedName name=\"Pick\" localSheetId=\"1\">Stock!$A$1</definedName></definedNames>"));
      }
      var records = Run(new SheetListReader(), "MetadataFile", path, "includecustomnames", "true");
      Assert.Equal("stock!pick", records[2].jlu("sheet"));
    }

    [Fact]
    public void SelectGivesTheRowsUnderTheHeader() {
      string path = XlsxFixture.Write(("Orders", new[] {
        new[] { "Item", "Qty" },
        new[] { "apple", "2" },
        new[] { "pear", "3" } }));
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal(2, records.Count);
      // With the header on top, columns are named by their letters (GetHeader gives the names).
      Assert.Equal("apple", records[0].jlu("A"));
      Assert.Equal("3", records[1].jlu("B"));
    }

    [Fact]
    public void AppendedRowIsSavedWithItsFormulaEvaluated() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty", "Total" }, new[] { "apple", "2", "20" } }));
      Run(new AppendRowCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "cell#0", "A", "cell#1", "B", "cell#2", "C", "value#0", "kiwi", "value#1", "4", "value#2", "=B3*10");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal(2, records.Count);
      Assert.Equal("kiwi", records[1].jlu("A"));
      Assert.Equal("40", records[1].jlu("C"));
    }

    [Fact]
    public void RowsInsertedAtRowIdKeepTheRowsBelow() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" }, new[] { "apple" }, new[] { "pear" } }));
      Run(new AppendRowCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true", "rowid", "2",
          "cell#0", "A", "RowValueAttr#0", "v1", "RowValueAttr#1", "v2", "v1#0", "kiwi", "v2#0", "fig");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal(new[] { "kiwi", "fig", "apple", "pear" }, records.ConvertAll(r => r.jlu("A")).ToArray());
    }

    [Fact]
    public void DeletedRowMovesTheFormulasBelowUp() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" }, new[] { "pear", "3" }, new[] { "total", "=B3*10" } }));
      Run(new DeleteRowsCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "rowid#0", "2", "count", "1");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal("30", records[1].jlu("B"));
    }

    [Fact]
    public void StdevFormulasAreEvaluated() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Qty", "P", "S" }, new[] { "2" }, new[] { "4" } }));
      Run(new AppendRowCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "cell#0", "B", "cell#1", "C", "value#0", "=STDEVP(A2:A3)", "value#1", "=STDEV(A2:A3)*STDEV(A2:A3)");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal(new[] { "1", "2" }, new[] { records[2].jlu("B"), records[2].jlu("C") });
    }

    [Fact]
    public void UpdatedCellIsSaved() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" }, new[] { "pear", "3" } }));
      Run(new UpdateRowCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "cell#0", "B", "value#0", "7", "rowid#0", "2");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Equal("7", records[0].jlu("B"));
      Assert.Equal("3", records[1].jlu("B"));
    }

    [Fact]
    public void DeletedRowIsGoneAfterSave() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" }, new[] { "pear", "3" } }));
      Run(new DeleteRowsCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "rowid#0", "2", "count", "1");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Single(records);
      Assert.Equal("pear", records[0].jlu("A"));
    }

    [Fact]
    public void DeletingTwoRowIdsRemovesThoseTwoRows() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" }, new[] { "apple" }, new[] { "pear" }, new[] { "kiwi" } }));
      Run(new DeleteRowsCommand(), "file", path, "sheet", "Orders", "headerlocation", "top", "CloseFile", "true",
          "rowid#0", "2", "rowid#1", "3", "count", "1");
      var records = Run(new SelectCommand(), "file", path, "sheet", "Orders", "headerlocation", "top");
      Assert.Single(records);
      Assert.Equal("kiwi", records[0].jlu("A"));
    }

    [Fact]
    public void CreatedSheetHasItsHeaderRowAndDeletedSheetIsGone() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }), ("Old", new[] { new[] { "x" } }));
      Run(new CreateCommand(), "file", path, "sheet", "Stock", "overwrite", "true", "columnnames", "Sku,Count");
      // AddSheetCommand removes the named sheet (DeleteSheet) and saves.
      Run(new AddSheetCommand(), "file", path, "sheet", "Old", "overwrite", "true");
      var sheets = Run(new ListSheetsCommand(), "file", path);
      Assert.Equal(new[] { "Orders", "Stock" }, sheets.ConvertAll(r => r.jlu("sheet")).ToArray());
      var rows = Run(new SelectCommand(), "file", path, "sheet", "Stock");
      Assert.Equal("Sku", rows[0].jlu("A"));
      Assert.Equal("Count", rows[0].jlu("B"));
    }

    [Fact]
    public void CreateOnExistingFileWithoutOverwriteIsRefused() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }));
      var e = Assert.ThrowsAny<Exception>(() => Run(new CreateCommand(), "file", path, "sheet", "Stock"));
      Assert.Contains("overwrite", e.Message);
    }

    [Fact]
    public void SelectWithoutSheetIsRefused() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }));
      Assert.ThrowsAny<Exception>(() => Run(new SelectCommand(), "file", path));
    }

    [Fact]
    public void SheetAfterADeletedOneIsSelectedByItsName() {
      string path = XlsxFixture.Write(("Orders", new[] { new[] { "Item" } }), ("Old", new[] { new[] { "x" } }), ("Stock", new[] { new[] { "Sku" } }));
      string handle = Run(new OpenCommand(), "file", path)[0].jlu("handle");
      try {
        Run(new AddSheetCommand(), "file", path, "sheet", "Old", "overwrite", "true", "handle", handle);
        Assert.Equal("Sku", Run(new SelectCommand(), "file", path, "sheet", "Stock", "handle", handle)[0].jlu("A"));
        Assert.ThrowsAny<Exception>(() => Run(new SelectCommand(), "file", path, "sheet", "Old", "handle", handle));
      } finally {
        Run(new CloseCommand(), "file", path, "handle", handle);
      }
    }
  }
}
