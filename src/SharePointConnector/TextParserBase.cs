namespace SharePointConnector {
  /// <summary>
  /// A text consumer fed through a StreamingDecoder: it takes the decoded characters.
  /// </summary>
  internal interface TextParserBase : ICharSink {
  }
}
