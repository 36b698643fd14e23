/*
 * Namespace declaration made of a location and a prefix, both empty by default. Equals against a
 * string compares it with the location, and ToString writes the xmlns declaration.
 */
using System;


namespace SharePointConnector
{
    internal class XmlNamespaceAttribute : CloneableBase
    {
        private string _Location;
        private string _Prefix;

        public XmlNamespaceAttribute() : this("", "")
        {
        }

        public XmlNamespaceAttribute(string p_location, string p_prefix)
        {
            _Location = p_location;
            _Prefix = p_prefix;
        }

        public override bool Equals(object other)
        {
            if (other is string)
            {
                string theOther = (string)other;
                // A string with a colon after its first character is compared as prefix:string
                // against prefix:location, which matches only when the string equals the location,
                // for example "a:b" against location "a:b".
                if (theOther.IndexOf(":") > 0)
                {
                    return (_Prefix + ":" + theOther).Equals(_Prefix + ":" + _Location);
                }
                else
                {
                    return theOther.Equals(_Location);
                }
            }

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            TextBuffer buffer = new TextBuffer();
            buffer.Append("xmlns");
            // The prefix "xmlns" writes a bare xmlns="location"; prefix "p" with location "urn:x"
            // gives xmlns:p="urn:x".
            if (!_Prefix.Equals("xmlns"))
            {
                buffer.Append(":" + _Prefix);
            }

            buffer.Append("=\"" + _Location + "\"");
            return buffer.ToString();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
