/*
 * Wraps SymmetricAlgorithm's KeySize, BlockSize, FeedbackSize, IV and Key properties in virtual
 * get/set methods, and filters which Mode values reach the base setter.
 */
namespace HubSpotConnector {
    using EvdeFen.Sql;
    abstract internal class SymmetricCipherBase : System.Security.Cryptography.SymmetricAlgorithm {
        public virtual int GetKeySize() {
            return KeySize;
        }
        public virtual void SetKeySize(int value) {
            KeySize = value;
        }
        public virtual int GetBlockSize() {
            return BlockSize;
        }
        public virtual void SetBlockSize(int value) {
            BlockSize = value;
        }
        public virtual int GetFeedbackSize() {
            return FeedbackSize;
        }
        public virtual void SetFeedbackSize(int value) {
            FeedbackSize = value;
        }
        public override System.Security.Cryptography.CipherMode Mode {
            get {
                return base.Mode;
            }
            set {
                // CTS, the modes from CBC through CFB in enum order, and the numeric values 6 and
                // 7 skip base.Mode; any other value is passed on. ModeValue is assigned either
                // way, so the getter returns the new value.
                bool isHandledMode = (value == System.Security.Cryptography.CipherMode.CTS) || ((int)value == 6) || ((value >= System.Security.Cryptography.CipherMode.CBC) && (value <= System.Security.Cryptography.CipherMode.CFB)) || ((int)value == 7);
                if (!isHandledMode) {
                    base.Mode = value;
                }
                ModeValue = value;
            }
        }
        public virtual byte[] GetIV() {
            return IV;
        }
        public virtual void SetIV(byte[] value) {
             // The array is cloned before it is stored, so later changes to the caller's array do
             // not alter the IV; a null value throws at Clone, and SetKey behaves the same way.
             IV = ((byte[])(value.Clone()));
        }
        public virtual byte[] GetKey() {
            return Key;
        }
        public virtual void SetKey(byte[] value) {
            Key = ((byte[])(value.Clone()));
        }
    }
}
