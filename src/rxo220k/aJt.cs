/*
 * Turns parameterized SQL text into plain text by replacing each parameter token with its value as
 * a SQL literal. Tokens are matched to the collection first by name and then by position. Values
 * are quoted only for the text and date-time type codes.
 */
using System;
using EvdeFen.Sql;

namespace rxo220k;

internal class aJt
{
    public virtual string p(string sql, QueryParameterCollection parameters)
    {
        SqlTokenizer sqlTokenizer = new SqlTokenizer(sql);
        JWR builder = new JWR();
        int position = 1;
        // Without parameters the input text is returned unchanged.
        if (parameters != null && parameters.Size() > 0)
        {
            while (!sqlTokenizer.EOF())
            {
                try
                {
                    SqlToken sqlToken = sqlTokenizer.NextToken();
                    if (sqlToken.IsParameter())
                    {
                        string value = sqlToken.Value;
                        // The lookup uses the position before it advances, so the first ? maps to
                        // a parameter named 1 or @1.
                        QueryParameter queryParameter = t(position, value, parameters);
                        // Only ? markers advance the position; named tokens such as @id leave it
                        // unchanged.
                        if (WnC.Ep("?", value))
                        {
                            position++;
                        }
                        int length = sqlToken.Value.Length;
                        string statementText = sqlTokenizer.GetStatementText();
                        // The tokenizer text since the last mark ends with the token itself, so
                        // the token's length is cut off before the literal is appended.
                        builder.zj(JIt.o(statementText, 0, statementText.Length - length));
                        builder.zj(p(queryParameter));
                        // Keeps the whitespace that followed the token in the source text.
                        if (builder.w() > 0 && sqlTokenizer.CurrentPosition() < sql.Length && char.IsWhiteSpace(sql[sqlTokenizer.CurrentPosition()]))
                        {
                            builder.zj(" ");
                        }
                        // Starts the next chunk after the replaced token, so the append after the
                        // loop adds only the text that remains.
                        sqlTokenizer.MarkStart();
                    }
                }
                catch (Exception ex)
                {
                    throw new IDH("Resolver", ex.Message, ex);
                }
            }
            builder.zj(sqlTokenizer.GetStatementText());
            return builder.ToString();
        }
        return sql;
    }
    protected internal virtual string p(QueryParameter parameter)
    {
        string valueAsString = parameter.GetValueAsString();
        if (valueAsString == null)
        {
            // A null value becomes the bare NULL keyword, without quotes.
            return "NULL";
        }
        if (u(parameter.GetDataType()))
        {
            JWR builder = new JWR(valueAsString.Length + 2);
            builder.zj("'");
            // Inner quotes are doubled, so O'Neil becomes 'O''Neil'.
            builder.zj(valueAsString.Replace("'", "''"));
            builder.zj("'");
            return builder.ToString();
        }
        return valueAsString;
    }
    protected internal bool u(int dataType)
    {
        // In GetSqlTypeName these codes map to DATE, TIMESTAMP, VARCHAR and TIME.
        if (dataType == 5 || dataType == 6 || dataType == 16 || dataType == 17)
        {
            return true;
        }
        return false;
    }
    public static QueryParameter t(int position, string name, QueryParameterCollection parameters)
    {
        if (name != null)
        {
            foreach (QueryParameter item in parameters)
            {
                string text = item.GetName();
                // An offset of 1 starts the comparison past a leading @, so @id and id are
                // compared on the same characters.
                int nameOffset = name.StartsWith("@") ? 1 : 0;
                int itemOffset = text.StartsWith("@") ? 1 : 0;
                if (WnC.u(name, nameOffset, text, itemOffset))
                {
                    return item;
                }
            }
        }
        // Positional fallback: a parameter named 2 or @2 matches the second ? marker.
        foreach (QueryParameter item2 in parameters)
        {
            string text2 = item2.GetName();
            int itemOffset2 = text2.StartsWith("@") ? 1 : 0;
            if (WnC.u(text2, itemOffset2, position + "", 0))
            {
                return item2;
            }
        }
        // An empty collection also ends here.
        throw new IDH("Resolver", WPy.u("Parameter {0} was not found in the parameter collection.", new object[] { position }));
    }
}
