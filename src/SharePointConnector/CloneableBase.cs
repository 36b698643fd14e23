/*
 * Base class whose Clone returns a shallow memberwise copy. Its Equals and GetHashCode keep
 * reference identity until a subclass overrides them.
 */
using System;


namespace SharePointConnector
{
    internal abstract class CloneableBase : ICloneable
    {
        protected CloneableBase()
        {
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
