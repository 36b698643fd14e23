/*
 * Keeps parallel name, URL and reference lists that are read at one movable position: SetPosition
 * picks the row, the Current methods read it, and RemoveAt removes a given index from all three.
 */
using System;

namespace SharePointConnector {

    internal class ListItemCursor : ICloneable {

        private int position;
        private readonly StringList names = new StringList();
        private readonly StringList urls = new StringList();
        private readonly StringList references = new StringList();

        public ListItemCursor() {
            this.position = 0;
        }

        public int RowCount() {
            return names.Count();
        }

        public string CurrentName() {
            return names.GetItemText(position);
        }

        public string CurrentUrl() {
            return urls.GetItemText(position);
        }

        public string CurrentReference() {
            return references.GetItemText(position);
        }

        public void RemoveAt(int index) {
            names.RemoveAt(index);
            urls.RemoveAt(index);
            references.RemoveAt(index);
        }

        public void SetPosition(int index) {
            position = index;
        }

        public void SetName(string value) {
            // Inserts rather than replaces, which shifts later entries back; names and URLs stay
            // aligned only when both setters run for each row.
            names.Insert(position, value);
        }

        public void SetUrl(string value) {
            urls.Insert(position, value);
        }

        /// <summary>
        /// MemberwiseClone copies field references, so a clone shares these lists and only position
        /// is its own.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

    }

}
