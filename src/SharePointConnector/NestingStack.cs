/*
 * Holds a list of frames of XmlNamespaceAttribute lists, a current frame and a depth; Clear
 * empties the frames and resets both.
 */
using System.Collections.Generic;

namespace SharePointConnector
{
    internal sealed class NestingStack
    {
        public void Clear()
        {
            this.frames.Clear();
            this.current = null;
            this.depth = 0;
        }

        private IList<IList<XmlNamespaceAttribute>> frames = new List<IList<XmlNamespaceAttribute>>();

        private IList<XmlNamespaceAttribute> current;

        private int depth;
    }
}
