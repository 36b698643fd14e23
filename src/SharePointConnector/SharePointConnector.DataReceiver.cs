/*
 * DataReceiver appends each incoming data block to a ByteBuffer target, and it is enabled only
 * while a target is set. HandlerBase adds one abstract ProcessPackets entry point to ProtocolBase.
 */
namespace SharePointConnector
{
    internal sealed class DataReceiver : StreamReceiverBase
    {
        internal ByteBuffer Target;

        public DataReceiver(object owner, object source) : base(owner, source)
        {
            Target = null;
        }

        public void SetTarget(ByteBuffer target)
        {
            Target = target;
            ((ArchiveComponent)this).SetEnabled(Target != null);
        }

        /// <summary>
        /// Reset runs first, and setting the target to null also disables the receiver.
        /// </summary>
        public void ResetTarget()
        {
            Reset();
            SetTarget(null);
        }

        protected internal override void OnDataBlock(byte[] data, string name, long offset, int length)
        {
            if (Target != null)
            {
                Target.Append(data);
            }
        }
    }

    internal abstract class HandlerBase : ProtocolBase
    {
        public abstract void ProcessPackets(string source, string options, string[] arguments);

        public HandlerBase(object owner) : base(owner)
        {
        }
    }
}
