/*
 * Session subclass whose info object is a SegmentDocument built around the session itself.
 */
namespace SharePointConnector
{
    internal sealed class SessionWrapper : SessionBase
    {
        public SessionWrapper(object c) : base(null, c)
        {
        }

        protected internal override SessionToken CreateInfo()
        {
            // Each call returns a new instance rather than a cached one.
            return new SegmentDocument(false, this);
        }
    }
}
