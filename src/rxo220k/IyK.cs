/*
 * Holds lists of IyW, a current list and a count; x() returns all three to their empty state.
 */
using System.Collections.Generic;

namespace rxo220k
{
    internal sealed class IyK
    {
        private IList<IList<IyW>> groups = new List<IList<IyW>>();

        private IList<IyW> current;

        private int count;

        public void x()
        {
            groups.Clear();
            current = null;
            count = 0;
        }
    }
}
