/*
 * Orders JsonNodeBuilder nodes by their ColumnName value, read through jlu, for use by
 * ComparerBase. Compare walks a list of keys and stops at the first key whose values differ.
 * GetSortKey gives that same value as a single sort key. Both swallow ParseException from jlu, so
 * an unreadable node compares equal or gets an empty key.
 */
namespace SharePointConnector
{
    using EvdeFen.Sql;
    using System;

    internal class ColumnNameComparer : ComparerBase<JsonNodeBuilder>
    {
        public override int Compare(JsonNodeBuilder left, JsonNodeBuilder right)
        {
            // Either side being null yields 0, so a null node counts as equal to anything rather
            // than sorting first or last.
            if (left != null && right != null)
            {
                string[] keys = new String[] { "ColumnName" };
                int result = 0;
                try
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        String leftValue = left.jlu(keys[i]);
                        String rightValue = right.jlu(keys[i]);
                        // String.CompareTo is culture-sensitive, so the order follows the current
                        // culture's rules rather than ordinal character codes.
                        result = leftValue.CompareTo(rightValue);
                        if (result != 0)
                        {
                            break;
                        }
                    }
                }
                catch (ParseException)
                {
                }
                return result;
            }
            return 0;
        }

        protected internal override string GetSortKey(JsonNodeBuilder node)
        {
            try
            {
                return node.jlu("ColumnName");
            }
            catch (ParseException)
            {
            }
            return "";
        }
    }
}
