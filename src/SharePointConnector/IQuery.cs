namespace SharePointConnector {
  /// <summary>
  /// Takes the text of a zip entry, piece by piece, as a LineReaderBase reads it.
  /// </summary>
  internal interface IQuery {
    void W(string text);
  }
}
