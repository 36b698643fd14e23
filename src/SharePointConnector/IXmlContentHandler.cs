namespace SharePointConnector {
  /// <summary>
  /// The events MarkupTokenizer raises on the handler it is given (element events carry the
  /// namespace URI, two forms of the name and whether the element is empty).
  /// </summary>
  internal interface IXmlContentHandler {
    void E(string text);
    void F(string text);
    void S(string text);
    void I(string text);
    void k(string text);
    void u(string text);
    void jjj(string name);
    void S(string name, string[] values);
    void I(string name, string content);
    void u(string name, string value);
    void l(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
    void j(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
  }
}
