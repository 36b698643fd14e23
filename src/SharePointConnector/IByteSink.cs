namespace SharePointConnector {
  /// <summary>
  /// Receives encoded bytes.
  /// </summary>
  internal interface IByteSink {
    void Write(byte[] buffer, int offset, int count);
  }
}
