using System;
using System.Collections;

namespace HubSpotConnector {
    /// <summary>
    /// Name/value table of a request's form fields and of a response's values.
    /// Keys that are strings compare without regard to case.
    /// </summary>
    public class FormParameters : Hashtable {
        public FormParameters() : base(StringComparer.OrdinalIgnoreCase) {
        }

        public void Set(object key, object value) => this[key] = value;

        public object Get(object key) => this[key];

        public int GetCount() => Count;

        /// <summary>An enumerator over the keys.</summary>
        public IKeyEnumerator GetKeyEnumerator() => new KeyEnumerator(Keys);

        private sealed class KeyEnumerator : IKeyEnumerator {
            private readonly IEnumerator keys;
            private bool? pending;

            public KeyEnumerator(ICollection keys) {
                this.keys = new ArrayList(keys).GetEnumerator();
            }

            public bool HasMoreElements() {
                if (pending == null) pending = keys.MoveNext();
                return pending.Value;
            }

            public object NextElement() {
                if (!HasMoreElements()) throw new InvalidOperationException("No more keys.");
                pending = null;
                return keys.Current;
            }
        }
    }
}
