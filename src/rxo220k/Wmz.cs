/*
 * Compares and names IDt property rows. The static table Q lists the field names these rows carry.
 * IU orders two rows by Category, then Name. DP returns the row's Name, and DG and DC reject a bad
 * property index or name by throwing IDH.
 */
using System;

namespace rxo220k
{
    internal partial class Wmz : aRl<IDt>
    {
        static Wmz()
        {
            Wmz.Q = new string[]
            {
                "Name",
                "ShortDescription",
                "Type",
                "Values",
                "Default",
                "Category",
                "Required",
                "Value",
                "IsSessionProperty",
                "Sensitivity",
                "PropertyName",
                "Ordinal",
                "CatOrdinal",
                "Hierarchy",
                "alias",
                "display",
                "placeholder",
                "usercredential"
            };
        }

        /// <summary>
        /// Rows are compared on Category first; Name breaks ties. Category "A" before "B" sorts
        /// first whatever the names. When either row is null the result is 0. An IDH from nk ends
        /// the loop and returns the last result, which is 0 when it fails on Category.
        /// </summary>
        public override int IU(IDt idt, IDt idt2)
        {
            if (idt != null && idt2 != null)
            {
                string[] array = new string[]
                {
                    "Category",
                    "Name"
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
        protected internal override string DP(IDt idt)
        {
            try
            {
                return idt.nk("Name");
            }
            catch (IDH)
            {
            }
            return "";
        }

        /// <summary>
        /// Both lookups fail unconditionally: any call throws an IDH with the offending index or
        /// name in its message.
        /// </summary>
        protected internal override void DG(int i)
        {
            throw new IDH("SqlException", WPy.u("Invalid porperty index [{0}].", new object[]
            {
                i
            }));
        }

        protected internal override void DC(string name)
        {
            throw new IDH("SqlException", WPy.u("Invalid property name '{0}'.", new object[]
            {
                name
            }));
        }
    }
}
