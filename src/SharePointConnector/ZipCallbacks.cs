namespace SharePointConnector {
  /// <summary>
  /// Receives the bytes of a zip entry as the archive component extracts it.
  /// </summary>
  internal interface ZipCallbacks {
    void OnData(byte[] data, string entry, long bytesExtracted, int percent);
  }
}
