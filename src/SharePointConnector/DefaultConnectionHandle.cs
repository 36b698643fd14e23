namespace SharePointConnector {
  /// <summary>
  /// The session a connection of an edition opens (the edition is kept for its logs); its
  /// statements run through the data-access chain ProviderSetup builds.
  /// </summary>
  internal class DefaultConnectionHandle : ConnectionContext2 {
    private readonly string edition;

    public DefaultConnectionHandle(string edition) {
      this.edition = edition;
      SetDataAccess(ProviderSetup.CreateDataAccess(this, DataAccessOptions.EnhancedQuery));
    }

    public string GetEdition() { return edition; }
  }
}
