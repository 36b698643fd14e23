namespace SharePointConnector {
  /// <summary>
  /// Receives decoded characters.
  /// </summary>
  internal interface ICharSink {
    void WriteChars(char[] buffer, int offset, int count);
  }
}
