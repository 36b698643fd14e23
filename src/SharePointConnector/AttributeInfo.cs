/*
 * Holds four strings describing one attribute, Name, Value, Raw and Quote, each starting out
 * empty.
 */
namespace SharePointConnector
{
    internal class AttributeInfo
    {
        public AttributeInfo()
        {
            this.Name = "";
            this.Value = "";
            this.Raw = "";
            this.Quote = "";
        }

        public string Name;

        public string Value;

        public string Raw;

        public string Quote;
    }
}
