/*
 * Keeps, for each key, a list of distinct areas in a hash table and reports which keys own an area
 * that accepts a given integer triple. Keys are removed whole, and e() hands out the table itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace rxo150M {
    internal sealed class QBU {
        private Hashtable entries = new Hashtable();
        public void e(QaP.oZ key) { entries.Remove(key); }
        /// <summary>
        /// A null key is ignored. A key seen for the first time gets an empty list stored. An area
        /// already in the list by Equals is not added again.
        /// </summary>
        public void e(QaP.oZ key, Qac area) {
            if(key == null) {
                return;
            }
            List<Qac> areas;
            if (entries.ContainsKey(key)) {
                areas = (List<Qac>)QSk.C(entries, key);
            } else {
                areas = new List<Qac>();
                QSk.W(entries, key, areas);
            }
            for (int index = 0; index < areas.Count; index++) {
                Qac existing = areas[index];
                if (existing.Equals(area)) {
                    return;
                }
            }
            areas.Add(area);
        }
        /// <summary>
        /// Returns null rather than an empty list when there are no keys. A key is added once per
        /// matching area, so it can appear more than once.
        /// </summary>
        public List<QaP.oZ> e(int a, int b, int c) {
            if (QSk.D(entries) == 0) {
                return null;
            }
            List<QaP.oZ> result = new List<QaP.oZ>();
            System.Collections.IEnumerator keys = QSk.W(entries);
            while (keys.MoveNext()) {
                QaP.oZ key = (QaP.oZ)keys.Current;
                List<Qac> areas = (List<Qac>)QSk.C(entries, key);
                foreach (Qac area in areas) {
                    if (area.e(a, b, c)) {
                        result.Add(key);
                    }
                }
            }
            return result;
        }
        public Hashtable e() { return entries; }
    }
}
