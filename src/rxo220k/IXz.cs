/*
 * A cloneable base in which Clone makes a shallow memberwise copy, and equality and hashing stay
 * reference-based.
 */
using System;
namespace rxo220k {
    abstract class IXz : ICloneable {
        public virtual object Clone() {
            return MemberwiseClone();
        }
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
