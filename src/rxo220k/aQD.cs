/*
 * Compares and names IDt rows by their ColumnName value. IU orders two rows by that value, and DP
 * returns it.
 */
using System;

namespace rxo220k
{
    internal class aQD : aRl<IDt>
    {
        /// <summary>
        /// Null rows compare as 0. An IDH from nk also yields 0, because result is still 0 when the
        /// single key fails.
        /// </summary>
        public override int IU(IDt idt, IDt idt2)
        {
            if (idt != null && idt2 != null)
            {
                string[] array = new string[]
                {
                    "ColumnName"
                };
                int result = 0;
                try
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        string left = idt.nk(array[i]);
                        string right = idt2.nk(array[i]);
                        result = left.CompareTo(right);
                        if (result != 0)
                        {
                            break;
                        }
                    }
                }
                catch (IDH)
                {
                }
                return result;
            }
            return 0;
        }

        /// <summary>
        /// An IDH from nk gives "" rather than an exception.
        /// </summary>
        protected internal override string DP(IDt row)
        {
            try
            {
                return row.nk("ColumnName");
            }
            catch (IDH)
            {
            }
            return "";
        }
    }
}
