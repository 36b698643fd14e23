using EvdeFen.Sql;

namespace SharePointConnector
{
    sealed class AzureStorageOAuthProfile : GraphAuthorizerBase
    {
        readonly JsonNodeBuilder settings; 

        public AzureStorageOAuthProfile(JsonNodeBuilder settings) {
            this.settings = settings;
        }

        /// <summary>
        /// Applies the stored settings for the command and returns them.
        /// </summary>
        /// <param name="source">Command whose OAuth setting needs to be refreshed.</param>
        public override JsonNodeBuilder GetConnection(ConnectionContext source) {
          base.T(source, settings);
          // AAD needs a UseEvdeFenCallback setting to be set for the auth script to work
            settings.cB("UseEvdeFenCallback", "true");
            return settings;
        }

        public override string GetResourceUrl() {
          return "https://storage.azure.com/";
        }

        public override string GetSigningKey()
        {
          return "IOrOSmSkJB4JslPlW1ncyVm9mFH23NNJMcvtxAO3P+1QlTn1lHXJ51B2h6+zNgRR";
        }

        public override string GetAccessKey()
        {
          return "tgv/dR3t+pir+B5QPi8GFrz9bzSlWk8nRoAzPTnv8ny0epavnb3+/+ZXgkZ1JdQT";
        }
    }
}
