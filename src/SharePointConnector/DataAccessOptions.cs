namespace SharePointConnector {
  /// <summary>
  /// Which data access chain ProviderSetup.CreateDataAccess builds: EnhancedQuery adds the
  /// parameter layer between logging and command handling.
  /// </summary>
  internal enum DataAccessOptions {
    EnhancedQuery
  }
}
