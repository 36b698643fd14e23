using System.Collections.Generic;
using System.Xml;

namespace SharePointConnector
{
    /// <summary>
    /// An XML document component: the text is given (f(text)) and parsed (T()); a path of local
    /// names such as "/Envelope/Body/Response" (steps may carry a position, "item[2]", counted from 1)
    /// is tested (n) and selected (Select); f() is the selected element's XML.
    /// </summary>
    internal class XmlDocumentReader
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        private string input = "";
        private bool keepDocument = true;
        private XmlDocument document;
        private System.Xml.XmlElement current;

        /// <summary>Turns keeping the parsed document for path queries on or off.</summary>
        public void v(bool on) { keepDocument = on; }

        public void f(string text) { input = text ?? ""; }

        public void T()
        {
            document = new XmlDocument();
            document.PreserveWhitespace = true;
            try
            {
                document.LoadXml(input);
            }
            catch (XmlException ex)
            {
                throw new ParseException("500", "Invalid XML: " + ex.Message);
            }
            current = keepDocument ? document.DocumentElement : null;
        }

        public bool n(string path) { return Find(path) != null; }

        public void Select(string path)
        {
            System.Xml.XmlElement found = Find(path);
            if (found == null) throw new ParseException("500", "The XPath '" + path + "' does not exist.");
            current = found;
        }

        public string f() { return current == null ? "" : current.OuterXml; }

        /// <summary>Sets an option ("Name=Value") and returns "", or returns an option's value.</summary>
        public string m(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq > 0)
            {
                options[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1).Trim();
                return "";
            }
            string value;
            return options.TryGetValue(setting.Trim(), out value) ? value : "";
        }

        private System.Xml.XmlElement Find(string path)
        {
            if (document == null || !keepDocument) return null;
            XmlNode node = document;
            foreach (string step in (path ?? "").Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string name = step;
                int position = 1;
                int bracket = step.IndexOf('[');
                if (bracket > 0 && step.EndsWith("]"))
                {
                    name = step.Substring(0, bracket);
                    position = int.Parse(step.Substring(bracket + 1, step.Length - bracket - 2));
                }
                int colon = name.IndexOf(':');
                if (colon >= 0) name = name.Substring(colon + 1);
                XmlNode next = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && child.LocalName == name && --position == 0)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                node = next;
            }
            return node as System.Xml.XmlElement;
        }
    }
}
