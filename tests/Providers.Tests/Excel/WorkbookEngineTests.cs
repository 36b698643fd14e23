using System;
using System.IO;
using System.IO.Compression;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Excel {
  /// <summary>
  /// The workbook component the sheet readers drive (WorkbookSettingsBridge over Workbook,
  /// Worksheet and SheetEngine), on local .xlsx files the tests write.
  /// </summary>
  public class WorkbookEngineTests {
    private static WorkbookSettingsBridge Open(string path, int sheet) {
      var book = new WorkbookSettingsBridge(null, new object());
      book.SetText(path);
      book.SetLimit(sheet);
      book.Configure("LoadSelectedSheet");
      book.ResetFlag();
      return book;
    }

    private static string Cell(WorkbookSettingsBridge book, int row, int column) {
      book.SetRegion(row, column, 1, 1);
      return book.GetRange();
    }

    [Fact]
    public void SelectFromSheetEvaluatesFormulas() {
      string path = XlsxFixture.Write(("Orders", new[] {
        new[] { "Item", "Qty", "Total" },
        new[] { "apple", "2", "=B2*10" },
        new[] { "pear", "3", "=SUM(B2:B3)+C2" } }));
      var book = Open(path, 0);
      Assert.Equal("Orders", book.GetFormat());
      Assert.Equal("apple", Cell(book, 1, 0));
      Assert.Equal("20", Cell(book, 1, 2));
      Assert.Equal("25", Cell(book, 2, 2));
    }

    [Fact]
    public void SelectFromRangeReadsOnlyItsCells() {
      string path = XlsxFixture.Write(("Data", new[] { new[] { "a", "1" }, new[] { "b", "2" }, new[] { "c", "3" } }));
      var range = new CellRange2(0, 0);
      CellRange2.ParseReference("A2:B3", range);
      var book = Open(path, 0);
      var values = new System.Collections.Generic.List<string>();
      for (int r = range.firstRow; r <= range.lastRow; r++)
        for (int c = range.firstColumn; c <= range.lastColumn; c++) values.Add(Cell(book, r, c));
      Assert.Equal(new[] { "b", "2", "c", "3" }, values.ToArray());
    }

    [Fact]
    public void WrittenValuesAndFormulasSurviveSaveAndReopen() {
      string path = XlsxFixture.Write(("Sheet1", new[] { new[] { "x", "1" } }));
      var book = Open(path, 0);
      book.SetRegion(1, 0, 1, 1);
      book.SetRange("y");          // a value (WorkbookReader2.WriteValue)
      book.SetRegion(1, 1, 1, 1);
      book.SetRange("41");
      book.SetRegion(2, 1, 1, 1);
      book.SetTitle("B1+B2");      // a formula (WorkbookReader2.WriteFormula)
      string copy = Path.Combine(Path.GetTempPath(), "xl-saved-" + Guid.NewGuid().ToString("N") + ".xlsx");
      book.SetDescription(copy);
      var reopened = Open(copy, 0);
      Assert.Equal("y", Cell(reopened, 1, 0));
      Assert.Equal("41", Cell(reopened, 1, 1));
      Assert.Equal("42", Cell(reopened, 2, 1));
    }

    [Fact]
    public void CreatedSheetIsSavedAndDroppedSheetIsGone() {
      string path = XlsxFixture.Write(("First", new[] { new[] { "1" } }));
      var book = Open(path, 0);
      int count = book.GetOffset();
      book.SetDepth(count);
      book.SetLimit(count);
      book.SetFormat("Second");
      string copy = Path.Combine(Path.GetTempPath(), "xl-sheets-" + Guid.NewGuid().ToString("N") + ".xlsx");
      book.SetDescription(copy);
      var reopened = new WorkbookSettingsBridge(null, new object());
      reopened.SetText(copy);
      Assert.Equal(2, reopened.GetOffset());
      reopened.SetLimit(1);
      Assert.Equal("Second", reopened.GetFormat());
      reopened.ApplyOrdinal();
      Assert.Equal(1, reopened.GetOffset());
    }

    [Fact]
    public void R1C1ReferenceToQuotedSheetNameIsResolved() {
      string path = XlsxFixture.Write(("My Data", new[] { new[] { "5" } }));
      var book = Open(path, 0);
      book.Configure("AutoRecalculate=true");
      book.Configure("UseR1C1Reference=true");
      book.SetRegion(0, 1, 1, 1);
      book.SetTitle("'My Data'!R1C1*2");
      Assert.Equal("10", Cell(book, 0, 1));
    }

    [Fact]
    public void MissingFileIsReportedAsLoadError() {
      var book = new WorkbookSettingsBridge(null, new object());
      var e = Assert.Throws<EngineException>(() => book.SetText(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".xlsx")));
      Assert.Contains("Error loading file", e.Message);
    }

    [Fact]
    public void BadRangeReferenceIsRejected() {
      Assert.Throws<EngineException>(() => CellRange2.ParseReference("A1:", new CellRange2(0, 0)));
    }

    [Fact]
    public void FormulaErrorGivesTheErrorValue() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "0", "=1/A1", "=NOSUCHFUNCTION(1)" } }));
      var book = Open(path, 0);
      Assert.Equal("#DIV/0!", Cell(book, 0, 1));
    }

    [Fact]
    public void SubstituteWithOccurrenceZeroIsValueError() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "a-b", "=SUBSTITUTE(A1,\"-\",\"+\",0)" } }));
      Assert.Equal("#VALUE!", Cell(Open(path, 0), 0, 1));
    }

    [Fact]
    public void SumIfSumRangeIsAnchoredAtItsOwnFirstCell() {
      string path = XlsxFixture.Write(("S", new[] {
        new[] { "a", "1", "=SUMIF(A2:A3,\"a\",B1:B2)" }, new[] { "a", "2" }, new[] { "b", "4" } }));
      Assert.Equal("1", Cell(Open(path, 0), 0, 2));
    }

    [Fact]
    public void SumIfSkipsAMatchingTextCell() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "a", "x", "=SUMIF(A1:A2,\"a\",B1:B2)" }, new[] { "a", "2" } }));
      Assert.Equal("2", Cell(Open(path, 0), 0, 2));
    }

    [Fact]
    public void CountIfWildcardMustMatchTheWholeText() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "ab", "=COUNTIF(A1:A2,\"a?\")" }, new[] { "abc" } }));
      Assert.Equal("1", Cell(Open(path, 0), 0, 1));
    }

    [Fact]
    public void ProperOfOnlySpacesGivesTheSpaces() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "=PROPER(\"  \")", "=LEN(A1)" } }));
      Assert.Equal("2", Cell(Open(path, 0), 0, 1));
    }

    [Fact]
    public void Atan2TakesTheXCoordinateFirst() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "=ATAN2(1,0)" } }));
      Assert.Equal("0", Cell(Open(path, 0), 0, 0));
    }

    [Fact]
    public void FunctionNameThatReadsAsACellIsCalled() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "=LOG10(100)" } }));
      Assert.Equal("2", Cell(Open(path, 0), 0, 0));
    }

    [Fact]
    public void OmittedArgumentIsNotAvailableUnlessTheFunctionTakesIt() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "3", "=ROUND(1.5,)", "=SUM(INDEX(A1:A2,,1))" }, new[] { "4" } }));
      var book = Open(path, 0);
      Assert.Equal("#N/A", Cell(book, 0, 1));
      Assert.Equal("7", Cell(book, 0, 2));
    }

    [Fact]
    public void SameRangeOnAnotherSheetIsRecalculated() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "1", "=SUM(A1:A2)+SUM(T!A1:A2)" }, new[] { "2" } }), ("T", new[] { new[] { "10" }, new[] { "20" } }));
      var book = new WorkbookSettingsBridge(null, new object());
      book.SetText(path);
      book.SetLimit(0);
      book.ResetFlag();
      book.Configure("AutoRecalculate=true");
      Assert.Equal("33", Cell(book, 0, 1));
      book.SetLimit(1);
      book.SetRegion(0, 0, 1, 1);
      book.SetRange("100");
      book.SetLimit(0);
      Assert.Equal("123", Cell(book, 0, 1));
    }

    [Fact]
    public void PivotCachePartsAreReadFromAStreamBeforeItIsClosed() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "1" } }));
      using (var zip = new ZipArchive(File.Open(path, FileMode.Open), ZipArchiveMode.Update)) {
        Func<string, string> read = name => { using (var r = new System.IO.StreamReader(zip.GetEntry(name).Open())) return r.ReadToEnd(); };
        Action<string, string> write = (name, text) => { zip.GetEntry(name)?.Delete(); using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text); };
        write("xl/workbook.xml", read("xl/workbook.xml").Replace("</sheets>", "</sheets><pivotCaches><pivotCache cacheId=\"1\" r:id=\"rId9\"/></pivotCaches>"));
        write("xl/_rels/workbook.xml.rels", read("xl/_rels/workbook.xml.rels").Replace("</Relationships>", "<Relationship Id=\"rId9\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition\" Target=\"pivotCache/pivotCacheDefinition1.xml\"/></Relationships>"));
        write("xl/pivotCache/pivotCacheDefinition1.xml", "<pivotCacheDefinition/>");
        write("xl/pivotCache/_rels/pivotCacheDefinition1.xml.rels", "<Relationships/>");
        write("xl/pivotCache/pivotCacheRecords1.xml", "<pivotCacheRecords/>");
      }
      var book = new WorkbookSettingsBridge(null, new object());
      book.Apply(new ByteSource2(File.OpenRead(path)));
      book.SetText("");
      string copy = Path.Combine(Path.GetTempPath(), "xl-pivot-" + Guid.NewGuid().ToString("N") + ".xlsx");
      book.SetDescription(copy);
      using (var saved = new ZipArchive(File.OpenRead(copy)))
      using (var r = new System.IO.StreamReader(saved.GetEntry("xl/pivotCache/pivotCacheDefinition1.xml").Open()))
        Assert.Contains("pivotCacheDefinition", r.ReadToEnd());
    }

    [Fact]
    public void NewNumberFormatTakesAnIdAfterTheLoadedOnes() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "1", "2" } }));
      using (var zip = new ZipArchive(File.Open(path, FileMode.Open), ZipArchiveMode.Update)) {
        string styles;
        using (var r = new System.IO.StreamReader(zip.GetEntry("xl/styles.xml").Open())) styles = r.ReadToEnd();
        zip.GetEntry("xl/styles.xml").Delete();
        using (var w = new StreamWriter(zip.CreateEntry("xl/styles.xml").Open()))
          w.Write(styles.Replace("<fonts", "<numFmts count=\"1\"><numFmt numFmtId=\"300\" formatCode=\"0.000\"/></numFmts><fonts"));
      }
      var book = Open(path, 0);
      book.Configure("LoadAllSheet=false");
      book.SetCell(1, "0.0000");
      string copy = Path.Combine(Path.GetTempPath(), "xl-numfmt-" + Guid.NewGuid().ToString("N") + ".xlsx");
      book.SetDescription(copy);
      using (var saved = new ZipArchive(File.OpenRead(copy)))
      using (var r = new System.IO.StreamReader(saved.GetEntry("xl/styles.xml").Open())) {
        var ids = System.Text.RegularExpressions.Regex.Matches(r.ReadToEnd(), "numFmtId=\"(\\d+)\" formatCode");
        Assert.Equal(2, ids.Count);
        Assert.NotEqual(ids[0].Groups[1].Value, ids[1].Groups[1].Value);
      }
    }

    [Fact]
    public void WeekdayCountsSundayAsSevenWhenMondayIsOne() {
      string path = XlsxFixture.Write(("S", new[] { new[] { "=WEEKDAY(DATE(2024,1,7),2)", "=WEEKDAY(DATE(2024,1,7),11)" } }));
      var book = Open(path, 0);
      Assert.Equal("7", Cell(book, 0, 0));
      Assert.Equal("7", Cell(book, 0, 1));
    }
  }
}
