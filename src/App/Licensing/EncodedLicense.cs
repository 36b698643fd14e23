/*
 * Wraps key bytes as a License whose LicenseKey encodes the whole array on each read.
 */
namespace App.Licensing
{
    internal sealed class EncodedLicense : System.ComponentModel.License
    {
        public byte[] KeyData = null;

        public EncodedLicense(byte[] data) { this.KeyData = data; }

        public override string LicenseKey
        {
            get {
                // The bytes are null after Dispose or when null was passed in, so the key becomes
                // empty.
                if (this.KeyData == null) return "";
                return LicenseCodec.Encode(this.KeyData, 0, this.KeyData.Length);
            }
        }


        public override void Dispose() { this.KeyData = null; }
    }
}
