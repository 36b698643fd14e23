/*
 * An attribute-like record with a name, namespace URI, prefix and value, all starting empty. It
 * can be matched against strings or other records and renders as prefix:name with a quoted value.
 */
using System;
namespace rxo220k {
    class IyR : IXz {
        private String name;
        private String namespaceUri;
        private String prefix;
        private String value;
        public IyR() {
            name = "";
            namespaceUri = "";
            prefix = "";
            value = "";
        }
        /// <summary>
        /// A name with a colon after its first character is compared with prefix:name, and any
        /// other name with the local name alone. For example, "x:id" matches prefix "x" with name
        /// "id", while ":id" is treated as unqualified.
        /// </summary>
        public bool V(String name) {
            if (name.IndexOf(":") > 0) {
                return name.Equals(prefix + ":" + this.name);
            }
            else {
                return name.Equals(this.name);
            }
        }
        public override bool Equals(object obj) {
            if (obj is String) {
                return V((String)obj);
            }
            else if (obj is IyR) {
                IyR other = (IyR)obj;
                // Two records are equal when their namespace URI and name match; prefix and value
                // are ignored.
                return namespaceUri.Equals(other.namespaceUri) && name.Equals(other.name);
            }
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
        public override string ToString() {
            JWR xmlFragment = new JWR();
            if ((prefix.Length > 0)) {
                xmlFragment.zj(prefix + ":");
            }
            // Single quotes are used when the value contains a double quote after its first
            // character. For example, the value a"b renders as name='a"b'.
            char delim = (value.IndexOf("\"") > 0) ? '\'' : '"';
            xmlFragment.zj(name + "=" + delim + value + delim);
            return (xmlFragment.ToString());
        }
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
