/*
 * Exposes Excel connection settings both as typed properties and as a keyword dictionary, and
 * keeps three stores in step: a property manager built for a platform read from the connection
 * string, the base class's string dictionary, and a record of raw user input under lower-case
 * names with whitespace removed. Typed setters write the manager first, then the other two stores.
 * Indexer writes normalize the key, let the manager accept it, map it back to its display name and
 * follow the same path. Keys the manager rejects fall back to a fixed list of extra keywords, or
 * to a "_persist_" prefix, both held in a separate string dictionary. Reading ConnectionString
 * rebuilds the text from the manager's keyword list and then from the extra keywords in list
 * order. Assigning it swaps in a new manager for the detected platform before the rebuilt text
 * reaches the base class.
 */
using System;
using System.Data.Common;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using SharePointConnector;

namespace System.Data.CData.Excel {
	/// <summary>
	/// DefaultProperty names the property a designer selects first; it is metadata only and plays
	/// no part in parsing or storing values.
	/// </summary>
	[DefaultProperty("AuthScheme")]
	public class ExcelConnectionStringBuilder : DbConnectionStringBuilder {
		/// <summary>
		/// Shared by every instance; it matches runs of whitespace so that key normalization can
		/// delete them, e.g. "OAuth  Client Id" becomes "OAuthClientId" before it is lower-cased.
		/// </summary>
		private static Regex regex = new Regex(@"\s+");
		/// <summary>
		/// Holds the platform-specific manager that owns every typed property value. It stays null
		/// until first use and is replaced outright when a non-empty connection string is assigned,
		/// and this class carries no values over from the previous manager.
		/// </summary>
		internal ConnectionPropertiesBase _platPropertyManager = null;
		[Browsable(false)]
		internal ConnectionPropertiesBase PropertyManagerInternal {
			get {
				// Creates a manager with no platform on first access. The parameterless
				// constructor ends up here because an empty connection string never builds one.
				if (_platPropertyManager == null) {
					_platPropertyManager = ConnectionPropertiesBase.Create(null);
				}
				return _platPropertyManager;
			}
		}

		#region Private Members

		/// <summary>
		/// Cached keyword list returned by Keys; it is filled on first access and nothing in this
		/// class resets it.
		/// </summary>
		ReadOnlyCollection<string> _validKeyWords = null;
		/// <summary>
		/// Values for the extra keywords and for "_persist_" keys, stored as strings under
		/// normalized names; it is created on first access and dropped by Clear.
		/// </summary>
		Dictionary<string, string> _undocumentedProperties = null;
		/// <summary>
		/// Raw values written by SetValue, keyed by normalized name and kept as the original
		/// objects rather than strings, so a bool stays a bool.
		/// </summary>
		internal PropertyDictionary _userInputProperties;
		internal Dictionary<string, string> UndocumentedProperties {
			get {
				if (_undocumentedProperties == null) {
					_undocumentedProperties = new Dictionary<string, string>();
				}
				return _undocumentedProperties;
			}
		}
		internal PropertyDictionary UserInputProperties {
			get {
				if (_userInputProperties == null) {
					_userInputProperties = new PropertyDictionary();
				}
				return _userInputProperties;
			}
		}

		List<string> _providerUndocumentedPropertyList = null;
		/// <summary>
		/// Names that TryGetValue and TrySetValue accept when the manager rejects a key; each
		/// instance builds its own copy from the default list.
		/// </summary>
		List<string> ProviderUndocumentedPropertyList {
			get {
				if (_providerUndocumentedPropertyList == null) {
					_providerUndocumentedPropertyList = GetDefaultUndocumentedPropertyList();
				}
				return _providerUndocumentedPropertyList;
			}
		}

		/// <summary>
		/// Every entry is already lower-case and free of spaces, which matches the normalized form
		/// keys take in TryGetValue and TrySetValue, so an entry holding a capital letter or a
		/// space could never match. The ConnectionString getter writes these keywords in this list
		/// order.
		/// </summary>
		static List<string> GetDefaultUndocumentedPropertyList() {
			return new List<string>(new string[] {"accept",
				"acceptcontenttype",
				"allowloadlocalinfile",
				"allowlocalinfile",
				"allownormalizebitasbool",
				"allowreadonlycolumnsinupdate",
				"appendzerosuffixtodecimal",
				"autoreopenfile",
				"azureaccount",
				"booleanasbit",
				"booleancolumnsize",
				"cachecommandtimeout",
				"cachedbhaspoolingenabled",
				"cacheoptions",
				"cacheschema",
				"cachestatusconnection",
				"cachestatusprovider",
				"cachetransactionsize",
				"checkpromptmode",
				"class",
				"connecttimeout",
				"contentbidiformatstr",
				"convertdatetimetogmt",
				"customizeddefaultcatalogname",
				"customizeddefaultschemaname",
				"customizedlog",
				"database",
				"datestringformat",
				"datetimestringformat",
				"dbtable",
				"defaultbinarysize",
				"defaultcolumnsize",
				"defaultdecimalprecision",
				"defaultdecimalscale",
				"defaultlongvarcharcolumnsize",
				"defaulttimestampscale",
				"dimension",
				"disabletelemetry",
				"driver",
				"driverconfigonly",
				"emptydatevalue",
				"enabledscripttypes",
				"enableexecspschemaonlyquery",
				"enableloosecriteriaevaluation",
				"enablemultipesyncs",
				"enablepowerbicriteriamodifier",
				"encalgo",
				"enciv",
				"enckey",
				"enckeylen",
				"encodepostdata",
				"excludeembeddedschemas",
				"executestoredprocforschema",
				"fetchsize",
				"hideconnectionstringinlog",
				"hidecustomerdatainexceptions",
				"hideproperties",
				"identifierquotestring",
				"ignoredimensionlimit",
				"ignoretypeerrors",
				"includesynonyms",
				"invariantdecimalstring",
				"jar",
				"javatruststorepassword",
				"javatruststorepath",
				"javatruststoreprovider",
				"javatruststoretype",
				"jdbcdriverclassname",
				"jdbcurl",
				"logprefix",
				"maxbinarysize",
				"maxkeycolumnsize",
				"maxprecision",
				"maxthreads",
				"metadatabidiformatstr",
				"minimumdatetime",
				"oauthencryptkey",
				"odadriverclass",
				"odajndiname",
				"odapassword",
				"odapropertyconfigid",
				"odaurl",
				"odauser",
				"oemkey",
				"pli",
				"preferreddateformats",
				"preferredtimeformats",
				"preloaddatalocation",
				"prompt",
				"providerpermissions",
				"pwd",
				"query",
				"querycache",
				"remarksreporting",
				"replaceinvaliddateswithnull",
				"replaceinvalidtypeswithnull",
				"replicateignoredeletederrors",
				"replicateinterval",
				"replicatestartdate",
				"reportmetadataexceptions",
				"returncatalog",
				"returnschema",
				"returnviewsastables",
				"schemacacheduration",
				"selectmethod",
				"setbigstringtryclob",
				"sharepointurl",
				"sqldbmsname",
				"sslcert",
				"ssopassword",
				"ssoprovider",
				"ssouser",
				"supportaccesslinkedmode",
				"supportenhancedsql",
				"supportnativedatatype",
				"supportscatalogsintabledefinitions",
				"supportsschemasintabledefinitions",
				"testpooledconnection",
				"throwskeynotfound",
				"timestringformat",
				"transactionasbatch",
				"uid",
				"url",
				"usecacheinaccesslinkedmode",
				"usecolumnlabelascolumnname",
				"useinternalsecurityapi",
				"useplatformsslvalidator",
				"useragent",
				"username",
				"userviewsschemaname",
				"usesimplenames",
				"usesso",
				"validatestoredprocedureparameters",
				"webservertimeout",
			});
		}

		StringComparer _comparer = StringComparer.OrdinalIgnoreCase;
		#endregion

		/// <summary>
		/// Delegates with an empty string, which takes the early return in the ConnectionString
		/// setter, so no manager is built until a property is first touched.
		/// </summary>
		public ExcelConnectionStringBuilder()
			: this("") {
		}

		/// <summary>
		/// A null or empty argument behaves like the parameterless constructor; any other value
		/// selects the platform and loads the pairs through the ConnectionString setter.
		/// </summary>
		public ExcelConnectionStringBuilder(string connString) {
			ConnectionString = connString;
		}

		/// <summary>
		/// Produces text from the current values rather than returning the last assigned string, so
		/// reading it right after an assignment can differ in key case and in order.
		/// </summary>
		public string ConnectionString {
			get {
				ConnectionStringWriter sb = new ConnectionStringWriter();
				foreach (string key in Keys) {
					var keyword = key.ToLowerInvariant();
					object val;
					// ShouldSerialize from the base class decides whether a keyword is written.
					// The value comes through TryGetValue, so it is read from the manager, not
					// from the string stored in the base dictionary.
					if (ShouldSerialize(keyword) && this.TryGetValue(keyword, out val)) {
						// Values are formatted with the invariant culture, so an int of 600 is
						// written as "600" whatever the thread culture. A null value is passed on
						// as null and left to the writer.
						sb.Append(keyword, this[keyword] == null ? null : Convert.ToString(this[keyword], CultureInfo.InvariantCulture));
					}
				}
				// Undocumented entries are written second and in list order, never in insertion
				// order. Only keys present in the list are emitted; "_persist_" keys stored by
				// TrySetValue are not written here.
				foreach (var key in ProviderUndocumentedPropertyList) {
					// Entries in the default list are already lower-case, so this call changes
					// nothing for them. The lookup relies on TrySetValue having stored keys in the
					// same normalized form.
					var keyword = key.ToLowerInvariant();
					if (UndocumentedProperties.ContainsKey(keyword)) {
						sb.Append(keyword, UndocumentedProperties[keyword]);
					}
				}
				return sb.Build();
			}
			set {
				// Null or empty goes straight to the base class and skips the platform lookup, so
				// the current manager and its values are left as they are.
				if (string.IsNullOrEmpty(value)) {
					base.ConnectionString = value;
					return;
				}
				// The manager is replaced before the pairs are re-stored because values are held
				// per manager; e.g. "CDataApp=xyz;User=a" builds a manager for the platform "xyz".
				_platPropertyManager = ConnectionPropertiesBase.Create(GetPlatform(value));
				var primaryConnStr = new ConnectionStringParser(value);
				ConnectionStringPair nvPair = null;
				var sb = new ConnectionStringWriter();

				// Each pair is read and written back through the writer, so the parser and writer
				// types decide quoting and escaping before the base class sees the text.
				while ((nvPair = primaryConnStr.Next()) != null) {
					sb.Append(nvPair.Key, nvPair.Value);
				}

				// Hands the rebuilt text to the base class, which parses it into its own
				// dictionary.
				base.ConnectionString = sb.Build();
			}
		}


			/// <summary>
			/// Every typed property has this shape: the getter reads the manager, and the setter
			/// writes the manager first and then calls SetValue. For this one, SetValue stores text
			/// under "Access Key" in the base dictionary and the raw value under "accesskey" in the
			/// input record.
			/// </summary>
			[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Access Key")]
			[Description("Your account access key. This value is accessible from your security credentials page.")]
			[Category("Authentication")]
			public string AccessKey {
			get {
				return PropertyManagerInternal.AccessKey;
			}
			set {
				PropertyManagerInternal.AccessKey = value;
				SetValue("Access Key", value);
			}
		}
		
		/// <summary>
		/// A bool passes through Convert.ToString in SetValue, so true is stored in the base
		/// dictionary as "True", while the input record under "aggregatefiles" keeps the bool
		/// itself.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[Category("Data")]
			[DisplayName("Aggregate Files")]
			[Description("Allows URI to be set to a local directory instead of a single file. Aggregates the contents of all identically structured files in the directory to one table per sheet.")]
			public bool AggregateFiles {
			get {
				return PropertyManagerInternal.AggregateFiles;
			}
			set {
				PropertyManagerInternal.AggregateFiles = value;
				SetValue("Aggregate Files", value);
			}
		}
		
		/// <summary>
		/// Setting this directly never goes through the hidden-name check in TrySetValue, so a
		/// typed setter always reaches the base dictionary. It is stored under "Allow Formula" and
		/// recorded under "allowformula".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[Category("Data")]
			[DisplayName("Allow Formula")]
			[Description("Whether or not to treat values starting with an equals (=) sign as formulas during INSERTs and updates.")]
			public bool AllowFormula {
			get {
				return PropertyManagerInternal.AllowFormula;
			}
			set {
				PropertyManagerInternal.AllowFormula = value;
				SetValue("Allow Formula", value);
			}
		}
		
		/// <summary>
		/// Indexer writes with "authkey" or "Auth Key" both normalize to "authkey" before the
		/// manager is asked, so this class treats them as one key.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Auth Key")]
			[Description("The authentication secret used to request and obtain the OAuth Access Token.")]
			[Category("OAuth")]
			public string AuthKey {
			get {
				return PropertyManagerInternal.AuthKey;
			}
			set {
				PropertyManagerInternal.AuthKey = value;
				SetValue("Auth Key", value);
			}
		}

		/// <summary>
		/// The candidate list is attribute metadata. Nothing in this class checks an assigned value
		/// against it, so any string reaches the manager and is stored as given.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[CandidateValue("Basic,AwsRootKeys,OneLogin,AwsEC2Roles,None,SFTP,AwsIAMRoles,Negotiate,ADFS,OAuthJWT,Okta,GCPInstanceAccount,PingFederate,Digest,AwsMFA,OAuthPassword,AwsTempCredentials,OAuthClient,AwsCredentialsFile,OAuthPKCE,AzureAD,AzureMSI,,AzureServicePrincipal,AzureServicePrincipalCert,AccessKey,AzureStorageSAS,HMAC,OAuth")]			
			[Category("Authentication")]
			[DisplayName("Auth Scheme")]
			[Description("The type of authentication to use when connecting to remote services.")]
			public string AuthScheme {
			get {
				return PropertyManagerInternal.AuthScheme;
			}
			set {
				PropertyManagerInternal.AuthScheme = value;
				SetValue("Auth Scheme", value);
			}
		}
		
		/// <summary>
		/// SetValue skips Convert.ToString for null, so the base indexer receives null itself
		/// rather than text, and the record under "authtoken" receives null as well.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Auth Token")]
			[Description("The authentication token used to request and obtain the OAuth Access Token.")]
			[Category("OAuth")]
			public string AuthToken {
			get {
				return PropertyManagerInternal.AuthToken;
			}
			set {
				PropertyManagerInternal.AuthToken = value;
				SetValue("Auth Token", value);
			}
		}
		
		/// <summary>
		/// The getter returns the manager's bool. The "True"/"False" text in the base dictionary is
		/// never parsed back by this class.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Auto Cache")]
			[Description("Automatically caches the results of SELECT queries into a cache database specified by either CacheLocation or both of CacheConnection and CacheProvider .")]
			[Category("Caching")]
			public bool AutoCache {
			get {
				return PropertyManagerInternal.AutoCache;
			}
			set {
				PropertyManagerInternal.AutoCache = value;
				SetValue("Auto Cache", value);
			}
		}
		
		/// <summary>
		/// The display name and the property name differ only in spaces and case, so "AWS Access
		/// Key" and "AWSAccessKey" both normalize to "awsaccesskey".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("AWS Access Key")]
			[Description("Your AWS account access key. This value is accessible from your AWS security credentials page.")]
			[Category("AWS Authentication")]
			public string AWSAccessKey {
			get {
				return PropertyManagerInternal.AWSAccessKey;
			}
			set {
				PropertyManagerInternal.AWSAccessKey = value;
				SetValue("AWS Access Key", value);
			}
		}
		
		/// <summary>
		/// The literal "AWS External Id" is the base dictionary key, while the record uses
		/// "awsexternalid".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("AWS External Id")]
			[Description("A unique identifier that might be required when you assume a role in another account.")]
			[Category("AWS Authentication")]
			public string AWSExternalId {
			get {
				return PropertyManagerInternal.AWSExternalId;
			}
			set {
				PropertyManagerInternal.AWSExternalId = value;
				SetValue("AWS External Id", value);
			}
		}
		
		/// <summary>
		/// Lower-casing uses the invariant culture, so the record key "awsprincipalarn" does not
		/// depend on the thread culture.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("AWS Principal ARN")]
			[Description("The ARN of the SAML Identity provider in your AWS account.")]
			[Category("AWS Authentication")]
			public string AWSPrincipalARN {
			get {
				return PropertyManagerInternal.AWSPrincipalARN;
			}
			set {
				PropertyManagerInternal.AWSPrincipalARN = value;
				SetValue("AWS Principal ARN", value);
			}
		}

		/// <summary>
		/// The attribute default "NORTHERNVIRGINIA" is only designer metadata; the getter returns
		/// the manager's value. The normalized name "awsregion" is a different key from the plain
		/// Region property's "region".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("NORTHERNVIRGINIA")]
			[CandidateValue("OHIO,NORTHERNVIRGINIA,NORTHERNCALIFORNIA,OREGON,CAPETOWN,HONGKONG,JAKARTA,MUMBAI,OSAKA,SEOUL,SINGAPORE,SYDNEY,TOKYO,CENTRAL,BEIJING,NINGXIA,FRANKFURT,IRELAND,LONDON,MILAN,PARIS,STOCKHOLM,ZURICH,BAHRAIN,UAE,SAOPAULO,GOVCLOUDEAST,GOVCLOUDWEST")]			
			[MyBrowsable]
			[DisplayName("AWS Region")]
			[Description("The hosting region for your Amazon Web Services.")]
			[Category("AWS Authentication")]
			public string AWSRegion {
			get {
				return PropertyManagerInternal.AWSRegion;
			}
			set {
				PropertyManagerInternal.AWSRegion = value;
				SetValue("AWS Region", value);
			}
		}
		
		/// <summary>
		/// The value is already a string, so Convert.ToString returns it unchanged for the base
		/// dictionary; it is recorded under "awsrolearn".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("AWS Role ARN")]
			[Description("The Amazon Resource Name of the role to use when authenticating.")]
			[Category("AWS Authentication")]
			public string AWSRoleARN {
			get {
				return PropertyManagerInternal.AWSRoleARN;
			}
			set {
				PropertyManagerInternal.AWSRoleARN = value;
				SetValue("AWS Role ARN", value);
			}
		}
		
		/// <summary>
		/// One assignment writes three places in this order: the manager, then the base dictionary
		/// under "AWS Secret Key", then the record under "awssecretkey".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("AWS Secret Key")]
			[Description("Your AWS account secret key. This value is accessible from your AWS security credentials page.")]
			[Category("AWS Authentication")]
			public string AWSSecretKey {
			get {
				return PropertyManagerInternal.AWSSecretKey;
			}
			set {
				PropertyManagerInternal.AWSSecretKey = value;
				SetValue("AWS Secret Key", value);
			}
		}
		
		/// <summary>
		/// An empty string takes the non-null branch in SetValue, so it is stored as empty text,
		/// not as null, under "awssessiontoken".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("AWS Session Token")]
			[Description("Your AWS session token.")]
			[Category("AWS Authentication")]
			public string AWSSessionToken {
			get {
				return PropertyManagerInternal.AWSSessionToken;
			}
			set {
				PropertyManagerInternal.AWSSessionToken = value;
				SetValue("AWS Session Token", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "azureaccesskey", which is a different key from the extra keyword
		/// "azureaccount", so the two never collide in TryGetValue.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("Azure Access Key")]
			[Description("The storage key associated with your Azure account.")]
			[Category("Azure Authentication")]
			public string AzureAccessKey {
			get {
				return PropertyManagerInternal.AzureAccessKey;
			}
			set {
				PropertyManagerInternal.AzureAccessKey = value;
				SetValue("Azure Access Key", value);
			}
		}

		/// <summary>
		/// RefreshProperties.All makes a property grid re-read every property after this one is
		/// edited, so values shown for the others come fresh from the manager. It is recorded under
		/// "azureenvironment".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("GLOBAL")]
			[CandidateValue("GLOBAL,CHINA,USGOVT,USGOVTDOD")]			
			[DisplayName("Azure Environment")]
			[Description("The Azure Environment to use when establishing a connection.")]
			[Category("Azure Authentication")]
			public string AzureEnvironment {
			get {
				return PropertyManagerInternal.AzureEnvironment;
			}
			set {
				PropertyManagerInternal.AzureEnvironment = value;
				SetValue("Azure Environment", value);
			}
		}
		
		/// <summary>
		/// The whitespace regex removes every space, not only doubled ones, so "Azure Shared Access
		/// Signature" collapses to "azuresharedaccesssignature".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("Azure Shared Access Signature")]
			[Description("A shared access key signature that may be used for authentication.")]
			[Category("Azure Authentication")]
			public string AzureSharedAccessSignature {
			get {
				return PropertyManagerInternal.AzureSharedAccessSignature;
			}
			set {
				PropertyManagerInternal.AzureSharedAccessSignature = value;
				SetValue("Azure Shared Access Signature", value);
			}
		}
		
		/// <summary>
		/// Recorded under "azurestorageaccount". Removing it through Remove succeeds only when both
		/// the base dictionary and the manager report a removal.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("Azure Storage Account")]
			[Description("The name of your Azure storage account.")]
			[Category("Azure Authentication")]
			public string AzureStorageAccount {
			get {
				return PropertyManagerInternal.AzureStorageAccount;
			}
			set {
				PropertyManagerInternal.AzureStorageAccount = value;
				SetValue("Azure Storage Account", value);
			}
		}
		
		/// <summary>
		/// A typed setter like this one cannot fail in this class; only indexer writes throw, and
		/// only for unknown or hidden keys.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("Azure Tenant")]
			[Description("The Microsoft Online tenant being used to access data. If not specified, your default tenant is used.")]
			[Category("Azure Authentication")]
			public string AzureTenant {
			get {
				return PropertyManagerInternal.AzureTenant;
			}
			set {
				PropertyManagerInternal.AzureTenant = value;
				SetValue("Azure Tenant", value);
			}
		}
		
		/// <summary>
		/// An int goes through Convert.ToString with the current culture in SetValue, e.g. 500
		/// becomes "500". The ConnectionString getter instead formats the manager's value with the
		/// invariant culture.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(0)]
			[DisplayName("Batch Size")]
			[Description("The maximum size of each batch operation to submit.")]
			[Category("")]
			public int BatchSize {
			get {
				return PropertyManagerInternal.BatchSize;
			}
			set {
				PropertyManagerInternal.BatchSize = value;
				SetValue("Batch Size", value);
			}
		}
		
		/// <summary>
		/// A comma list such as "SchemaA,SchemaB" is stored as one string under "browsableschemas";
		/// this class neither splits nor checks it.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Browsable Schemas")]
			[Description("This property restricts the schemas reported to a subset of the available schemas. For example, BrowsableSchemas=SchemaA,SchemaB,SchemaC.")]
			[Category("Schema")]
			public string BrowsableSchemas {
			get {
				return PropertyManagerInternal.BrowsableSchemas;
			}
			set {
				PropertyManagerInternal.BrowsableSchemas = value;
				SetValue("Browsable Schemas", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true. Assigning false stores "False" under "Buffer Changes" and
		/// the bool false under "bufferchanges".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("Buffer Changes")]
			[Description("Indicates whether to hold changes to the data in memory until the connection is closed.")]
			[Category("Connection")]
			public bool BufferChanges {
			get {
				return PropertyManagerInternal.BufferChanges;
			}
			set {
				PropertyManagerInternal.BufferChanges = value;
				SetValue("Buffer Changes", value);
			}
		}
		
		/// <summary>
		/// The value may itself look like a connection string. It is kept here as one value, and
		/// its quoting is left to the writer when ConnectionString is rebuilt.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Cache Connection")]
			[Description("The connection string for the cache database. This property is always used in conjunction with CacheProvider . Setting both properties will override the value set for CacheLocation for caching data.")]
			[Category("Caching")]
			public string CacheConnection {
			get {
				return PropertyManagerInternal.CacheConnection;
			}
			set {
				PropertyManagerInternal.CacheConnection = value;
				SetValue("Cache Connection", value);
			}
		}
		
		/// <summary>
		/// The attribute default holds an environment-variable token that this class does not
		/// expand. The key normalizes to "cachelocation", which is distinct from Location's
		/// "location".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(@"%APPDATA%\CData\Excel Data Provider")]
			[DisplayName("Cache Location")]
			[Description("Specifies the path to the cache when caching to a file.")]
			[Category("Caching")]
			public string CacheLocation {
			get {
				return PropertyManagerInternal.CacheLocation;
			}
			set {
				PropertyManagerInternal.CacheLocation = value;
				SetValue("Cache Location", value);
			}
		}
		
		/// <summary>
		/// Recorded under "cachemetadata". The extra keyword "cacheschema" is a different name and
		/// lives only in the undocumented dictionary.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Cache Metadata")]
			[Description("This property determines whether or not to cache the table metadata to a file store.")]
			[Category("Caching")]
			public bool CacheMetadata {
			get {
				return PropertyManagerInternal.CacheMetadata;
			}
			set {
				PropertyManagerInternal.CacheMetadata = value;
				SetValue("Cache Metadata", value);
			}
		}
		
		/// <summary>
		/// Recorded under "cacheprovider". The extra keywords "cachestatusprovider" and
		/// "cachestatusconnection" are separate names and never reach this property.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Cache Provider")]
			[Description("The name of the provider to be used to cache data.")]
			[Category("Caching")]
			public string CacheProvider {
			get {
				return PropertyManagerInternal.CacheProvider;
			}
			set {
				PropertyManagerInternal.CacheProvider = value;
				SetValue("Cache Provider", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 600. Assigning 1200 stores "1200" in the base dictionary and
		/// the int 1200 in the record under "cachetolerance".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(600)]
			[DisplayName("Cache Tolerance")]
			[Description("The tolerance for stale data in the cache specified in seconds when using AutoCache .")]
			[Category("Caching")]
			public int CacheTolerance {
			get {
				return PropertyManagerInternal.CacheTolerance;
			}
			set {
				PropertyManagerInternal.CacheTolerance = value;
				SetValue("Cache Tolerance", value);
			}
		}
		
		/// <summary>
		/// The URL text under "callbackurl" is stored unmodified; this class applies no encoding to
		/// it.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Callback URL")]
			[Description("The OAuth callback URL to return to when authenticating. This value must match the callback URL you specify in your app settings.")]
			[Category("OAuth")]
			public string CallbackURL {
			get {
				return PropertyManagerInternal.CallbackURL;
			}
			set {
				PropertyManagerInternal.CallbackURL = value;
				SetValue("Callback URL", value);
			}
		}
		
		/// <summary>
		/// The display name is a single word, so the base key "Charset" and the record key
		/// "charset" differ only in case.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("UTF-8")]
			[DisplayName("Charset")]
			[Description("Specifies the session character set for encoding and decoding character data transferred to and from the Microsoft Excel file. The default value is UTF-8.")]
			[Category("")]
			public string Charset {
			get {
				return PropertyManagerInternal.Charset;
			}
			set {
				PropertyManagerInternal.Charset = value;
				SetValue("Charset", value);
			}
		}
		
		/// <summary>
		/// The value is a string, so SetValue passes it through unchanged. This setting plays no
		/// part in the culture that Convert.ToString uses here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Client Culture")]
			[Description("This property can be used to specify the format of data (e.g., currency values) that is accepted by the client application.  This property can be used when the client application does not support the machine's culture settings. For example, Microsoft Access requires 'en-US'.")]
			[Category("")]
			public string ClientCulture {
			get {
				return PropertyManagerInternal.ClientCulture;
			}
			set {
				PropertyManagerInternal.ClientCulture = value;
				SetValue("Client Culture", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 0. The value is recorded under "connectionlifetime", and
		/// negative numbers are not rejected here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(0)]
			[DisplayName("Connection Life Time")]
			[Description("The maximum lifetime of a connection in seconds. Once the time has elapsed, the connection object is disposed.")]
			[Category("")]
			public int ConnectionLifeTime {
			get {
				return PropertyManagerInternal.ConnectionLifeTime;
			}
			set {
				PropertyManagerInternal.ConnectionLifeTime = value;
				SetValue("Connection Life Time", value);
			}
		}
	
		/// <summary>
		/// Candidates such as "Amazon S3" contain spaces. Only keys are stripped of whitespace, not
		/// values, so "Amazon S3" is stored exactly as given.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("Auto")]
			[Category("Connection")]
			[CandidateValue("Auto,Local,Amazon S3,Azure Blob Storage,Azure Data Lake Storage Gen1,Azure Data Lake Storage Gen2,Azure Data Lake Storage Gen2 SSL,Azure Files,Box,Dropbox,FTP,FTPS,Google Cloud Storage,Google Drive,HDFS,HDFS Secure,HTTP,HTTPS,IBM Object Storage Source,OneDrive,Oracle Cloud Storage,SFTP,SharePoint REST,SharePoint SOAP")]			
			[DisplayName("Connection Type")]
			[Description("Specifies the file storage service, server, or file access protocol through which your Microsoft Excel files are stored and retreived.")]
			public string ConnectionType {
			get {
				return PropertyManagerInternal.ConnectionType;
			}
			set {
				PropertyManagerInternal.ConnectionType = value;
				SetValue("Connection Type", value);
			}
		}
		
		/// <summary>
		/// The path under "credentialslocation" is stored as text; no file is opened or checked
		/// here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(@"%APPDATA%\CData\Excel Data Provider\CredentialsFile.txt")]
			[DisplayName("Credentials Location")]
			[Description("The location of the settings file where MFA credentials are saved.")]
			[Category("AWS Authentication")]
			public string CredentialsLocation {
			get {
				return PropertyManagerInternal.CredentialsLocation;
			}
			set {
				PropertyManagerInternal.CredentialsLocation = value;
				SetValue("Credentials Location", value);
			}
		}
		
		/// <summary>
		/// Only the culture name is stored, under "culture"; this class builds no CultureInfo from
		/// it.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Culture")]
			[Description("This setting can be used to specify culture settings that determine how the provider interprets certain data types that are passed into the provider. For example, setting Culture='de-DE' will output German formats even on an American machine.")]
			[Category("")]
			public string Culture {
			get {
				return PropertyManagerInternal.Culture;
			}
			set {
				PropertyManagerInternal.Culture = value;
				SetValue("Culture", value);
			}
		}
		
		/// <summary>
		/// Header text may contain ';' or '=', and escaping it is left to the connection string
		/// writer. It is recorded under "customheaders".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Custom Headers")]
			[Description("Other headers as determined by the user (optional).")]
			[Category("")]
			public string CustomHeaders {
			get {
				return PropertyManagerInternal.CustomHeaders;
			}
			set {
				PropertyManagerInternal.CustomHeaders = value;
				SetValue("Custom Headers", value);
			}
		}
		
		/// <summary>
		/// Recorded under "customurlparams", which is a different name from the extra keyword
		/// "url", so setting one never touches the other.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Custom Url Params")]
			[Description("The custom query string to be included in the request.")]
			[Category("")]
			public string CustomUrlParams {
			get {
				return PropertyManagerInternal.CustomUrlParams;
			}
			set {
				PropertyManagerInternal.CustomUrlParams = value;
				SetValue("Custom Url Params", value);
			}
		}
		
		/// <summary>
		/// The mapping text is stored under "definetables" as one value and is not parsed here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Define Tables")]
			[Description("Map Excel ranges to table names.")]
			[Category("Connection")]
			public string DefineTables {
			get {
				return PropertyManagerInternal.DefineTables;
			}
			set {
				PropertyManagerInternal.DefineTables = value;
				SetValue("Define Tables", value);
			}
		}

		/// <summary>
		/// The candidates are ReadAsEmpty and ReadAsNull. NullValueMode lists the same two words
		/// with the opposite attribute default, and the two are stored independently.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("ReadAsEmpty")]
			[Category("Data")]
			[CandidateValue("ReadAsEmpty,ReadAsNull")]			
			[DisplayName("Empty Value Mode")]
			[Description("Indicates whether to read the empty values as empty or as null.")]
			public string EmptyValueMode {
			get {
				return PropertyManagerInternal.EmptyValueMode;
			}
			set {
				PropertyManagerInternal.EmptyValueMode = value;
				SetValue("Empty Value Mode", value);
			}
		}
		
		/// <summary>
		/// "Enable Ole Db Compatibility" normalizes to "enableoledbcompatibility", the same as the
		/// lower-cased property name.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Enable Ole Db Compatibility")]
			[Description("Indicates whether to read the data with the same behavior as the Microsoft OleDB driver.")]
			[Category("Data")]
			public bool EnableOleDbCompatibility {
			get {
				return PropertyManagerInternal.EnableOleDbCompatibility;
			}
			set {
				PropertyManagerInternal.EnableOleDbCompatibility = value;
				SetValue("Enable Ole Db Compatibility", value);
			}
		}
		
		/// <summary>
		/// Recorded under "excelfile". This class keeps it separate from URI and makes neither
		/// depend on the other.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Excel File")]
			[Description("The location of an Excel file.")]
			[Category("Connection")]
			public string ExcelFile {
			get {
				return PropertyManagerInternal.ExcelFile;
			}
			set {
				PropertyManagerInternal.ExcelFile = value;
				SetValue("Excel File", value);
			}
		}
		
		/// <summary>
		/// PasswordPropertyText only changes how property grids display the value. Storage is the
		/// same as for any string, under "firewallpassword" in the record.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[DisplayName("Firewall Password")]
			[Description("A password used to authenticate to a proxy-based firewall.")]
			[Category("Firewall")]
			public string FirewallPassword {
			get {
				return PropertyManagerInternal.FirewallPassword;
			}
			set {
				PropertyManagerInternal.FirewallPassword = value;
				SetValue("Firewall Password", value);
			}
		}
		
		/// <summary>
		/// The port is not range-checked here, so 70000 would be stored as "70000". The attribute
		/// default is 0.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(0)]
			[DisplayName("Firewall Port")]
			[Description("The TCP port for a proxy-based firewall.")]
			[Category("Firewall")]
			public int FirewallPort {
			get {
				return PropertyManagerInternal.FirewallPort;
			}
			set {
				PropertyManagerInternal.FirewallPort = value;
				SetValue("Firewall Port", value);
			}
		}
		
		/// <summary>
		/// Host names and addresses alike are kept as plain text under "firewallserver".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Firewall Server")]
			[Description("The name or IP address of a proxy-based firewall.")]
			[Category("Firewall")]
			public string FirewallServer {
			get {
				return PropertyManagerInternal.FirewallServer;
			}
			set {
				PropertyManagerInternal.FirewallServer = value;
				SetValue("Firewall Server", value);
			}
		}
		
		/// <summary>
		/// Values keep their given case even though keys are normalized, so "socks5" is stored in
		/// lower case next to the upper-case candidates.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("NONE")]
			[CandidateValue("NONE,TUNNEL,SOCKS4,SOCKS5")]			
			[DisplayName("Firewall Type")]
			[Description("The protocol used by a proxy-based firewall.")]
			[Category("Firewall")]
			public string FirewallType {
			get {
				return PropertyManagerInternal.FirewallType;
			}
			set {
				PropertyManagerInternal.FirewallType = value;
				SetValue("Firewall Type", value);
			}
		}
		
		/// <summary>
		/// Null reaches the base indexer as null rather than as text, and the record under
		/// "firewalluser" holds null.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Firewall User")]
			[Description("The user name to use to authenticate with a proxy-based firewall.")]
			[Category("Firewall")]
			public string FirewallUser {
			get {
				return PropertyManagerInternal.FirewallUser;
			}
			set {
				PropertyManagerInternal.FirewallUser = value;
				SetValue("Firewall User", value);
			}
		}
		
		/// <summary>
		/// Recorded under "folderid"; no check of the identifier's format happens here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Folder Id")]
			[Description("The ID of a folder in Google Drive. If set, the resource location specified by the URI is relative to the Folder ID for all operations.")]
			[Category("")]
			public string FolderId {
			get {
				return PropertyManagerInternal.FolderId;
			}
			set {
				PropertyManagerInternal.FolderId = value;
				SetValue("Folder Id", value);
			}
		}

		/// <summary>
		/// The candidates are Never, OnUse, OnStart and OnCreate. The case of whatever is assigned
		/// is kept under "generateschemafiles".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("Never")]
			[CandidateValue("Never,OnUse,OnStart,OnCreate")]			
			[DisplayName("Generate Schema Files")]
			[Description("Indicates the user preference as to when schemas should be generated and saved.")]
			[Category("")]
			public string GenerateSchemaFiles {
			get {
				return PropertyManagerInternal.GenerateSchemaFiles;
			}
			set {
				PropertyManagerInternal.GenerateSchemaFiles = value;
				SetValue("Generate Schema Files", value);
			}
		}
		
		/// <summary>
		/// The bool is stored as "True"/"False" text in the base dictionary and as a bool under
		/// "hascrosssheetreferences".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Has Cross Sheet References")]
			[Description("Indicates how cross sheet references are handled.")]
			[Category("Data")]
			public bool HasCrossSheetReferences {
			get {
				return PropertyManagerInternal.HasCrossSheetReferences;
			}
			set {
				PropertyManagerInternal.HasCrossSheetReferences = value;
				SetValue("Has Cross Sheet References", value);
			}
		}

		/// <summary>
		/// This is a string even though its default reads "true", so the text is stored verbatim:
		/// "TRUE" stays "TRUE", and a value such as "yes" is not rejected here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("true")]
			[DisplayName("Header")]
			[Description("Indicates whether the first row should be used as a column header.")]
			[Category("Connection")]
			public string Header {
			get {
				return PropertyManagerInternal.Header;
			}
			set {
				PropertyManagerInternal.Header = value;
				SetValue("Header", value);
			}
		}
		
		/// <summary>
		/// Typed as bool, so invalid text cannot arrive through this setter. For indexer writes,
		/// any conversion is left to the manager's TrySetProperty.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Ignore Calc Error")]
			[Description("Indicates whether to ignore errors that occurred during the calculation.")]
			[Category("Data")]
			public bool IgnoreCalcError {
			get {
				return PropertyManagerInternal.IgnoreCalcError;
			}
			set {
				PropertyManagerInternal.IgnoreCalcError = value;
				SetValue("Ignore Calc Error", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true; the value is recorded under "includecustomnames".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("Include Custom Names")]
			[Description("Indicates whether or not the defined names should be pushed.")]
			[Category("Data")]
			public bool IncludeCustomNames {
			get {
				return PropertyManagerInternal.IncludeCustomNames;
			}
			set {
				PropertyManagerInternal.IncludeCustomNames = value;
				SetValue("Include Custom Names", value);
			}
		}
		
		/// <summary>
		/// The long display name collapses to "includedropboxteamresources", which is the key that
		/// indexer writes must normalize to.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Include Dropbox Team Resources")]
			[Description("Indicates if you want to include Dropbox team files and folders.")]
			[Category("")]
			public bool IncludeDropboxTeamResources {
			get {
				return PropertyManagerInternal.IncludeDropboxTeamResources;
			}
			set {
				PropertyManagerInternal.IncludeDropboxTeamResources = value;
				SetValue("Include Dropbox Team Resources", value);
			}
		}
		
		/// <summary>
		/// Recorded under "includeitemsfromalldrives"; a bool false is stored as "False".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Include Items From All Drives")]
			[Description("Whether Google Drive shared drive items should be included in results. If not present or set to false, then shared drive items are not returned.")]
			[Category("")]
			public bool IncludeItemsFromAllDrives {
			get {
				return PropertyManagerInternal.IncludeItemsFromAllDrives;
			}
			set {
				PropertyManagerInternal.IncludeItemsFromAllDrives = value;
				SetValue("Include Items From All Drives", value);
			}
		}
		
		/// <summary>
		/// The description ties this to AggregateFiles, but this class stores the two independently
		/// and enforces no link between them.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Include Subdirectories")]
			[Description("Includes the subdirectories of the URI in the aggregation when AggregateFiles is set to true.")]
			[Category("Data")]
			public bool IncludeSubdirectories {
			get {
				return PropertyManagerInternal.IncludeSubdirectories;
			}
			set {
				PropertyManagerInternal.IncludeSubdirectories = value;
				SetValue("Include Subdirectories", value);
			}
		}

		/// <summary>
		/// The candidates are OFF, GETANDREFRESH and REFRESH. The string is stored as given under
		/// "initiateoauth", and no token work starts from this setter.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("OFF")]
			[CandidateValue("OFF,GETANDREFRESH,REFRESH")]			
			[DisplayName("Initiate OAuth")]
			[Description("Set this property to initiate the process to obtain or refresh the OAuth access token when you connect.")]
			[Category("OAuth")]
			public string InitiateOAuth {
			get {
				return PropertyManagerInternal.InitiateOAuth;
			}
			set {
				PropertyManagerInternal.InitiateOAuth = value;
				SetValue("Initiate OAuth", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "kerberoskdc", which is distinct from KerberosServiceKDC's
		/// "kerberosservicekdc" because keys are compared whole.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos KDC")]
			[Description("The Kerberos Key Distribution Center (KDC) service used to authenticate the user.")]
			[Category("Kerberos")]
			public string KerberosKDC {
			get {
				return PropertyManagerInternal.KerberosKDC;
			}
			set {
				PropertyManagerInternal.KerberosKDC = value;
				SetValue("Kerberos KDC", value);
			}
		}
		
		/// <summary>
		/// The keytab path is kept as text under "kerberoskeytabfile"; no file access happens here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos Keytab File")]
			[Description("The Keytab file containing your pairs of Kerberos principals and encrypted keys.")]
			[Category("Kerberos")]
			public string KerberosKeytabFile {
			get {
				return PropertyManagerInternal.KerberosKeytabFile;
			}
			set {
				PropertyManagerInternal.KerberosKeytabFile = value;
				SetValue("Kerberos Keytab File", value);
			}
		}
		
		/// <summary>
		/// Recorded under "kerberosrealm", separately from the service realm below.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos Realm")]
			[Description("The Kerberos Realm used to authenticate the user.")]
			[Category("Kerberos")]
			public string KerberosRealm {
			get {
				return PropertyManagerInternal.KerberosRealm;
			}
			set {
				PropertyManagerInternal.KerberosRealm = value;
				SetValue("Kerberos Realm", value);
			}
		}
		
		/// <summary>
		/// Recorded under "kerberosservicekdc"; it does not share storage with KerberosKDC.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos Service KDC")]
			[Description("The Kerberos KDC of the service.")]
			[Category("Kerberos")]
			public string KerberosServiceKDC {
			get {
				return PropertyManagerInternal.KerberosServiceKDC;
			}
			set {
				PropertyManagerInternal.KerberosServiceKDC = value;
				SetValue("Kerberos Service KDC", value);
			}
		}
		
		/// <summary>
		/// Recorded under "kerberosservicerealm".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos Service Realm")]
			[Description("The Kerberos realm of the service.")]
			[Category("Kerberos")]
			public string KerberosServiceRealm {
			get {
				return PropertyManagerInternal.KerberosServiceRealm;
			}
			set {
				PropertyManagerInternal.KerberosServiceRealm = value;
				SetValue("Kerberos Service Realm", value);
			}
		}
		
		/// <summary>
		/// "Kerberos SPN" normalizes to "kerberosspn", because the acronym is lower-cased along
		/// with the rest.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos SPN")]
			[Description("The service principal name (SPN) for the Kerberos Domain Controller.")]
			[Category("Kerberos")]
			public string KerberosSPN {
			get {
				return PropertyManagerInternal.KerberosSPN;
			}
			set {
				PropertyManagerInternal.KerberosSPN = value;
				SetValue("Kerberos SPN", value);
			}
		}
		
		/// <summary>
		/// The cache file path is stored under "kerberosticketcache" as text only.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Kerberos Ticket Cache")]
			[Description("The full file path to an MIT Kerberos credential cache file.")]
			[Category("Kerberos")]
			public string KerberosTicketCache {
			get {
				return PropertyManagerInternal.KerberosTicketCache;
			}
			set {
				PropertyManagerInternal.KerberosTicketCache = value;
				SetValue("Kerberos Ticket Cache", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "location". Other names end in the same word, such as "cachelocation", but
		/// keys are compared whole, so they never match this one.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(@"%APPDATA%\CData\Excel Data Provider\Schema")]
			[DisplayName("Location")]
			[Description("A path to the directory that contains the schema files defining tables, views, and stored procedures.")]
			[Category("Schema")]
			public string Location {
			get {
				return PropertyManagerInternal.Location;
			}
			set {
				PropertyManagerInternal.Location = value;
				SetValue("Location", value);
			}
		}
		
		/// <summary>
		/// The display name has no space, so the record key is "logfile". An indexer write with
		/// "Log File" normalizes to the same "logfile".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Logfile")]
			[Description("A filepath which designates the name and location of the log file.")]
			[Category("Logging")]
			public string Logfile {
			get {
				return PropertyManagerInternal.Logfile;
			}
			set {
				PropertyManagerInternal.Logfile = value;
				SetValue("Logfile", value);
			}
		}
		
		/// <summary>
		/// The module list is one string under "logmodules" and is not split here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Log Modules")]
			[Description("Core modules to be included in the log file.")]
			[Category("Logging")]
			public string LogModules {
			get {
				return PropertyManagerInternal.LogModules;
			}
			set {
				PropertyManagerInternal.LogModules = value;
				SetValue("Log Modules", value);
			}
		}
		
		/// <summary>
		/// The attribute default is -1. Assigning 10 stores "10" as text and the int 10 under
		/// "maxlogfilecount".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(-1)]
			[DisplayName("Max Log File Count")]
			[Description("A string specifying the maximum file count of log files.")]
			[Category("Logging")]
			public int MaxLogFileCount {
			get {
				return PropertyManagerInternal.MaxLogFileCount;
			}
			set {
				PropertyManagerInternal.MaxLogFileCount = value;
				SetValue("Max Log File Count", value);
			}
		}
		
		/// <summary>
		/// This is a string, not a number: "10MB" and "10 MB" are both stored verbatim, and no size
		/// is computed here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("100MB")]
			[DisplayName("Max Log File Size")]
			[Description("A string specifying the maximum size in bytes for a log file (for example, 10 MB).")]
			[Category("Logging")]
			public string MaxLogFileSize {
			get {
				return PropertyManagerInternal.MaxLogFileSize;
			}
			set {
				PropertyManagerInternal.MaxLogFileSize = value;
				SetValue("Max Log File Size", value);
			}
		}
		
		/// <summary>
		/// The attribute default is -1. The value is held as an int in the record under "maxrows"
		/// and as text in the base dictionary.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(-1)]
			[DisplayName("Max Rows")]
			[Description("Limits the number of rows returned when no aggregation or GROUP BY is used in the query. This takes precedence over LIMIT clauses.")]
			[Category("")]
			public int MaxRows {
			get {
				return PropertyManagerInternal.MaxRows;
			}
			set {
				PropertyManagerInternal.MaxRows = value;
				SetValue("Max Rows", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "metadatadiscoveryuri", a key distinct from URI's "uri".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Metadata Discovery URI")]
			[Description("Indicates which file is considered the metadata document when the AggregateFiles is set to true.")]
			[Category("Data")]
			public string MetadataDiscoveryURI {
			get {
				return PropertyManagerInternal.MetadataDiscoveryURI;
			}
			set {
				PropertyManagerInternal.MetadataDiscoveryURI = value;
				SetValue("Metadata Discovery URI", value);
			}
		}
		
		/// <summary>
		/// Recorded under "mfaserialnumber".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("MFA Serial Number")]
			[Description("The serial number of the MFA device if one is being used.")]
			[Category("AWS Authentication")]
			public string MFASerialNumber {
			get {
				return PropertyManagerInternal.MFASerialNumber;
			}
			set {
				PropertyManagerInternal.MFASerialNumber = value;
				SetValue("MFA Serial Number", value);
			}
		}
		
		/// <summary>
		/// Recorded under "mfatoken" as plain text.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("MFA Token")]
			[Description("The temporary token available from your MFA device.")]
			[Category("AWS Authentication")]
			public string MFAToken {
			get {
				return PropertyManagerInternal.MFAToken;
			}
			set {
				PropertyManagerInternal.MFAToken = value;
				SetValue("MFA Token", value);
			}
		}

		/// <summary>
		/// The attribute default is ReadAsNull, the reverse of EmptyValueMode's default. Both are
		/// free strings as far as this class is concerned.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("ReadAsNull")]
			[Category("Data")]
			[CandidateValue("ReadAsNull,ReadAsEmpty")]			
			[DisplayName("Null Value Mode")]
			[Description("Indicates whether to read empty cells as null or as empty.")]
			public string NullValueMode {
			get {
				return PropertyManagerInternal.NullValueMode;
			}
			set {
				PropertyManagerInternal.NullValueMode = value;
				SetValue("Null Value Mode", value);
			}
		}
		
		/// <summary>
		/// The comma list is kept as one string under "nullvalues"; its entries are neither trimmed
		/// nor split here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Null Values")]
			[Description("A comma separated list which will be replaced with nulls if there are found in the CSV file.")]
			[Category("Data")]
			public string NullValues {
			get {
				return PropertyManagerInternal.NullValues;
			}
			set {
				PropertyManagerInternal.NullValues = value;
				SetValue("Null Values", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthaccesstoken". The longer name "oauthaccesstokensecret" starts with
		/// the same letters but is a separate key.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Access Token")]
			[Description("The access token for connecting using OAuth.")]
			[Category("OAuth")]
			public string OAuthAccessToken {
			get {
				return PropertyManagerInternal.OAuthAccessToken;
			}
			set {
				PropertyManagerInternal.OAuthAccessToken = value;
				SetValue("OAuth Access Token", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthaccesstokensecret".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Access Token Secret")]
			[Description("The OAuth access token secret for connecting using OAuth.")]
			[Category("OAuth")]
			public string OAuthAccessTokenSecret {
			get {
				return PropertyManagerInternal.OAuthAccessTokenSecret;
			}
			set {
				PropertyManagerInternal.OAuthAccessTokenSecret = value;
				SetValue("OAuth Access Token Secret", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthaccesstokenurl"; the URL is stored without encoding.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Access Token URL")]
			[Description("The URL to retrieve the OAuth access token from.")]
			[Category("OAuth")]
			public string OAuthAccessTokenURL {
			get {
				return PropertyManagerInternal.OAuthAccessTokenURL;
			}
			set {
				PropertyManagerInternal.OAuthAccessTokenURL = value;
				SetValue("OAuth Access Token URL", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthauthorizationurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Authorization URL")]
			[Description("The authorization URL for the OAuth service.")]
			[Category("OAuth")]
			public string OAuthAuthorizationURL {
			get {
				return PropertyManagerInternal.OAuthAuthorizationURL;
			}
			set {
				PropertyManagerInternal.OAuthAuthorizationURL = value;
				SetValue("OAuth Authorization URL", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthclientid".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Client Id")]
			[Description("The client Id assigned when you register your application with an OAuth authorization server.")]
			[Category("OAuth")]
			public string OAuthClientId {
			get {
				return PropertyManagerInternal.OAuthClientId;
			}
			set {
				PropertyManagerInternal.OAuthClientId = value;
				SetValue("OAuth Client Id", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthclientsecret"; it has no PasswordPropertyText attribute, unlike
		/// OAuthJWTCertPassword.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Client Secret")]
			[Description("The client secret assigned when you register your application with an OAuth authorization server.")]
			[Category("OAuth")]
			public string OAuthClientSecret {
			get {
				return PropertyManagerInternal.OAuthClientSecret;
			}
			set {
				PropertyManagerInternal.OAuthClientSecret = value;
				SetValue("OAuth Client Secret", value);
			}
		}
		
		/// <summary>
		/// A string rather than an int, so "3600" is stored as text and never parsed to a number
		/// here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Expires In")]
			[Description("The lifetime in seconds of the OAuth AccessToken.")]
			[Category("OAuth")]
			public string OAuthExpiresIn {
			get {
				return PropertyManagerInternal.OAuthExpiresIn;
			}
			set {
				PropertyManagerInternal.OAuthExpiresIn = value;
				SetValue("OAuth Expires In", value);
			}
		}

		/// <summary>
		/// The candidates are CODE, CLIENT and PASSWORD. The value is stored as given under
		/// "oauthgranttype".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("CODE")]
			[CandidateValue("CODE,CLIENT,PASSWORD")]			
			[DisplayName("OAuth Grant Type")]
			[Description("The grant type for the OAuth flow.")]
			[Category("OAuth")]
			public string OAuthGrantType {
			get {
				return PropertyManagerInternal.OAuthGrantType;
			}
			set {
				PropertyManagerInternal.OAuthGrantType = value;
				SetValue("OAuth Grant Type", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true; the value is recorded as a bool under
		/// "oauthincludecallbackurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("OAuth Include Callback URL")]
			[Description("Whether to include the callback URL in an access token request.")]
			[Category("OAuth")]
			public bool OAuthIncludeCallbackURL {
			get {
				return PropertyManagerInternal.OAuthIncludeCallbackURL;
			}
			set {
				PropertyManagerInternal.OAuthIncludeCallbackURL = value;
				SetValue("OAuth Include Callback URL", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthjwtcert".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth JWT Cert")]
			[Description("The JWT Certificate store.")]
			[Category("JWT OAuth")]
			public string OAuthJWTCert {
			get {
				return PropertyManagerInternal.OAuthJWTCert;
			}
			set {
				PropertyManagerInternal.OAuthJWTCert = value;
				SetValue("OAuth JWT Cert", value);
			}
		}
		
		/// <summary>
		/// Masked in property grids by PasswordPropertyText; it is recorded under
		/// "oauthjwtcertpassword" like any other string.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[DisplayName("OAuth JWT Cert Password")]
			[Description("The password for the OAuth JWT certificate.")]
			[Category("JWT OAuth")]
			public string OAuthJWTCertPassword {
			get {
				return PropertyManagerInternal.OAuthJWTCertPassword;
			}
			set {
				PropertyManagerInternal.OAuthJWTCertPassword = value;
				SetValue("OAuth JWT Cert Password", value);
			}
		}
		
		/// <summary>
		/// The attribute default "*" is just text to this class and is stored under
		/// "oauthjwtcertsubject" with no pattern matching.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("*")]
			[DisplayName("OAuth JWT Cert Subject")]
			[Description("The subject of the OAuth JWT certificate.")]
			[Category("JWT OAuth")]
			public string OAuthJWTCertSubject {
			get {
				return PropertyManagerInternal.OAuthJWTCertSubject;
			}
			set {
				PropertyManagerInternal.OAuthJWTCertSubject = value;
				SetValue("OAuth JWT Cert Subject", value);
			}
		}

		/// <summary>
		/// The attribute default is USER, and the candidate list is designer metadata. The key is
		/// "oauthjwtcerttype".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("USER")]
			[CandidateValue("GOOGLEJSONBLOB,USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB,GOOGLEJSON")]			
			[DisplayName("OAuth JWT Cert Type")]
			[Description("The type of key store containing the JWT Certificate.")]
			[Category("JWT OAuth")]
			public string OAuthJWTCertType {
			get {
				return PropertyManagerInternal.OAuthJWTCertType;
			}
			set {
				PropertyManagerInternal.OAuthJWTCertType = value;
				SetValue("OAuth JWT Cert Type", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthjwtissuer".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth JWT Issuer")]
			[Description("The issuer of the Java Web Token.")]
			[Category("JWT OAuth")]
			public string OAuthJWTIssuer {
			get {
				return PropertyManagerInternal.OAuthJWTIssuer;
			}
			set {
				PropertyManagerInternal.OAuthJWTIssuer = value;
				SetValue("OAuth JWT Issuer", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthjwtsubject".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth JWT Subject")]
			[Description("The user subject for which the application is requesting delegated access.")]
			[Category("JWT OAuth")]
			public string OAuthJWTSubject {
			get {
				return PropertyManagerInternal.OAuthJWTSubject;
			}
			set {
				PropertyManagerInternal.OAuthJWTSubject = value;
				SetValue("OAuth JWT Subject", value);
			}
		}
		
		/// <summary>
		/// A list such as "a=1,b=2" contains '=' characters. It is stored as one value, and quoting
		/// on output is left to the writer.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Params")]
			[Description("A comma-separated list of other parameters to submit in the request for the OAuth access token in the format paramname=value.")]
			[Category("OAuth")]
			public string OAuthParams {
			get {
				return PropertyManagerInternal.OAuthParams;
			}
			set {
				PropertyManagerInternal.OAuthParams = value;
				SetValue("OAuth Params", value);
			}
		}

		/// <summary>
		/// The candidates are Post and Basic. The value is stored as given under
		/// "oauthpasswordgrantmode".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("Post")]
			[CandidateValue("Post,Basic")]			
			[DisplayName("OAuth Password Grant Mode")]
			[Description("How to pass Client Id and Secret with OAuthGrantType is set to Password.")]
			[Category("OAuth")]
			public string OAuthPasswordGrantMode {
			get {
				return PropertyManagerInternal.OAuthPasswordGrantMode;
			}
			set {
				PropertyManagerInternal.OAuthPasswordGrantMode = value;
				SetValue("OAuth Password Grant Mode", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthrefreshtoken".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Refresh Token")]
			[Description("The OAuth refresh token for the corresponding OAuth access token.")]
			[Category("OAuth")]
			public string OAuthRefreshToken {
			get {
				return PropertyManagerInternal.OAuthRefreshToken;
			}
			set {
				PropertyManagerInternal.OAuthRefreshToken = value;
				SetValue("OAuth Refresh Token", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthrefreshtokenurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Refresh Token URL")]
			[Description("The URL to refresh the OAuth token from.")]
			[Category("OAuth")]
			public string OAuthRefreshTokenURL {
			get {
				return PropertyManagerInternal.OAuthRefreshTokenURL;
			}
			set {
				PropertyManagerInternal.OAuthRefreshTokenURL = value;
				SetValue("OAuth Refresh Token URL", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthrequesttokenurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Request Token URL")]
			[Description("The URL the service provides to retrieve request tokens from. This is required in OAuth 1.0.")]
			[Category("OAuth")]
			public string OAuthRequestTokenURL {
			get {
				return PropertyManagerInternal.OAuthRequestTokenURL;
			}
			set {
				PropertyManagerInternal.OAuthRequestTokenURL = value;
				SetValue("OAuth Request Token URL", value);
			}
		}
		
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(@"%APPDATA%\CData\Excel Data Provider\OAuthSettings.txt")]
			[DisplayName("OAuth Settings Location")]
			[Description("The location of the settings file where OAuth values are saved when InitiateOAuth is set to GETANDREFRESH or REFRESH . Alternatively, you can hold this location in memory by specifying a value starting with 'memory://'.")]
			[Category("OAuth")]
			public string OAuthSettingsLocation {
			get {
				return PropertyManagerInternal.OAuthSettingsLocation;
			}
			set {
				PropertyManagerInternal.OAuthSettingsLocation = value;
				SetValue("OAuth Settings Location", value);
			}
		}
		
		/// <summary>
		/// The timestamp is a string of milliseconds and is not parsed to a number here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Token Timestamp")]
			[Description("The Unix epoch timestamp in milliseconds when the current Access Token was created.")]
			[Category("OAuth")]
			public string OAuthTokenTimestamp {
			get {
				return PropertyManagerInternal.OAuthTokenTimestamp;
			}
			set {
				PropertyManagerInternal.OAuthTokenTimestamp = value;
				SetValue("OAuth Token Timestamp", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oauthverifier".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("OAuth Verifier")]
			[Description("The verifier code returned from the OAuth authorization URL.")]
			[Category("OAuth")]
			public string OAuthVerifier {
			get {
				return PropertyManagerInternal.OAuthVerifier;
			}
			set {
				PropertyManagerInternal.OAuthVerifier = value;
				SetValue("OAuth Verifier", value);
			}
		}

		/// <summary>
		/// Stored as a string, so "2" and "2.0" are different values to this class.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("2.0")]
			[Category("OAuth")]
			[CandidateValue("1.0,2.0")]			
			[DisplayName("OAuth Version")]
			[Description("The version of OAuth being used.")]
			public string OAuthVersion {
			get {
				return PropertyManagerInternal.OAuthVersion;
			}
			set {
				PropertyManagerInternal.OAuthVersion = value;
				SetValue("OAuth Version", value);
			}
		}
		
		/// <summary>
		/// The attribute default is false; the value is recorded as a bool under "offline".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Offline")]
			[Description("Use offline mode to get the data from the cache instead of the live source.")]
			[Category("Caching")]
			public bool Offline {
			get {
				return PropertyManagerInternal.Offline;
			}
			set {
				PropertyManagerInternal.Offline = value;
				SetValue("Offline", value);
			}
		}
		
		/// <summary>
		/// Recorded under "oraclenamespace".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Oracle Namespace")]
			[Description("The Oracle Cloud Object Storage namespace to use.")]
			[Category("Connection")]
			public string OracleNamespace {
			get {
				return PropertyManagerInternal.OracleNamespace;
			}
			set {
				PropertyManagerInternal.OracleNamespace = value;
				SetValue("Oracle Namespace", value);
			}
		}

		/// <summary>
		/// The candidates are Horizontal and Vertical, and the attribute default is Vertical. Any
		/// string is stored under "orientation".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("Vertical")]
			[CandidateValue("Horizontal,Vertical")]			
			[DisplayName("Orientation")]
			[Description("Indicates whether the data in Excel is laid out horizontally or vertically.")]
			[Category("Connection")]
			public string Orientation {
			get {
				return PropertyManagerInternal.Orientation;
			}
			set {
				PropertyManagerInternal.Orientation = value;
				SetValue("Orientation", value);
			}
		}
		
		/// <summary>
		/// A free-form string stored under "other" like any single value; this class does not split
		/// its contents into separate keys.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Other")]
			[Description("These hidden properties are used only in specific use cases.")]
			[Category("")]
			public string Other {
			get {
				return PropertyManagerInternal.Other;
			}
			set {
				PropertyManagerInternal.Other = value;
				SetValue("Other", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "password". The extra keyword "pwd" is a different key held in the
		/// undocumented dictionary, so setting one leaves the other unchanged.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[PasswordPropertyText(true)]
			[DisplayName("Password")]
			[Description("The password used to authenticate the user.")]
			[Category("Authentication")]
			public string Password {
			get {
				return PropertyManagerInternal.Password;
			}
			set {
				PropertyManagerInternal.Password = value;
				SetValue("Password", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 60; the value is recorded as an int under "poolidletimeout".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(60)]
			[DisplayName("Pool Idle Timeout")]
			[Description("The allowed idle time for a connection before it is closed.")]
			[Category("")]
			public int PoolIdleTimeout {
			get {
				return PropertyManagerInternal.PoolIdleTimeout;
			}
			set {
				PropertyManagerInternal.PoolIdleTimeout = value;
				SetValue("Pool Idle Timeout", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 100. This class makes no check against PoolMinSize.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(100)]
			[DisplayName("Pool Max Size")]
			[Description("The maximum connections in the pool.")]
			[Category("")]
			public int PoolMaxSize {
			get {
				return PropertyManagerInternal.PoolMaxSize;
			}
			set {
				PropertyManagerInternal.PoolMaxSize = value;
				SetValue("Pool Max Size", value);
			}
		}
		
		/// <summary>
		/// No check keeps this at or below PoolMaxSize here; a minimum of 200 with a maximum of 100
		/// is stored as given.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(1)]
			[DisplayName("Pool Min Size")]
			[Description("The minimum number of connections in the pool.")]
			[Category("")]
			public int PoolMinSize {
			get {
				return PropertyManagerInternal.PoolMinSize;
			}
			set {
				PropertyManagerInternal.PoolMinSize = value;
				SetValue("Pool Min Size", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 60; the value is recorded under "poolwaittime".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(60)]
			[DisplayName("Pool Wait Time")]
			[Description("The max seconds to wait for an available connection.")]
			[Category("")]
			public int PoolWaitTime {
			get {
				return PropertyManagerInternal.PoolWaitTime;
			}
			set {
				PropertyManagerInternal.PoolWaitTime = value;
				SetValue("Pool Wait Time", value);
			}
		}
		
		/// <summary>
		/// Recorded under "projectid".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Project Id")]
			[Description("The Id of the project where your Google Cloud Storage instance resides.")]
			[Category("Connection")]
			public string ProjectId {
			get {
				return PropertyManagerInternal.ProjectId;
			}
			set {
				PropertyManagerInternal.ProjectId = value;
				SetValue("Project Id", value);
			}
		}

		/// <summary>
		/// The candidates are BASIC, DIGEST, NONE, NEGOTIATE, NTLM and PROPRIETARY; the key is
		/// "proxyauthscheme", distinct from "authscheme".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("BASIC")]
			[CandidateValue("BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY")]			
			[DisplayName("Proxy Auth Scheme")]
			[Description("The authentication type to use to authenticate to the ProxyServer proxy.")]
			[Category("Proxy")]
			public string ProxyAuthScheme {
			get {
				return PropertyManagerInternal.ProxyAuthScheme;
			}
			set {
				PropertyManagerInternal.ProxyAuthScheme = value;
				SetValue("Proxy Auth Scheme", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true; the value is recorded as a bool under "proxyautodetect".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("Proxy Auto Detect")]
			[Description("This indicates whether to use the system proxy settings or not.")]
			[Category("Proxy")]
			public bool ProxyAutoDetect {
			get {
				return PropertyManagerInternal.ProxyAutoDetect;
			}
			set {
				PropertyManagerInternal.ProxyAutoDetect = value;
				SetValue("Proxy Auto Detect", value);
			}
		}
		
		/// <summary>
		/// The list is semicolon-separated, so the semicolons must survive the trip through the
		/// writer and the base parser. This class passes the text on as one value.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Proxy Exceptions")]
			[Description("A semicolon separated list of destination hostnames or IPs that are exempt from connecting through the ProxyServer .")]
			[Category("Proxy")]
			public string ProxyExceptions {
			get {
				return PropertyManagerInternal.ProxyExceptions;
			}
			set {
				PropertyManagerInternal.ProxyExceptions = value;
				SetValue("Proxy Exceptions", value);
			}
		}
		
		/// <summary>
		/// Masked in property grids by PasswordPropertyText; it is recorded under "proxypassword".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[DisplayName("Proxy Password")]
			[Description("A password to be used to authenticate to the ProxyServer proxy.")]
			[Category("Proxy")]
			public string ProxyPassword {
			get {
				return PropertyManagerInternal.ProxyPassword;
			}
			set {
				PropertyManagerInternal.ProxyPassword = value;
				SetValue("Proxy Password", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 80. The port is not range-checked here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(80)]
			[DisplayName("Proxy Port")]
			[Description("The TCP port the ProxyServer proxy is running on.")]
			[Category("Proxy")]
			public int ProxyPort {
			get {
				return PropertyManagerInternal.ProxyPort;
			}
			set {
				PropertyManagerInternal.ProxyPort = value;
				SetValue("Proxy Port", value);
			}
		}
		
		/// <summary>
		/// Recorded under "proxyserver", distinct from "firewallserver".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Proxy Server")]
			[Description("The hostname or IP address of a proxy to route HTTP traffic through.")]
			[Category("Proxy")]
			public string ProxyServer {
			get {
				return PropertyManagerInternal.ProxyServer;
			}
			set {
				PropertyManagerInternal.ProxyServer = value;
				SetValue("Proxy Server", value);
			}
		}

		/// <summary>
		/// The candidates are AUTO, ALWAYS, NEVER and TUNNEL; the key is "proxyssltype".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("AUTO")]
			[CandidateValue("AUTO,ALWAYS,NEVER,TUNNEL")]			
			[DisplayName("Proxy SSL Type")]
			[Description("The SSL type to use when connecting to the ProxyServer proxy.")]
			[Category("Proxy")]
			public string ProxySSLType {
			get {
				return PropertyManagerInternal.ProxySSLType;
			}
			set {
				PropertyManagerInternal.ProxySSLType = value;
				SetValue("Proxy SSL Type", value);
			}
		}
		
		/// <summary>
		/// Recorded under "proxyuser".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Proxy User")]
			[Description("A user name to be used to authenticate to the ProxyServer proxy.")]
			[Category("Proxy")]
			public string ProxyUser {
			get {
				return PropertyManagerInternal.ProxyUser;
			}
			set {
				PropertyManagerInternal.ProxyUser = value;
				SetValue("Proxy User", value);
			}
		}
		
		/// <summary>
		/// Recorded under "pseudocolumns" as one string.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Pseudo Columns")]
			[Description("This property indicates whether or not to include pseudo columns as columns to the table.")]
			[Category("")]
			public string PseudoColumns {
			get {
				return PropertyManagerInternal.PseudoColumns;
			}
			set {
				PropertyManagerInternal.PseudoColumns = value;
				SetValue("Pseudo Columns", value);
			}
		}
		
		/// <summary>
		/// The display name has no space, so the record key is "readonly"; a bool true is stored as
		/// "True".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Readonly")]
			[Description("You can use this property to enforce read-only access to Microsoft Excel from the provider.")]
			[Category("")]
			public bool Readonly {
			get {
				return PropertyManagerInternal.Readonly;
			}
			set {
				PropertyManagerInternal.Readonly = value;
				SetValue("Readonly", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true; the value is recorded under "recalculate".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("Recalculate")]
			[Description("Indicates whether to recalculate all formulas when data is read.")]
			[Category("Data")]
			public bool Recalculate {
			get {
				return PropertyManagerInternal.Recalculate;
			}
			set {
				PropertyManagerInternal.Recalculate = value;
				SetValue("Recalculate", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "region", which is separate from AWSRegion's "awsregion", so the two
		/// settings are stored independently.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Region")]
			[Description("The hosting region for your S3-like Web Services.")]
			[Category("Connection")]
			public string Region {
			get {
				return PropertyManagerInternal.Region;
			}
			set {
				PropertyManagerInternal.Region = value;
				SetValue("Region", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 15. Zero or negative depths are not rejected here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(15)]
			[DisplayName("Row Scan Depth")]
			[Description("The maximum number of rows to scan to look for the columns available in a table.")]
			[Category("")]
			public int RowScanDepth {
			get {
				return PropertyManagerInternal.RowScanDepth;
			}
			set {
				PropertyManagerInternal.RowScanDepth = value;
				SetValue("Row Scan Depth", value);
			}
		}
		
		/// <summary>
		/// Recorded under "rtk". The display name is upper case, so only the record key is
		/// lower-cased.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("RTK")]
			[Description("The runtime key used for licensing.")]
			[Category("")]
			public string RTK {
			get {
				return PropertyManagerInternal.RTK;
			}
			set {
				PropertyManagerInternal.RTK = value;
				SetValue("RTK", value);
			}
		}
		
		/// <summary>
		/// Recorded under "scope" as one string.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Scope")]
			[Description("Specify scope to obtain the initial access and refresh token.")]
			[Category("OAuth")]
			public string Scope {
			get {
				return PropertyManagerInternal.Scope;
			}
			set {
				PropertyManagerInternal.Scope = value;
				SetValue("Scope", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "secretkey", a different key from "awssecretkey".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Secret Key")]
			[Description("Your account secret key. This value is accessible from your security credentials page.")]
			[Category("Authentication")]
			public string SecretKey {
			get {
				return PropertyManagerInternal.SecretKey;
			}
			set {
				PropertyManagerInternal.SecretKey = value;
				SetValue("Secret Key", value);
			}
		}

		/// <summary>
		/// "Share Point Edition" splits the word, but removing whitespace gives "sharepointedition"
		/// anyway. The extra keyword "sharepointurl" is separate.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("SharePointOnline")]
			[Category("Authentication")]
			[CandidateValue("SharePointOnline,SharePointOnPremise")]			
			[MyBrowsable]
			[DisplayName("Share Point Edition")]
			[Description("The edition of SharePoint being used. Set either SharePointOnline or SharePointOnPremise.")]
			public string SharePointEdition {
			get {
				return PropertyManagerInternal.SharePointEdition;
			}
			set {
				PropertyManagerInternal.SharePointEdition = value;
				SetValue("Share Point Edition", value);
			}
		}
		
		/// <summary>
		/// The attribute default is false; the value is recorded under "showemptyrows".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Show Empty Rows")]
			[Description("Indicates whether or not the empty rows should be pushed.")]
			[Category("Data")]
			public bool ShowEmptyRows {
			get {
				return PropertyManagerInternal.ShowEmptyRows;
			}
			set {
				PropertyManagerInternal.ShowEmptyRows = value;
				SetValue("Show Empty Rows", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 0. Negative values are not rejected here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(0)]
			[DisplayName("Skip Top")]
			[Description("Skips the number of rows specified starting from the top.")]
			[Category("Data")]
			public int SkipTop {
			get {
				return PropertyManagerInternal.SkipTop;
			}
			set {
				PropertyManagerInternal.SkipTop = value;
				SetValue("Skip Top", value);
			}
		}

		/// <summary>
		/// The candidates are None, Password and Public_Key; the key is "sshauthmode".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("Password")]
			[CandidateValue("None,Password,Public_Key")]			
			[Category("SSH")]
			[DisplayName("SSH Auth Mode")]
			[Description("The authentication method used when establishing an SSH Tunnel to the service.")]
			public string SSHAuthMode {
			get {
				return PropertyManagerInternal.SSHAuthMode;
			}
			set {
				PropertyManagerInternal.SSHAuthMode = value;
				SetValue("SSH Auth Mode", value);
			}
		}
		
		/// <summary>
		/// Recorded under "sshclientcert", a different key from "sslclientcert" by one letter.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[Category("SSH")]
			[DisplayName("SSH Client Cert")]
			[Description("A certificate to be used for authenticating the SSHUser.")]
			public string SSHClientCert {
			get {
				return PropertyManagerInternal.SSHClientCert;
			}
			set {
				PropertyManagerInternal.SSHClientCert = value;
				SetValue("SSH Client Cert", value);
			}
		}
		
		/// <summary>
		/// Masked in property grids by PasswordPropertyText; it is recorded under
		/// "sshclientcertpassword".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[Category("SSH")]
			[DisplayName("SSH Client Cert Password")]
			[Description("The password of the SSHClientCert key if it has one.")]
			public string SSHClientCertPassword {
			get {
				return PropertyManagerInternal.SSHClientCertPassword;
			}
			set {
				PropertyManagerInternal.SSHClientCertPassword = value;
				SetValue("SSH Client Cert Password", value);
			}
		}
		
		/// <summary>
		/// The attribute default "*" is stored as plain text under "sshclientcertsubject".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("*")]
			[Category("SSH")]
			[DisplayName("SSH Client Cert Subject")]
			[Description("The subject of the SSH client certificate.")]
			public string SSHClientCertSubject {
			get {
				return PropertyManagerInternal.SSHClientCertSubject;
			}
			set {
				PropertyManagerInternal.SSHClientCertSubject = value;
				SetValue("SSH Client Cert Subject", value);
			}
		}

		/// <summary>
		/// The attribute default is PEMKEY_FILE, which differs from the USER default of the SSL and
		/// JWT cert types.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("PEMKEY_FILE")]
			[CandidateValue("USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PPKFILE,PPKBLOB,XMLFILE,XMLBLOB")]			
			[Category("SSH")]
			[DisplayName("SSH Client Cert Type")]
			[Description("The type of SSHClientCert private key.")]
			public string SSHClientCertType {
			get {
				return PropertyManagerInternal.SSHClientCertType;
			}
			set {
				PropertyManagerInternal.SSHClientCertType = value;
				SetValue("SSH Client Cert Type", value);
			}
		}
		
		/// <summary>
		/// Masked in property grids; it is recorded under "sshpassword", separately from
		/// "password".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[Category("SSH")]
			[DisplayName("SSH Password")]
			[Description("The SSH password.")]
			public string SSHPassword {
			get {
				return PropertyManagerInternal.SSHPassword;
			}
			set {
				PropertyManagerInternal.SSHPassword = value;
				SetValue("SSH Password", value);
			}
		}
		
		/// <summary>
		/// Recorded under "sshuser", separately from "user".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSH User")]
			[Description("The SSH user.")]
			[Category("SSH")]
			public string SSHUser {
			get {
				return PropertyManagerInternal.SSHUser;
			}
			set {
				PropertyManagerInternal.SSHUser = value;
				SetValue("SSH User", value);
			}
		}

		/// <summary>
		/// Recorded under "sslclientcert".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSL Client Cert")]
			[Description("The TLS/SSL client certificate store for SSL Client Authentication (2-way SSL).")]
			[Category("SSL")]
			public string SSLClientCert {
			get {
				return PropertyManagerInternal.SSLClientCert;
			}
			set {
				PropertyManagerInternal.SSLClientCert = value;
				SetValue("SSL Client Cert", value);
			}
		}
		
		/// <summary>
		/// Masked in property grids by PasswordPropertyText; it is recorded under
		/// "sslclientcertpassword".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[PasswordPropertyText(true)]
			[DisplayName("SSL Client Cert Password")]
			[Description("The password for the TLS/SSL client certificate.")]
			[Category("SSL")]
			public string SSLClientCertPassword {
			get {
				return PropertyManagerInternal.SSLClientCertPassword;
			}
			set {
				PropertyManagerInternal.SSLClientCertPassword = value;
				SetValue("SSL Client Cert Password", value);
			}
		}
		
		/// <summary>
		/// The attribute default "*" is text only here; the key is "sslclientcertsubject".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("*")]
			[DisplayName("SSL Client Cert Subject")]
			[Description("The subject of the TLS/SSL client certificate.")]
			[Category("SSL")]
			public string SSLClientCertSubject {
			get {
				return PropertyManagerInternal.SSLClientCertSubject;
			}
			set {
				PropertyManagerInternal.SSLClientCertSubject = value;
				SetValue("SSL Client Cert Subject", value);
			}
		}

		/// <summary>
		/// The attribute default is USER; the key is "sslclientcerttype".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("USER")]
			[CandidateValue("USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB")]			
			[DisplayName("SSL Client Cert Type")]
			[Description("The type of key store containing the TLS/SSL client certificate.")]
			[Category("SSL")]
			public string SSLClientCertType {
			get {
				return PropertyManagerInternal.SSLClientCertType;
			}
			set {
				PropertyManagerInternal.SSLClientCertType = value;
				SetValue("SSL Client Cert Type", value);
			}
		}

		/// <summary>
		/// The candidates are AUTOMATIC, NONE, IMPLICIT and EXPLICIT; the key is "sslmode".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("AUTOMATIC")]
			[Category("SSL")]
			[CandidateValue("AUTOMATIC,NONE,IMPLICIT,EXPLICIT")]			
			[MyBrowsable]
			[DisplayName("SSL Mode")]
			[Description("The authentication mechanism to be used when connecting to the FTP or FTPS server.")]
			public string SSLMode {
			get {
				return PropertyManagerInternal.SSLMode;
			}
			set {
				PropertyManagerInternal.SSLMode = value;
				SetValue("SSL Mode", value);
			}
		}
		
		/// <summary>
		/// Recorded under "sslservercert".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSL Server Cert")]
			[Description("The certificate to be accepted from the server when connecting using TLS/SSL.")]
			[Category("SSL")]
			public string SSLServerCert {
			get {
				return PropertyManagerInternal.SSLServerCert;
			}
			set {
				PropertyManagerInternal.SSLServerCert = value;
				SetValue("SSL Server Cert", value);
			}
		}
		
		/// <summary>
		/// "SSO Exchange Url" normalizes to "ssoexchangeurl". The extra keywords "ssouser",
		/// "ssopassword" and "ssoprovider" are separate names.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSO Exchange Url")]
			[Description("The URL used for consuming the SAML response and exchanging it for service specific credentials.")]
			[Category("SSO")]
			public string SSOExchangeUrl {
			get {
				return PropertyManagerInternal.SSOExchangeUrl;
			}
			set {
				PropertyManagerInternal.SSOExchangeUrl = value;
				SetValue("SSO Exchange Url", value);
			}
		}
		
		/// <summary>
		/// Recorded under "ssologinurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSO Login URL")]
			[Description("The identity provider's login URL.")]
			[Category("SSO")]
			public string SSOLoginURL {
			get {
				return PropertyManagerInternal.SSOLoginURL;
			}
			set {
				PropertyManagerInternal.SSOLoginURL = value;
				SetValue("SSO Login URL", value);
			}
		}
		
		/// <summary>
		/// The semicolon-separated list is one value; the writer is responsible for keeping its
		/// semicolons intact.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("SSO Properties")]
			[Description("Additional properties required to connect to the identity provider in a semicolon-separated list.")]
			[Category("SSO")]
			public string SSOProperties {
			get {
				return PropertyManagerInternal.SSOProperties;
			}
			set {
				PropertyManagerInternal.SSOProperties = value;
				SetValue("SSO Properties", value);
			}
		}
		
		/// <summary>
		/// Recorded under "storagebaseurl".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Storage Base URL")]
			[Description("The URL of a cloud storage service provider.")]
			[Category("Connection")]
			public string StorageBaseURL {
			get {
				return PropertyManagerInternal.StorageBaseURL;
			}
			set {
				PropertyManagerInternal.StorageBaseURL = value;
				SetValue("Storage Base URL", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "tables", which is not the extra keyword "dbtable".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Tables")]
			[Description("This property restricts the tables reported to a subset of the available tables. For example, Tables=TableA,TableB,TableC.")]
			[Category("Schema")]
			public string Tables {
			get {
				return PropertyManagerInternal.Tables;
			}
			set {
				PropertyManagerInternal.Tables = value;
				SetValue("Tables", value);
			}
		}
		
		/// <summary>
		/// A string with default "3600"; it is stored as text and not parsed here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("3600")]
			[MyBrowsable]
			[DisplayName("Temporary Token Duration")]
			[Description("The amount of time (in seconds) a temporary token will last.")]
			[Category("AWS Authentication")]
			public string TemporaryTokenDuration {
			get {
				return PropertyManagerInternal.TemporaryTokenDuration;
			}
			set {
				PropertyManagerInternal.TemporaryTokenDuration = value;
				SetValue("Temporary Token Duration", value);
			}
		}
		
		/// <summary>
		/// The attribute default is 60. The key "timeout" is distinct from the extra keywords
		/// "connecttimeout" and "webservertimeout".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(60)]
			[DisplayName("Timeout")]
			[Description("The value in seconds until the timeout error is thrown, canceling the operation.")]
			[Category("")]
			public int Timeout {
			get {
				return PropertyManagerInternal.Timeout;
			}
			set {
				PropertyManagerInternal.Timeout = value;
				SetValue("Timeout", value);
			}
		}

		/// <summary>
		/// The candidates are None, RowScan, ColumnFormat and ColumnStyle, and the attribute
		/// default is ColumnFormat.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("ColumnFormat")]
			[CandidateValue("None,RowScan,ColumnFormat,ColumnStyle")]			
			[DisplayName("Type Detection Scheme")]
			[Description("Determines how the provider detects the data types of columns.")]
			[Category("Data")]
			public string TypeDetectionScheme {
			get {
				return PropertyManagerInternal.TypeDetectionScheme;
			}
			set {
				PropertyManagerInternal.TypeDetectionScheme = value;
				SetValue("Type Detection Scheme", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "uri", not "url", so it never meets the extra keyword "url".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("URI")]
			[Description("The Uniform Resource Identifier (URI) for the Excel resource location.")]
			[Category("Connection")]
			public string URI {
			get {
				return PropertyManagerInternal.URI;
			}
			set {
				PropertyManagerInternal.URI = value;
				SetValue("URI", value);
			}
		}
		
		/// <summary>
		/// The attribute default is false; the value is recorded under "useconnectionpooling".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Use Connection Pooling")]
			[Description("This property enables connection pooling.")]
			[Category("")]
			public bool UseConnectionPooling {
			get {
				return PropertyManagerInternal.UseConnectionPooling;
			}
			set {
				PropertyManagerInternal.UseConnectionPooling = value;
				SetValue("Use Connection Pooling", value);
			}
		}
		
		/// <summary>
		/// Recorded under "usefastinsert".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Use Fast Insert")]
			[Description("Indicates whether to use the fastInsert when executing INSERT Statement.")]
			[Category("Data")]
			public bool UseFastInsert {
			get {
				return PropertyManagerInternal.UseFastInsert;
			}
			set {
				PropertyManagerInternal.UseFastInsert = value;
				SetValue("Use Fast Insert", value);
			}
		}
		
		/// <summary>
		/// Recorded under "uselakeformation".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(false)]
			[DisplayName("Use Lake Formation")]
			[Description("When this property is set to true, AWSLakeFormation service will be used to retrieve temporary credentials, which enforce access policies against the user based on the configured IAM role. The service can be used when authenticating through OKTA, ADFS, AzureAD, PingFederate, while providing a SAML assertion.")]
			[Category("Connection")]
			public bool UseLakeFormation {
			get {
				return PropertyManagerInternal.UseLakeFormation;
			}
			set {
				PropertyManagerInternal.UseLakeFormation = value;
				SetValue("Use Lake Formation", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "user". The extra keywords "username" and "uid" are separate keys in the
		/// undocumented dictionary.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[MyBrowsable]
			[DisplayName("User")]
			[Description("The user account used to authenticate.")]
			[Category("Authentication")]
			public string User {
			get {
				return PropertyManagerInternal.User;
			}
			set {
				PropertyManagerInternal.User = value;
				SetValue("User", value);
			}
		}
		
		/// <summary>
		/// Normalizes to "userdefinedviews", distinct from the extra keyword "userviewsschemaname".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("User Defined Views")]
			[Description("A filepath pointing to the JSON configuration file containing your custom views.")]
			[Category("")]
			public string UserDefinedViews {
			get {
				return PropertyManagerInternal.UserDefinedViews;
			}
			set {
				PropertyManagerInternal.UserDefinedViews = value;
				SetValue("User Defined Views", value);
			}
		}
		
		/// <summary>
		/// The attribute default is true; false is stored as "False" under "Use Virtual Hosting".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue(true)]
			[DisplayName("Use Virtual Hosting")]
			[Description("If true (default), buckets will be referenced in the request using the hosted-style request: http://yourbucket.s3.amazonaws.com/yourobject. If set to false, the bean will use the path-style request: http://s3.amazonaws.com/yourbucket/yourobject. Note that this property will be set to false, in case of an S3 based custom service when the CustomURL is specified.")]
			[Category("Connection")]
			public bool UseVirtualHosting {
			get {
				return PropertyManagerInternal.UseVirtualHosting;
			}
			set {
				PropertyManagerInternal.UseVirtualHosting = value;
				SetValue("Use Virtual Hosting", value);
			}
		}
		
		/// <summary>
		/// A string with default "1", so "3" is stored as text and never compared numerically here.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("1")]
			[DisplayName("Verbosity")]
			[Description("The verbosity level that determines the amount of detail included in the log file.")]
			[Category("Logging")]
			public string Verbosity {
			get {
				return PropertyManagerInternal.Verbosity;
			}
			set {
				PropertyManagerInternal.Verbosity = value;
				SetValue("Verbosity", value);
			}
		}
		
		/// <summary>
		/// Recorded under "views", separately from "tables".
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
			[DefaultValue("")]
			[DisplayName("Views")]
			[Description("Restricts the views reported to a subset of the available tables. For example, Views=ViewA,ViewB,ViewC.")]
			[Category("Schema")]
			public string Views {
			get {
				return PropertyManagerInternal.Views;
			}
			set {
				PropertyManagerInternal.Views = value;
				SetValue("Views", value);
			}
		}


		#region Indexer
		/// <summary>
		/// Get throws an ArgumentException naming the key when TryGetValue rejects it. Keys it
		/// accepts return their value even when it is null, e.g. an unset extra keyword such as
		/// "fetchsize".
		/// </summary>
		public override object this[string key] {
			get {
				object val = null;
				if (TryGetValue(key, out val)) {
					return val;
				}
				throw InvalidKeyword(key);
			}
			set {
				// Set throws for keys TrySetValue rejects, including names the manager accepts but
				// whose display name is hidden.
				if (!TrySetValue(key, value)) {
					throw InvalidKeyword(key);
				}
			}
		}
		#endregion

		#region Misc Methods
		/// <summary>
		/// Resets the manager in place rather than replacing it, so the platform chosen by the last
		/// connection string assignment is kept. The two dictionaries are dropped and rebuilt empty
		/// on next access, and the cached keyword list is left as it is.
		/// </summary>
		public override void Clear() {
			PropertyManagerInternal.Reset();
			_undocumentedProperties = null;
			_userInputProperties = null;
		}
		public override ICollection Keys {
			get {
				if (_validKeyWords == null) {
					// The list is built once from whichever manager exists at first access and
					// reused afterwards, including after Clear or after a connection string
					// assignment replaces the manager.
					List<string> newKeyWords = PropertyManagerInternal.GetKeywords();
					_validKeyWords = new ReadOnlyCollection<string>(newKeyWords.ToArray());
				}
				return _validKeyWords;
			}
		}
		public override bool Remove(string key) {
			// Returns true only when both the base dictionary and the manager remove the key.
			// Because && short-circuits, RemoveProperty runs only if base.Remove succeeded. The
			// key is not normalized here, and the undocumented dictionary is not touched.
			if (base.Remove(key) && PropertyManagerInternal.RemoveProperty(key)) {
				return true;
			}
			return false;
		}
		public override bool ContainsKey(string keyword) {
			// Asks the manager first and falls back to the base dictionary. Extra keywords and
			// "_persist_" keys are not consulted, so this can return false for a key that
			// TryGetValue accepts.
			if (PropertyManagerInternal.HasProperty(keyword)) {
				return true;
			} else {
				return base.ContainsKey(keyword);
			}
		}
		#endregion

		#region Private Methods
		//Reads the platform from the "CDataApp" entry of the connection string
		//Return "ado" if there is no such entry
		private static string GetPlatform(string connString) {
			var platform = "ado";
			// IndexOf(string) is case-sensitive and culture-aware. Only the first occurrence is
			// examined, so a match inside another key or value decides the result.
			int cdataAppIndex = connString.IndexOf("CDataApp");
			int cdataAppKeyLength = "CDataApp".Length;
			// At least one character must follow the key name, so a string that ends exactly with
			// the name keeps "ado".
			if (cdataAppIndex > -1 && cdataAppIndex + cdataAppKeyLength < connString.Length)
			{
				// Only a space or '=' may follow the name, which excludes longer keys that begin
				// with the same letters, e.g. "CDataAppX=1".
				if (connString[cdataAppIndex+cdataAppKeyLength] == ' ' || connString[cdataAppIndex + cdataAppKeyLength] == '=')
				{
					// The component runs from the name to the first ';' after it; e.g.
					// "User=a;CDataApp=xyz;Pwd=b" gives "CDataApp=xyz".
					int semiColonIndex = connString.IndexOf(";", cdataAppIndex);
					string cdataAppComponent = string.Empty;
					if (semiColonIndex > -1)
					{
						cdataAppComponent = connString.Substring(cdataAppIndex, semiColonIndex - cdataAppIndex);
					}
					else
					{ //if there is no semi colon then the CDataApp tag is at the end of the connection string
						cdataAppComponent = connString.Substring(cdataAppIndex);
					}

					// Takes everything after the first '=' with no trimming. "CDataApp=" with
					// nothing after it keeps "ado", and "CDataApp = xyz" yields " xyz" with its
					// leading space.
					int connStrIndex = cdataAppComponent.IndexOf("=");
					if (connStrIndex > -1 && connStrIndex + 1 < cdataAppComponent.Length)
					{
						platform = cdataAppComponent.Substring(connStrIndex + 1);
					}
				}
			}			
			return platform;
		}

		/// <summary>
		/// Returns the exception rather than throwing it, so callers write throw
		/// InvalidKeyword(key) and the stack trace starts at the caller.
		/// </summary>
		private Exception InvalidKeyword(string keyword) {
			return new ArgumentException(MessageFormatter.Format("Keyword not supported: '{0}'", keyword));
		}
		/// <summary>
		/// Stores text under the given display name in the base dictionary, converted with
		/// Convert.ToString and the current culture, then records the original object under the
		/// lower-cased name with whitespace removed. For example, ("Pool Max Size", 50) gives base
		/// "Pool Max Size" = "50" and record "poolmaxsize" = 50.
		/// </summary>
		private void SetValue(string key, object value) {
			base[key] = value == null ? null : Convert.ToString(value);
			string tempName = regex.Replace(key, string.Empty).ToLowerInvariant();
			UserInputProperties.Set(tempName, value);
		}

		public override bool TryGetValue(string key, out object value) {
			// The key is normalized before any lookup, so "Fetch Size" and "fetchsize" are the
			// same name. The lookup then tries three tiers in order: the manager, the fixed
			// extra-keyword list, and the "_persist_" prefix.
			key = regex.Replace(key, string.Empty).ToLowerInvariant();
			value = null;
			if (PropertyManagerInternal.TryGetProperty(key, out value)) {
				return true;
			}
			// Membership in the list decides success, not a stored value, so a listed name that
			// was never set still returns true with null.
			if (ProviderUndocumentedPropertyList.Contains(key)) {
				if (UndocumentedProperties.ContainsKey(key)) {
					value = UndocumentedProperties[key];
				} else {
					value = null;
				}
				return true;
			}
			// Keys with this prefix are accepted as known by this lookup. A stored value is
			// returned when present, otherwise null.
			if (key.StartsWith("_persist_")) {
				if (UndocumentedProperties.ContainsKey(key)) {
					value = UndocumentedProperties[key];
				}
				return true;
			}
			return false;
		}
		private bool TrySetValue(string key, object value) {
			// Follows the same tiers as TryGetValue. When the manager accepts the key, the value
			// is recorded under the manager's display name, so "authscheme" and "Auth Scheme" end
			// up as the same base dictionary entry.
			key = regex.Replace(key, string.Empty).ToLowerInvariant();
			if (PropertyManagerInternal.TrySetProperty(key, value)) {
				string realName = PropertyManagerInternal.GetDisplayName(key);
				// A hidden display name makes the call fail after TrySetProperty has already run.
				// The manager then holds the new value while the base dictionary and input record
				// stay unchanged, and the indexer throws.
				if (AttributeMatcher.IsHidden(realName)) {
					return false;
				} else {
					SetValue(realName, value);
					return true;
				}
			}
			// Extra keywords are stored as text. Convert.ToString turns a null object into an
			// empty string, so null is never stored for them.
			if (ProviderUndocumentedPropertyList.Contains(key)) {
				if (UndocumentedProperties.ContainsKey(key)) {
					UndocumentedProperties[key] = Convert.ToString(value);
				} else {
					UndocumentedProperties.Add(key, Convert.ToString(value));
				}
				return true;
			}
			// The prefix is checked on the normalized key, so "_Persist_ X" and "_persist_x" are
			// the same entry, and each write overwrites the earlier value.
			if (key.StartsWith("_persist_")) {
				UndocumentedProperties[key] = Convert.ToString(value);
				return true;
			}
			return false;
		}
		#endregion
	}
}
