/*
 * Holds the provider's start-up configuration. The static constructor fills a map from operation
 * names to command types, sets the database options the SQL layer reads, and registers a formula
 * dialect and an RTF function with the parser. CreateDataAccess builds the data-access pipeline as
 * a chain of layers, each constructed around the one before it. It then wraps the outermost layer
 * in a facade with an AWS credentials authenticator.
 */
using System;
using System.Data.CData.Excel;
using System.Data.Common;
using EvdeFen.Sql;
namespace SharePointConnector
{
    class ProviderSetup
    {
        /// <summary>
        /// Maps each operation name to its implementing type; filled once in the static
        /// constructor.
        /// </summary>
        public static ValueMap<string, Type> OperationTypes;
        /// <summary>
        /// Left null by the static constructor, so readers have to handle the null.
        /// </summary>
        public static ValueMap<string, Type> DialectTypes;
        public static DbOptionBuilder OptionBuilder;

        public static IDataAccess CreateDataAccess(IDataConnection connection, DataAccessOptions options)
        {
            // EnhancedQuery adds a ParameterDataAccess layer between logging and command handling;
            // every other option value takes the shorter chain below.
            if (options == DataAccessOptions.EnhancedQuery)
            {
                // CoreDataAccess is innermost, with null as its inner layer. Each later
                // constructor takes the layer just built, so the order of these lines sets the
                // order of the chain.
                IDataAccess access = new CoreDataAccess(connection, null);
                IDataAccess access2 = new LoggingDataAccess(connection, access);
                IDataAccess access3 = new ParameterDataAccess(connection, access2);
                IDataAccess access4 = new CommandDataAccess(connection, access3);
                IDataAccess access5 = new ConnectionDataAccess(connection, access4);
                return new DataAccessFacade(connection, access5, new AwsCredentialsAuthenticator());
            }
            IDataAccess access6 = new CoreDataAccess(connection, null);
            IDataAccess access7 = new LoggingDataAccess(connection, access6);
            IDataAccess access8 = new CommandDataAccess(connection, access7);
            IDataAccess access9 = new ConnectionDataAccess(connection, access8);
            return new DataAccessFacade(connection, access9, new AwsCredentialsAuthenticator());
        }

        /// <summary>
        /// Runs once, before the first use of any static member, so the maps, options and parser
        /// registrations are in place before CreateDataAccess or any reader of these fields runs.
        /// </summary>
        static ProviderSetup()
        {
            OperationTypes = new ValueMap<string, Type>();
            DialectTypes = null;
            OptionBuilder = new DbOptionBuilder();
            OptionBuilder.Config(DbOptions.UseInternalName, true);
            OptionBuilder.Config(DbOptions.SortTables, false);
            OptionBuilder.Config(DbOptions.ReportsGMTTime, false);
            OptionBuilder.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
            // ExcelFile and URI are named as the key connection properties.
            OptionBuilder.Config(DbOptions.KeyProperties, new string[] { "ExcelFile", "URI" });
            OptionBuilder.Config(DbOptions.UseOAuth, "*");
            OptionBuilder.Config(DbOptions.HasEmbeddedOAuthToken, true);
            OptionBuilder.Config(DbOptions.ResetSchemaCacheOnDDL, true);

            // setup known operations
            OperationTypes.MI("MELMETRO.EXCELOPS.OPEN", typeof(OpenCommand));
            OperationTypes.MI("MELMETRO.EXCELOPS.CLOSE", typeof(CloseCommand));
            // GET and the later SELECT entry map to different command types.
            OperationTypes.MI("MELMETRO.EXCELOPS.GET", typeof(SelectCommand));
            OperationTypes.MI("MELMETRO.EXCELOPS.CREATE", typeof(CreateCommand));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.CREATE", typeof(CreateSheetCommand));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.DROP", typeof(DropSheetCommand));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.EXECUTEOPERATION", typeof(OperationExecutor));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.TESTCONNECTION", typeof(ConnectionTester));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.CLOSECONNECTION", typeof(CloseConnectionOperation));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.LISTTABLES", typeof(TableListCommand));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.LISTCOLUMNS", typeof(ColumnListCommand));
            OperationTypes.MI("MELMETRO.EXCELADOOPS.SELECT", typeof(SelectCommand2));
            OperationTypes.MI("MELMETRO.UTILADOOPS.CLOUDOAUTH", typeof(OAuthCommand));
            OperationTypes.MI("COREOPS.CREATESCHEMA", typeof(CreateSchemaOperation));
            // SharePoint actions are keyed by plain action names, without the dotted prefix used
            // above.
            OperationTypes.MI("AddAttachment", typeof(SharePointActions.ClassAddAttachment));
            OperationTypes.MI("AddDocument", typeof(SharePointActions.ClassAddDocument));
            OperationTypes.MI("AddListItem", typeof(SharePointActions.ClassAddListItem));
            OperationTypes.MI("AddUserToGroup", typeof(SharePointActions.ClassAddUserToGroup));
            OperationTypes.MI("AddUserToRole", typeof(SharePointActions.ClassAddUserToRole));
            OperationTypes.MI("AddView", typeof(SharePointActions.ClassAddView));
            OperationTypes.MI("AppendCols", typeof(SharePointActions.ClassAppendCols));
            OperationTypes.MI("ApproveItem", typeof(SharePointActions.ClassApproveItem));
            OperationTypes.MI("CheckoutDocument", typeof(SharePointActions.ClassCheckoutDocument));
            OperationTypes.MI("CopyDocument", typeof(SharePointActions.ClassCopyDocument));
            OperationTypes.MI("CreateGroup", typeof(SharePointActions.ClassCreateGroup));
            OperationTypes.MI("CreateList", typeof(SharePointActions.ClassCreateList));
            OperationTypes.MI("CreateRole", typeof(SharePointActions.ClassCreateRole));
            OperationTypes.MI("DeleteDocument", typeof(SharePointActions.ClassDeleteDocument));
            OperationTypes.MI("UploadDocument", typeof(SharePointActions.ClassUploadDocument));


            // Registration is a side effect of touching this class, so the dialect and the RTF
            // function exist only after something uses ProviderSetup.
            SqlParser.RegisterDialectProcessor(new FormulaDialect());

            FunctionRegistry2.o(new RtfFunction("RTF", FunctionType.NUMERIC, 1, 1));
        }
    }
}
