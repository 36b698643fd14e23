/*
 * Collects the tables defined for one sheet. Complete opens each table part path in turn and
 * extracts it. For every table element, OnStartElement records the displayName attribute mapped to
 * the sheet name passed through SheetUtils.QuoteSheetName, then "!", then the ref attribute.
 */
namespace SharePointConnector {
    internal sealed class TablePartReader : XmlHandlerBase {
        /*字段*/private ValueMap<string, string> tableNames;
        /*字段*/private ItemList<string> tablePaths;
        /*字段*/private string sheetName;

        /*构造函数*/public TablePartReader(EntryExtractorBase /*参数*/ extractor, object /*参数*/ syncRoot, string /*参数*/ sheet, ItemList<string> /*参数*/ paths) : base(extractor, syncRoot) {
            tablePaths = paths;
            sheetName = sheet;
            tableNames = new ValueMap<string, string>();
        }
        
        /*方法*/public ValueMap<string, string> GetTableNames() {
            return tableNames;
        }
        
        /*方法*/public override void Complete() {
            using (ItemEnumerator<string> enumerator = tablePaths.v()) {
                while (enumerator.MoveNext()) {
                    string text = enumerator.Current;
                    source.Open(text);
                    // With an EntryStreamReader as the source, one call extracts the whole table
                    // part.
                    source.TryReadChunk();
                }
            }
        }

        /*方法*/public override void OnStartElement(string /*参数*/ elementName, bool /*参数*/ isEmpty) {
            // For example, displayName "Sales" with ref "A1:C10" on a sheet named Q1 maps "Sales"
            // to the quoted name of Q1 followed by "!A1:C10".
            if (elementName.Equals("table")) tableNames.MI(reader.GetAttribute("displayName"), SheetUtils.QuoteSheetName(sheetName) + "!" + reader.GetAttribute("ref"));
        }
    }
}
