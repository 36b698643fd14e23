/*
 * Sets up the connector's driver-wide options and picks the data access chain for a connection.
 * The static constructor runs once. It fills OptionBuilder with date format, OAuth, replication
 * and capability settings. It also records in OperationTypes which handler type serves each
 * operation key: one set for the legacy HUBSPOTADOOPS keys, one for HUBSPOTV3ADOOPS, plus
 * COREOPS.CREATESCHEMA. CreateDataAccess reads the connection's schema property. It then either
 * builds a chain of legacy objects, each wrapping the one before, or hands the connection to
 * ApiRequester for HubSpotV3.
 */
namespace HubSpotConnector {
    using System;
    using EvdeFen.Sql;
    internal class HubSpotDataAccessFactory {
        public static LookupTable<string, System.Type> OperationTypes;
        public static LookupTable<string, System.Type> DefaultOperationTypes;
        /// <summary>
        /// The static fields get their values here rather than from initializers, so OptionBuilder
        /// is ready before any static member is used even though it is declared at the end of the
        /// class; DefaultOperationTypes is left null.
        /// </summary>
        static HubSpotDataAccessFactory() {
            HubSpotDataAccessFactory.OperationTypes = new LookupTable<string, System.Type>();
            HubSpotDataAccessFactory.DefaultOperationTypes = null;
            HubSpotDataAccessFactory.OptionBuilder = new DbOptionBuilder();
            {
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        // Date formats in the order given; the same three appear in the "hubspot"
                        // option set of HubSpotProviderOptions.
                        string[] @value = new string[] {
                                "UNIXMILIS",
                                "TICKS",
                                "dd/MM/yyyy"};
                        @options.Config(DbOptions.DateFormats, @value);
                    }
                }
                // UseOAuth gets "*" and the token is flagged as embedded, matching both option
                // sets in HubSpotProviderOptions.
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.UseOAuth, "*");
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.HasEmbeddedOAuthToken, true);
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        string[] @value = new string[] {
                                "ExtraUrlParameters"};
                        @options.Config(DbOptions.PseudoColumns, @value);
                    }
                }
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        // Each entry names a table, then "=", then one or more column names split
                        // by ";". For example, Companies lists "Last Modified Date" and
                        // "hs_lastmodifieddate". The list is identical to
                        // HubSpotProviderOptions.GetV2ReplicationColumns, so a change here does
                        // not reach that copy.
                        string[] @value = new string[] {
                                "BlogAuthors=UpdatedAt",
                                "BlogPosts=UpdatedAt",
                                "Blogs=CreatedAt",
                                "BlogTopics=CreatedAt",
                                "Comments=CreatedAt",
                                "Companies=Last Modified Date;hs_lastmodifieddate",
                                "Contacts=Last Modified Date;lastmodifieddate",
                                "Deals=Last Modified Date;hs_lastmodifieddate",
                                "Domains=CreatedAt",
                                "EmailCampaigns=LastUpdatedTime",
                                "EmailCampaignEvents=CreatedAt",
                                "Engagements=UpdatedAt",
                                "Files=CreatedAt",
                                "Folders=CreatedAt",
                                "Pages=UpdatedAt",
                                "SocialMediaMessages=TriggerAt",
                                "UrlMappings=UpdatedAt"};
                        @options.Config(DbOptions.ReplicationTimeCheckColumns, @value);
                    }
                }
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        // Only these three tables are listed for
                        // IgnoreIntervalsOnInitialReplicate; the "hubspot" set in
                        // HubSpotProviderOptions lists the same three.
                        string[] @value = new string[] {
                                "Companies",
                                "Engagements",
                                "Deals"};
                        @options.Config(DbOptions.IgnoreIntervalsOnInitialReplicate, @value);
                    }
                }
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
                // The slicer, evaluator and capability settings are given as Type objects.
                // BulkOperationCapabilities, for one, decides which tables report bulk insert,
                // update and delete.
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.QuerySlicer, typeof(FieldMapPopulator));
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.SQLCapabilityCriteria, QueryEvaluatorBase.C);
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.QueryEvaluation, typeof(QueryEvaluator));
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.CustomizedCapabilities, typeof(BulkOperationCapabilities));
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.AllowMultipleSchemas, true);
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        string[] @value = new string[] {
                                "Schema"};
                        @options.Config(DbOptions.Schemas, @value);
                    }
                }
                // Bulk mode and asterisk expansion are off here, as in the "hubspot" set; the
                // "hubspotv3" set in HubSpotProviderOptions turns both on.
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.IsBulkModeSupport, false);
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.ExpandAsteriskColumn, false);
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        string[] @value = new string[] {
                                "CreateSchema.RSB"};
                        @options.Config(DbOptions.RSBExtensions, @value);
                    }
                }
                {
                    DbOptionBuilder @options = HubSpotDataAccessFactory.OptionBuilder;
                    {
                        string[] @value = new string[] {
                                "OLAPType=OLAPType",
                                "Dimension=DIMENSION_NAME",
                                "Heirarchy=HIERARCHY_NAME"};
                        @options.Config(DbOptions.OLAPHierarchyColumnMapping, @value);
                    }
                }
                // Points the driver at HubSpotProviderOptions, whose Initialize registers the
                // separate "hubspot" and "hubspotv3" option sets.
                HubSpotDataAccessFactory.OptionBuilder.Config(DbOptions.ProviderOptionsExtensionClass, typeof(HubSpotProviderOptions));
            }
            // The legacy HUBSPOTADOOPS keys and the v3 HUBSPOTV3ADOOPS keys each cover the same
            // eight operations, SELECT through LISTTABLES, with a different handler type for each
            // set.
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.SELECT", typeof(ListRequestBuilder));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.INSERT", typeof(ObjectImportRequestBuilder));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.UPDATE", typeof(RecordUpdater));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.DELETE", typeof(LegacyDeleteOperation));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.EXECUTEOPERATION", typeof(LegacyOperationDispatcher));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.TESTCONNECTION", typeof(TestConnection));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.LISTCOLUMNS", typeof(LegacyColumnLister));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTADOOPS.LISTTABLES", typeof(LegacyTableLister));
            // CREATESCHEMA is registered once, under COREOPS, with neither the legacy nor the v3
            // prefix.
            HubSpotDataAccessFactory.OperationTypes.Put("COREOPS.CREATESCHEMA", typeof(CreateSchemaOperation));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.EXECUTEOPERATION", typeof(OperationDispatcher));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.SELECT", typeof(PagedObjectQuery));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.INSERT", typeof(HubSpotInsertCommand));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.UPDATE", typeof(BatchWriteRequest));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.DELETE", typeof(BatchRecordOperation));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.TESTCONNECTION", typeof(ConnectionTestRequest));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.LISTCOLUMNS", typeof(HubSpotSchemaReader));
            HubSpotDataAccessFactory.OperationTypes.Put("MELMETRO.HUBSPOTV3ADOOPS.LISTTABLES", typeof(SchemaBuilder));
        }
        /// <summary>
        /// Each legacy chain gets its own LegacyApiRequester, TableListCache and PermissionCheck,
        /// built on this call, so nothing is shared between calls.
        /// </summary>
        public static IDataAccess CreateDataAccess(IDataConnection @conn, DataAccessOptions @opts) {
            {
                // A missing schema becomes "HubSpotV3", and the comparison ignores case. So an
                // unset schema, "HubSpotV3" and "hubspotv3" all take the v3 path, while any other
                // value, such as "HubSpot", takes the legacy chain.
                String @v = StringUtil.Coalesce(@conn.GetConnectionProperty("schema"), "HubSpotV3");
                if ((!StringUtil.EqualsIgnoreCase(@v, "HubSpotV3")))
                {
                    // The legacy chain is built from the inside out: the requester, then a table
                    // cache using it, then a permission check over the cache.
                    LegacyApiRequester @requester = new LegacyApiRequester(@conn, null);
                    TableListCache @tableCache = new TableListCache(@conn, @requester);
                    PermissionCheck @permissionCheck = new PermissionCheck(@conn, @tableCache);
                    // Enhanced query wraps the chain in two more layers and returns
                    // HubSpotDataAccess; otherwise the plain LegacySqlDataAccess chain is returned.
                    if ((@opts == DataAccessOptions.EnhancedQuery))
                    {
                        QuerySlicer @slicer = new QuerySlicer(@conn, @permissionCheck);
                        LegacySqlDataAccess @engine = new LegacySqlDataAccess(@conn, @slicer);
                        return new HubSpotDataAccess(@conn, @engine);
                    }
                    return new LegacySqlDataAccess(@conn, @permissionCheck);
                }
                // The v3 path passes conn and opts straight to ApiRequester.m with a null third
                // argument, so opts is not examined here.
                return ApiRequester.m(@conn, @opts, null);
            }
        }
        public static DbOptionBuilder OptionBuilder;
    }
}
