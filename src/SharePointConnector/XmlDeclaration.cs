/*
 * Declaration settings that default to version 1.0, utf-8 and standalone; Clone gives a shallow
 * copy.
 */
namespace SharePointConnector
{
    internal class XmlDeclaration : CloneableBase
    {
        private string _Version = "1.0";
        private string _Encoding = "utf-8";
        private bool _Standalone = true;

        public XmlDeclaration()
        {
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
