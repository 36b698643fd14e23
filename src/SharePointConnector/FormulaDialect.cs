/*
 * Reads a term of the form column!RTF. An unquoted name is split at its first "!", so "Notes!RTF"
 * gives column Notes and function RTF. Only RTF, matched ignoring case, produces a
 * SqlFormulaColumn whose single argument is that column.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
   internal class FormulaDialect : Dialect
   {
      public override SqlExpression ReadTerm(SqlTokenizer tokenizer) {
         SqlToken token = tokenizer.LookaheadToken2();
         if (token.Kind == SqlToken.TOKEN_UNQUOTED_NAME && token.Value.Contains("!")) {
            tokenizer.NextToken();
            string value = token.Value;
            int separator = value.IndexOf('!');
            string column = StringHelper.Substring(value, 0, separator);
            string function = StringHelper.Substring(value, separator + 1);
            if (AttributeMatcher.EqualsIgnoreCase(function, "RTF")) {
               SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
               arguments.Add(new SqlGeneralColumn(column));
               return new SqlFormulaColumn(function, column, arguments);
            }
         }

         return null;
      }
   }
}
