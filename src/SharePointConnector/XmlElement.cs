/*
 * Element node with attribute and child lists, text content and a formatter. Clone is memberwise,
 * so a clone shares those same lists with the original.
 */
namespace SharePointConnector
{
    internal class XmlElement : CloneableBase
    {
        private MessageList mAttributes;
        public MessageList Children;
        public string Content;
        private bool hasBlankLinesAfter;
        private AttributeInfo formatter;

        public XmlElement()
        {
            mAttributes = new MessageList();
            Children = new MessageList();
            formatter = new AttributeInfo();
            hasBlankLinesAfter = true;
            Content = "";
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
