/*
 * Chooses a command factory for a connection from its connection properties and, when a parsed
 * query is present, from the query's selected columns. When neither ExcelFile nor URI is set, the
 * file factory is used. A horizontal orientation, a comma in Orientation or Header, or a formula
 * column in the query selects the range factory. Every other case falls back to the text factory.
 */
using EvdeFen.Sql;

namespace SharePointConnector {
   internal sealed class CommandSelector {
      private readonly IDataConnection Connection;
      private readonly SqlParser Parser;

      public CommandSelector(IDataConnection connection, SqlParser parser) {
         Connection = connection;
         Parser = parser;
      }

      public CommandFactory SelectCommand() {
         string excelFile = Connection.GetConnectionProperty("ExcelFile");
         string uri = Connection.GetConnectionProperty("URI");
         // Both must be null or empty for the file factory; a value in either one is enough to
         // move on to the layout checks.
         if (AttributeMatcher.IsNullOrEmpty(excelFile) && AttributeMatcher.IsNullOrEmpty(uri)) {
            return new FileCommandFactory();
         }
         string orientation = Connection.GetConnectionProperty("Orientation");
         if (AttributeMatcher.EqualsIgnoreCase("Horizontal", orientation)) {
            return new RangeCommandFactory();
         }
         // A comma marks a list of name=value entries such as "Sheet1=horizontal,Sheet2=vertical",
         // the form ParseNameValues in ExcelCommandBase reads per sheet.
         if (orientation != null && orientation.IndexOf(",") != -1) {
            return new RangeCommandFactory();
         }
         string header = Connection.GetConnectionProperty("Header");
         if (header != null && header.IndexOf(",") != -1) {
            return new RangeCommandFactory();
         }
         if (Parser != null) {
            if (FormulaColumnChecker.HasFormulaColumns(Parser.GetStatement().GetColumns())) {
               return new RangeCommandFactory();
            }
            return new TextCommandFactory();
         }
         return new TextCommandFactory();
      }

      internal static class FormulaColumnChecker {
         public static bool HasFormulaColumns(SqlCollection<SqlColumn> columns) {
            bool found = false;
            foreach (var column in columns) {
                  // A column counts if the parser built it as a SqlFormulaColumn or if its name
                  // ends with the case-sensitive suffix "!RTF", as in "Notes!RTF"; the first match
                  // ends the scan.
                  if (column is SqlFormulaColumn) {
                     found = true;
                     break;
                  }
                  if (column.GetColumnName().EndsWith(Suffix)) {
                     found = true;
                     break;
                  }
            }
            return found;
         }

         private static string Suffix = "!RTF";
      }
   }
}
