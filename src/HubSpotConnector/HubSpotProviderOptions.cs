/*
 * Registers two schema-specific option sets with the base options class and reports which schema a
 * connection uses. Initialize builds one DbOptionBuilder and passes it to base.i under "hubspot",
 * then builds a second under "hubspotv3". GetSchemaName returns the connection's schema property
 * in lower case, or "hubspotv3" when it is unset, spelled the same way as the second key.
 */
namespace HubSpotConnector
{
    using System;

    using EvdeFen.Sql;

    internal class HubSpotProviderOptions : ProviderOptionsBase
    {
        #region Constructor

        /// <summary>
        /// Allows for the setting of configuration properties on initialization.
        /// </summary>
        public override void Initialize()
        {
            {
                // The "hubspot" set shares most of its values with
                // HubSpotDataAccessFactory.OptionBuilder and adds SchemaProperty; bulk mode and
                // asterisk expansion are off.
                DbOptionBuilder options = new DbOptionBuilder();
                options.Config(DbOptions.AllowMultipleSchemas, true);
                options.Config(DbOptions.HasEmbeddedOAuthToken, true);
                options.Config(DbOptions.UseOAuth,  "*");
                options.Config(DbOptions.PseudoColumns, new string[] { "ExtraUrlParameters" });
                options.Config(DbOptions.Schemas, new string[] { "Schema" });
                options.Config(DbOptions.DateFormats, new string[] { "UNIXMILIS", "TICKS", "dd/MM/yyyy" });
                options.Config(DbOptions.IsBulkModeSupport, false);
                options.Config(DbOptions.ExpandAsteriskColumn, false);
                options.Config(DbOptions.CustomizedCapabilities, typeof(BulkOperationCapabilities));
                options.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
                options.Config(DbOptions.SQLCapabilityCriteria, QueryEvaluatorBase.C);
                options.Config(DbOptions.QueryEvaluation, typeof(QueryEvaluator));
                options.Config(DbOptions.QuerySlicer, typeof(FieldMapPopulator));
                options.Config(DbOptions.IgnoreIntervalsOnInitialReplicate, new string[] { "Companies", "Engagements", "Deals" });
                options.Config(DbOptions.SchemaProperty, "Schema");
                options.Config(DbOptions.ReplicationTimeCheckColumns, this.GetV2ReplicationColumns());
                base.i("hubspot", options);
            }

            {
                // The "hubspotv3" set differs from the first: no pseudo columns, one date format,
                // bulk mode and asterisk expansion on, and HubSpotQueryExecutor for evaluation.
                // QuerySlicer and IgnoreIntervalsOnInitialReplicate are set to null explicitly.
                DbOptionBuilder options = new DbOptionBuilder();
                options.Config(DbOptions.AllowMultipleSchemas, true);
                options.Config(DbOptions.HasEmbeddedOAuthToken, true);
                options.Config(DbOptions.UseOAuth, "*");
                options.Config(DbOptions.PseudoColumns, new string[0] { });
                options.Config(DbOptions.Schemas, new string[] { "Schema" });
                options.Config(DbOptions.DateFormats, new string[] { "yyyy-MM-dd HH:mm:ss" });
                options.Config(DbOptions.CustomizedCapabilities, typeof(BulkOperationCapabilities));
                options.Config(DbOptions.IsBulkModeSupport, true);
                options.Config(DbOptions.ExpandAsteriskColumn, true);
                options.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
                options.Config(DbOptions.SQLCapabilityCriteria, QueryEvaluatorBase.C);
                options.Config(DbOptions.QueryEvaluation, typeof(HubSpotQueryExecutor));
                options.Config(DbOptions.QuerySlicer, null);
                options.Config(DbOptions.IgnoreIntervalsOnInitialReplicate, null);
                options.Config(DbOptions.ReplicationTimeCheckColumns, this.GetV3ReplicationColumns());
                options.Config(DbOptions.SchemaProperty, "Schema");
                base.i("hubspotv3", options);
            }
        }

        /// <summary>
        /// Holds the same entries as the ReplicationTimeCheckColumns list in
        /// HubSpotDataAccessFactory, so a change to one copy is not seen by the other.
        /// </summary>
        private string[] GetV2ReplicationColumns()
        {
            return new string[]{
                "BlogAuthors=UpdatedAt"
                ,"BlogPosts=UpdatedAt"
                ,"Blogs=CreatedAt"
                ,"BlogTopics=CreatedAt"
                ,"Comments=CreatedAt"
                ,"Companies=Last Modified Date;hs_lastmodifieddate"
                ,"Contacts=Last Modified Date;lastmodifieddate"
                ,"Deals=Last Modified Date;hs_lastmodifieddate"
                ,"Domains=CreatedAt"
                ,"EmailCampaigns=LastUpdatedTime"
                ,"EmailCampaignEvents=CreatedAt"
                ,"Engagements=UpdatedAt"
                ,"Files=CreatedAt"
                ,"Folders=CreatedAt"
                ,"Pages=UpdatedAt"
                ,"SocialMediaMessages=TriggerAt"
                ,"UrlMappings=UpdatedAt"
            };
        }

        /// <summary>
        /// Every v3 table lists three spellings of its modified-date column, with spaces, with
        /// underscores and in lower case, as in "Last Modified
        /// Date;Last_Modified_Date;lastmodifieddate" for Contacts.
        /// </summary>
        private string[] GetV3ReplicationColumns()
        {
            return new string[]{
                "Contacts=Last Modified Date;Last_Modified_Date;lastmodifieddate"
                ,"Companies=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
                ,"Products=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
                ,"Quotes=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
                ,"LineItems=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
                ,"Tickets=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
                ,"Deals=Last Modified Date;Last_Modified_Date;hs_lastmodifieddate"
            };
        }
        #endregion /* Constructor */

        #region ISchemaSupports Members
        /// <summary>
        /// Gets the schema property.
        /// </summary>
        /// <value>The schema property.</value>
        protected internal override string GetSchemaName()
        {
            // With no schema set, the schema defaults to HubspotV3 before StringUtil.ToLower is
            // applied.
            String @schema = StringUtil.ToLower(StringUtil.Coalesce(this.GetDataConnection().GetConnectionProperty("schema"), "HubspotV3"));
            // Example: a schema of "HubSpot" gives "hubspot", the key of the first set registered
            // in Initialize.
            return @schema;
        }
        #endregion /* ISchemaSupports Membvers */
    }
}
