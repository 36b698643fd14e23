namespace SharePointConnector
{
    using System;
    /// <summary> Implements caching functionalities. </summary>
    /// <seealso cref="SheetEngine"/>
    internal class DependencyRegistry {
        /// <summary> Clears all cache. </summary>
        public void Clear() {
            registrations.Clear();
        }
        /// <summary> Clears the registered ranges for a cell from the 
        /// keyset. </summary>
        /// <param name="cell"> The <see cref="SheetEngine.Cell"/> object representing a cell 
        /// or a cell range. </param>
        public void Remove(SheetEngine.Cell cell) {
            registrations.Remove(cell);
        }
        /// <summary> Registers a range for the recently set formula cell in the 
        /// keyset of the cache. </summary>
        /// <param name="cell"> The formula cell. </param>
        /// <param name="range"> The range the cell depends on. </param>
        public void Add(SheetEngine.Cell cell, CellRange range) {
            // A null cell is ignored.
            if (cell == null) {
                return;
            }
            ItemList<CellRange> ranges;
            if (registrations.ContainsKey(cell)) {
                ranges = (ItemList<CellRange>)registrations.Get(cell);
            }
            else {
                ranges = new System.Collections.Generic.List<CellRange>();
                registrations.J(cell, ranges);
            }
            // Ranges are compared with Equals, so the same range registered twice is kept once.
            for (int index = 0; index < ranges.Count; index++) {
                if (ranges[index].Equals(range)) {
                    return;
                }
            }
            ranges.Add(range);
        }
        /// <summary> Returns a collection of <see cref="SheetEngine.Cell"/> objects whose 
        /// registered ranges contain the given position. </summary>
        /// <param name="sheet"> The sheet index. </param>
        /// <param name="row"> The row index. </param>
        /// <param name="column"> The column index. </param>
        /// <returns> A collection of <see cref="SheetEngine.Cell"/> objects, or null 
        /// if nothing is registered. </returns>
        public ItemList<SheetEngine.Cell> FindMatchingKeys(int sheet, int row, int column) {
            if (registrations.D() == 0) {
                return null;
            }
            ItemList<SheetEngine.Cell> matches = new System.Collections.Generic.List<SheetEngine.Cell>();
            IDataValueProvider keys = registrations.GetKeys();
            while (keys.HasValue()) {
                var cell = (SheetEngine.Cell)keys.GetValue();
                using (var ranges = ((ItemList<CellRange>)registrations.Get(cell)).v()) {
                    while (ranges.MoveNext()) {
                        // A cell is added once for each of its ranges that contains the position,
                        // so one cell can appear more than once.
                        if (ranges.Current.Contains(sheet, row, column)) {
                            matches.Add(cell);
                        }
                    }
                }
            }
            return matches;
        }
        /// <summary> Returns a hashtable containing cell/cell range objects 
        /// and corresponding hash code sets. </summary>
        /// <returns> A hashtable containing <see cref="SheetEngine.Cell"/> objects and 
        /// corresponding range sets (collections of <see cref="CellRange"/> objects). </returns>
        public PropertyDictionary GetRegistrations() {
            return registrations;
        }
        private PropertyDictionary registrations = new PropertyDictionary();
    }
}
