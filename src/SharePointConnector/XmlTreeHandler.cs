/*
 * Builds up the raw text of XML elements while an incremental parser reports events. A start event
 * pushes a TextComposer that holds the element's pairs and its raw header. Text events append the
 * parser's raw text to the top composer. An end event sets the footer, pops the composer and adds
 * its composed text to the parent only when the parent is enabled. Children take their enabled
 * state from the parent, and MarkPreserved switches it on. Initialize must run first, because the
 * raw-text reads go through the parser it creates.
 */
using System;


namespace SharePointConnector {
    /// <summary>
    /// Collects the text of the XML elements read from a reader
    /// as a stack of open elements.
    /// </summary>
    internal class XmlTreeHandler : IXmlEventSink, IQuery {
        /// <summary>
        /// Set when a start element's space attribute is "preserve" and cleared by the end of any
        /// element, a nested one included; while set, OnCharacters keeps text.
        /// </summary>
        protected internal bool preserveSpace;
        protected internal IncrementalXmlParser xmlWriter;

        /// <summary>
        /// The options are set before the reader gets this sink and starts reading, so they apply
        /// from the first event; CheckPendingException comes from checkPendingException.
        /// </summary>
        public virtual void Initialize(LineReaderBase reader) {
            this.xmlWriter = new IncrementalXmlParser(this, new object());
            this.xmlWriter.Config("CacheContent=false");
            this.xmlWriter.y(false);
            this.xmlWriter.Config("TreatEntityAsText=true");
            this.xmlWriter.T(false);
            this.xmlWriter.Config("PreserveWhitespace=true");

            if (this.checkPendingException) {
                xmlWriter.Config("CheckPendingException=true");
            } else {
                this.xmlWriter.Config("CheckPendingException=false");
            }

            reader.SetSink(this);
            reader.ReadNext();
        }

        /// <summary>
        /// Only takes effect if called before Initialize, the one place the flag is read.
        /// </summary>
        public void SetCheckPendingException(bool check) {
            this.checkPendingException = check;
        }

        public string GetOptionValue(string name) {
            return xmlWriter.GetAttribute(name);
        }

        /// <summary>
        /// Give access to the text of the current element
        /// </summary>
        public string GetCurrentRawText() {
            // This and the next two accessors read the innermost open element and return "" rather
            // than null when none is open.
            if (this.elements.o() > 0) {
                return ((TextComposer) this.elements.T(this.elements.o() - 1)).GetBody();
            } else {
                return "";
            }
        }

        /// <summary>
        /// Give access to a value of the current element
        /// </summary>
        public string GetCurrentElementValue(string name) {
            if (this.elements.o() > 0) {
                return ((TextComposer) this.elements.T(this.elements.o() - 1)).Lookup(name);
            } else {
                return "";
            }
        }

        /// <summary>
        /// Give access to the composed text of the current element
        /// </summary>
        public string GetCurrentText() {
            if (this.elements.o() > 0) {
                return ((TextComposer) this.elements.T(this.elements.o() - 1)).Compose();
            } else {
                return "";
            }
        }

        public IncrementalXmlParser GetWriter() {
            return this.xmlWriter;
        }

        protected internal virtual void OnStartElement(string uri, string localName, string qName, bool empty) {
        }

        protected internal virtual void OnEndElement(string uri, string localName, string qName, bool empty) {
        }

        /// <summary>
        /// The default keeps the parser's current raw text, not the text argument; subclasses may
        /// override it.
        /// </summary>
        public virtual void OnText(string text) {
            this.AppendRawText();
        }

        public void S(string text) {
            this.AppendRawText();
        }

        public void I(string text) {
            this.AppendRawText();
        }

        public void W(int code, string text) {
        }

        public void S(string name, string[] values) {
            this.AppendRawText();
        }

        /// <summary>
        /// Character text is kept only while preserveSpace is set.
        /// </summary>
        public void OnCharacters(string text) {
            if (this.preserveSpace) {
                this.AppendRawText();
            }
        }

        public void u(string text) {
            this.AppendRawText();
        }

        public void k(string text) {
            this.AppendRawText();
        }

        public void I(string name, string value) {
            this.AppendRawText();
        }

        public void u(string name, string value) {
            this.AppendRawText();
        }

        /// <summary>
        /// A prefix is dropped, so "x:row" becomes "row"; the root starts disabled because it has
        /// no parent to inherit from.
        /// </summary>
        public void OnBeginElement(string uri, string qName, string localName, bool empty) {
            bool enabled = false;
            int pos = qName.IndexOf(":");

            if (pos >= 0) {
                qName = StringHelper.Substring(qName, pos + 1);
            }

            if (this.elements.o() > 0) {
                enabled = ((TextComposer) this.elements.T(this.elements.o() - 1)).GetEnabled();
            }

            TextComposer element = new TextComposer(qName);

            element.SetEnabled(enabled);
            element.LoadPairs(this.xmlWriter);
            // The header is the parser's raw text for this start tag.
            element.SetHeader(this.xmlWriter.Config("RawText"));
            this.elements.Add(element);

            if (this.xmlWriter.GetAttribute("space").Equals("preserve")) {
                this.preserveSpace = true;
            }

            // The hook runs after the push, so the Get methods inside it see the new element.
            this.OnStartElement(uri, qName, localName, empty);
        }

        public void OnFinishElement(string uri, string qName, string localName, bool empty) {
            this.preserveSpace = false;

            int pos = qName.IndexOf(":");

            if (pos >= 0) {
                qName = StringHelper.Substring(qName, pos + 1);
            }

            // Assumes a matching start event pushed this element.
            TextComposer element = (TextComposer) this.elements.T(this.elements.o() - 1);

            // An empty element ("<a/>") was all in its header: it has no end tag of its own.
            element.SetFooter(empty ? "" : this.xmlWriter.Config("RawText"));
            // The hook runs before the pop, so the element is still current and already has its
            // footer.
            this.OnEndElement(uri, qName, localName, empty);
            this.elements.h(this.elements.o() - 1);

            if (this.elements.o() > 0) {
                TextComposer parent = (TextComposer) this.elements.T(this.elements.o() - 1);

                if (parent.GetEnabled()) {
                    // Text of a disabled parent is dropped, so only subtrees below a MarkPreserved
                    // element reach their ancestors.
                    parent.Append(element.Compose());
                }
            }
        }

        /// <summary>
        /// Enables the open element, so elements opened inside it afterwards inherit the enabled
        /// state.
        /// </summary>
        public void MarkPreserved() {
            if (this.elements.o() > 0) {
                ((TextComposer) this.elements.T(this.elements.o() - 1)).SetEnabled(true);
            }
        }

        /// <summary>
        /// With no element open, the raw text is fetched but stored nowhere.
        /// </summary>
        private void AppendRawText() {
            if (this.elements.o() == 0) {
                this.xmlWriter.Config("RawText");

                return;
            }

            ((TextComposer) this.elements.T(this.elements.o() - 1)).Append(this.xmlWriter.Config("RawText"));
        }

        /// <summary>
        /// Text given through IQuery.W also ends up here, passed on to the parser.
        /// </summary>
        public void SetRawText(string text) {
            this.xmlWriter.FeedText(text);
        }

        /// <summary>
        /// These explicit interface members route the parser's callbacks to the named handlers
        /// above.
        /// </summary>
        void IQuery.W(string text) { SetRawText(text); }
        void IXmlEventSink.E(string text) { OnText(text); }
        void IXmlEventSink.F(string text) { OnCharacters(text); }
        void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) { OnFinishElement(uri, qName, localName, isEmpty); }
        void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) { OnBeginElement(uri, qName, localName, isEmpty); }

        /// <summary>
        /// The stack of open elements
        /// </summary>
        private MessageList elements = new MessageList();

        /// <summary>
        /// Defaults to true, so Initialize turns CheckPendingException on unless it was disabled
        /// first.
        /// </summary>
        private bool checkPendingException = true;
    }
}
