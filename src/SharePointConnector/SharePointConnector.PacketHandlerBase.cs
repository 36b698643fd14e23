/*
 * Declares the abstract callbacks a packet handler subclass must supply: user ID text, key and
 * signature properties, child packet lookup, trust, user ID and attribute packets, packet lists,
 * raw packet data, signature check results and trust flag tests. The class adds no logic beyond
 * passing the owner to HandlerBase.
 */
namespace SharePointConnector
{
    internal abstract class PacketHandlerBase : HandlerBase
    {
        public abstract void AddUserIdText(string text);

        public abstract void SetKeyProperties(string keyId, string fingerprint, string text, int algorithm, string curve, int length, string created, string expires, string flags, bool secret);

        public abstract PacketNode GetChildPacket(string name);

        public abstract void SetSignatureDetails(string keyId, string issuer, string created, string expires, string algorithm, string hashAlgorithm, string userId, int type, int validity);

        public abstract void HandleTrustPacket(string value);

        public abstract void HandleUserIdPacket(string value);

        public abstract void HandleAttributePacket(string value);

        public abstract void HandlePacketList(CertificateList packets);

        public abstract void HandlePacketData(PacketData packet);

        public abstract void HandleSignatureCheck(PacketNode node, bool valid, bool checkedSignature);

        public abstract bool HasTrustFlag(int flag);

        public PacketHandlerBase(object owner) : base(owner)
        {
        }
    }
}
