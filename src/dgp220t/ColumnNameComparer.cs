using System;

namespace dgp220t
{
    /// <summary>
    /// Compares two NamedRow records by their "ColumnName" value and returns that value as the key from
    /// SortKey.
    /// </summary>
    internal class ColumnNameComparer : KeyedComparer<NamedRow>
    {
        public override int CompareItems(NamedRow left, NamedRow right)
        {
            // If either side is null, the pair compares as equal, so null records neither sort
            // first nor throw.
            if (left != null && right != null)
            {
                string[] keys = { "ColumnName" };
                int result = 0;
                try
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        string leftValue = left.Get(keys[i]);
                        string rightValue = right.Get(keys[i]);
                        // A null leftValue would throw here, and that throw is not caught by the
                        // xL handler.
                        result = leftValue.CompareTo(rightValue);
                        if (result != 0)
                        {
                            break;
                        }
                    }
                }
                catch (xL)
                {
                }
                // If Get throws xL, result stays 0, so a record missing the field compares as
                // equal.
                return result;
            }
            return 0;
        }
        protected internal override string SortKey(NamedRow row)
        {
            try
            {
                return row.Get("ColumnName");
            }
            catch (xL)
            {
                // A missing name gives an empty key instead of an error.
                return "";
            }
        }
    }
}
