/*
 * Holds a fixed table that maps message keys to the text shown to users, and builds connector
 * exceptions from it. The constructor fills the table once. The static Instance is the copy that
 * CreateError hands to CatalogErrorFactory.CreateException, along with the provider name, key and
 * format arguments. Localize is the lookup side: it swaps a message for its table entry, but only
 * for the CatalogErrorFactory.ProviderName provider. Keys are the exact English sentences callers
 * pass, so a key and its call site must match character for character, placeholders like {0}
 * included.
 */
namespace HubSpotConnector
{
    using System;
    using System.Resources;
    internal class ErrorMessageCatalog : ErrorBase
    {
        #region Private Fields/Properties
        /// <summary>
        /// A map used for storing error messages.
        /// </summary>
        private LookupTable<string, string> messages = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ErrorMessageCatalog class.
        /// </summary>
        protected internal ErrorMessageCatalog()
        {
            // The table is created and filled here, so each catalog instance carries its own copy
            // of every entry; nothing in this class adds entries later.
            this.messages = new LookupTable<string, string>();

            // Most entries map a key to identical text, so Localize gives back the same words for
            // them; only the entries whose two strings differ change what users see.
            this.messages.Put("The number of input parameter names must match the number of parameter values.", "The number of input parameter names must match the number of parameter values.");
            this.messages.Put("A value is required for {0}.", "A value is required for {0}.");
            this.messages.Put("All queries against HubSpot must be authenticated.", "All queries against HubSpot must be authenticated.");
            this.messages.Put("The HubId must be specified to retrieve an access token.", "The HubId must be specified to retrieve an access token.");
            this.messages.Put("Joins are not currently supported.", "Joins are not currently supported.");
            this.messages.Put("GROUP BY is not currently supported.", "GROUP BY is not currently supported.");
            // The displayed text differs from its key here.
            // Localize(CatalogErrorFactory.ProviderName, this key) returns the "Only a WHERE
            // clause or the ORDER BY clause..." sentence, while callers must still pass the key as
            // written.
            this.messages.Put("The WHERE and ORDER BY clauses cannot both be used in the same statement when querying data from HubSpot.", "Only a WHERE clause or the ORDER BY clause, can be used when querying data from HubSpot. Both clauses cannot be used at the same time.");
            this.messages.Put("Only one ORDER BY statement can be specified when selecting data from HubSpot.", "Only one ORDER BY statement can be specified when selecting data from HubSpot.");
            this.messages.Put("When querying Contacts, only LastModifiedDate DESC and CreatedDate DESC can be used in the ORDER BY.", "When querying Contacts, only LastModifiedDate DESC and CreatedDate DESC can be used in the ORDER BY.");
            this.messages.Put("ORDER BY is not supported for the {0} table.", "ORDER BY is not supported for the {0} table.");
            this.messages.Put("When querying EmailCampaigns, data can only be filtered by Id.", "When querying EmailCampaigns, data can only be filtered by Id.");
            this.messages.Put("Invalid query. See the help for more information on the supported queries.", "Invalid query. See the help for more information on the supported queries.");
            this.messages.Put("When querying Contacts, data can be filtered by VID, Email, UserToken, ListId, or AssociatedCompanyId.", "When querying Contacts, data can be filtered by VID, Email, UserToken, ListId, or AssociatedCompanyId.");
            this.messages.Put("When querying CompanyProperties, data can only be filtered by Name.", "When querying CompanyProperties, data can only be filtered by Name.");
            this.messages.Put("When querying ContactProperties, data can only be filtered by GroupName or Name.", "When querying ContactProperties, data can only be filtered by GroupName or Name.");
            this.messages.Put("When querying CompanyPropertyGroups, data can only be filtered by Name.", "When querying CompanyPropertyGroups, data can only be filtered by Name.");
            this.messages.Put("When querying ContactPropertyGroups, data can only be filtered by Name.", "When querying ContactPropertyGroups, data can only be filtered by Name.");
            this.messages.Put("When querying ContactsInList, data can only be filtered by ListId.", "When querying ContactsInList, data can only be filtered by ListId.");
            this.messages.Put("When querying ContactLists, data can be filtered by ListId or IsDynamic.", "When querying ContactLists, data can be filtered by ListId or IsDynamic.");
            this.messages.Put("When querying EmailSubscriptions, data can only be filtered by Email.", "When querying EmailSubscriptions, data can only be filtered by Email.");
            this.messages.Put("When querying Forms, data can be filtered by Id.", "When querying Forms, data can be filtered by Id.");
            this.messages.Put("When querying Forms, data can only be filtered by City, Country, or Region.", "When querying Forms, data can only be filtered by City, Country, or Region.");
            this.messages.Put("When querying Companies, data can only be filtered by Id.", "When querying Companies, data can only be filtered by Id.");
            this.messages.Put("When querying ProspectActivity, data can only be filtered by Slug.", "When querying ProspectActivity, data can only be filtered by Slug.");
            this.messages.Put("When querying SocialMediaChannels, data can only be filtered by ChannelGuid.", "When querying SocialMediaChannels, data can only be filtered by ChannelGuid.");
            this.messages.Put("When querying SocialMediaMessages, data can only be filtered by MessageGuid, Status, CreatedAt, or ChannelGuid.", "When querying SocialMediaMessages, data can only be filtered by MessageGuid, Status, CreatedAt, or ChannelGuid.");
            this.messages.Put("When querying Workflows, data can only be filtered by Id.", "When querying Workflows, data can only be filtered by Id.");
            this.messages.Put("No filters can be used with {0} in the HubSpot API.", "No filters can be used with {0} in the HubSpot API.");
            this.messages.Put("The property Name must begin with a lowercase character and can only contain lowercase characters and digits in the name.", "The property Name must begin with a lowercase character and can only contain lowercase characters and digits in the name.");
            // The displayed text puts an extra sentence before the key's wording, and the {0}
            // placeholder is kept, so the same format arguments still fit.
            this.messages.Put("A table name was not specified for the stored procedure {0}.", "There is a problem with the stored procedure. A table name was not specified for the stored procedure {0}.");
            this.messages.Put("The stored procedure {0} could not be executed with the defined table name.", "The stored procedure {0} could not be executed with the defined table name.");
            
            // The displayed text says "Select" where the key says "You can select"; callers must
            // keep passing the longer key wording or the lookup finds nothing.
            this.messages.Put("The service specified in the Test Connection Service property is not supported. You can select Contacts, Events, Prospects, or Settings.", "The service specified in the Test Connection Service property is not supported. Select Contacts, Events, Prospects, or Settings.");
            this.messages.Put("A Name must be specified in order to insert a new Setting.", "A Name must be specified in order to insert a new Setting.");
            this.messages.Put("Contacts cannot be updated from the ContactsInList table. Use the Contacts table to update Contacts.", "Contacts cannot be updated from the ContactsInList table. Use the Contacts table to update Contacts.");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the message only for the CatalogErrorFactory.ProviderName provider and only when a non-empty entry exists;
        /// otherwise the message is returned as given.
        /// </summary>
        public string Localize(string @providerName, string @message)
        {
            // Starts from the input, so every path that finds no replacement returns the message
            // untouched.
            string @errMessage = @message;
            // Only messages for the catalog's own provider are swapped; any other provider name
            // gets its message back as given. Because Equals is called on providerName, a null
            // provider name throws a NullReferenceException instead of falling through.
            if ((providerName.Equals(CatalogErrorFactory.ProviderName)))
            {
                // An entry that comes back null or empty counts as missing, so both unknown keys
                // and blank entries leave errMessage as the original text.
                string @newMessage = this.messages.Get(message);
                if ((!StringUtil.IsNullOrEmpty(newMessage)))
                {
                    @errMessage = newMessage;
                }
            }
            return @errMessage;
        }

        /// <summary>
        /// Builds the exception through CatalogErrorFactory.CreateException with the shared catalog, so the message is looked up
        /// and formatted in one place.
        /// </summary>
        public static ConnectorException CreateError(string @providerName, string @key, params object[] @formatParams)
        {
            // Always passes the static Instance, never a new catalog, so every exception built
            // here uses the one table filled by that field's initializer.
            return CatalogErrorFactory.CreateException(ErrorMessageCatalog.Instance, providerName, key, formatParams);
        }

        #endregion

        #region Static Fields/Properties
        /// <summary>
        /// Gets the static instance of the error message catalog.
        /// </summary>
        /// <value>The static error message catalog instance.</value>
        public static ErrorMessageCatalog Instance = new ErrorMessageCatalog();
        #endregion
    }
}
