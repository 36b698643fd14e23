namespace SharePointConnector {
  /// <summary>
  /// The events of the XML parser (IncrementalXmlParser). Element events carry the namespace
  /// URI, the qualified name, the local name and whether the element is empty.
  /// </summary>
  internal interface IXmlEventSink {
    /// <summary>Character data.</summary>
    void E(string text);
    /// <summary>Whitespace between elements.</summary>
    void F(string text);
    /// <summary>A comment.</summary>
    void S(string text);
    /// <summary>The end of a namespace prefix's scope.</summary>
    void I(string prefix);
    /// <summary>A processing instruction.</summary>
    void k(string text);
    /// <summary>A declaration such as a DOCTYPE.</summary>
    void u(string text);
    /// <summary>A parse error.</summary>
    void W(int code, string description);
    /// <summary>An entity with its parts.</summary>
    void S(string name, string[] values);
    /// <summary>A special section (CDATA) with its text.</summary>
    void I(string id, string text);
    /// <summary>A namespace prefix declared with its URI.</summary>
    void u(string prefix, string uri);
    /// <summary>The end of an element.</summary>
    void j(string uri, string qName, string localName, bool isEmpty);
    /// <summary>The start of an element; its attributes are readable on the parser until the next event.</summary>
    void ReadStartElement(string uri, string qName, string localName, bool isEmpty);
  }
}
