/*
 * A token that pairs a value with a name. It can be compared with a plain string and renders as an
 * assignment of the quoted value.
 */
using EvdeFen.Sql;
using System;
namespace rxo220k {
    class IyW : IXz {
        private String value;
        private String name;
        public IyW() : this("", "") {
        }
        public IyW(String tokenValue, String tokenName) {
            value = tokenValue;
            name = tokenName;
        }
        public override bool Equals(object obj) {
            if (obj is String) {
                String s = (String)obj;
                // With a colon in the string, the same name is prepended to both sides, so both
                // branches end up comparing the string with the value.
                if (s.IndexOf(":") > 0) {
                    return (name + ":" + s).Equals(name + ":" + value);
                }
                else {
                    return s.Equals(value);
                }
            }
            else {
                return base.Equals(obj);
            }
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
        /// <summary>
        /// For the name "xmlns" only ="value" is written; any other name gives :name="value". For
        /// example, name p and value u render as :p="u".
        /// </summary>
        public override string ToString() {
            JWR buffer = new JWR();
            buffer.zj("");
            if (!name.Equals("xmlns")) {
                buffer.zj(":" + name);
            }
            buffer.zj("=\"" + value + "\"");
            return buffer.ToString();
        }
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
