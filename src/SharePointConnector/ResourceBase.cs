namespace SharePointConnector {
  /// <summary>
  /// A table of message translations: Localize gives the text of a message in a language.
  /// </summary>
  internal interface ResourceBase {
    string Localize(string language, string message);
  }
}
