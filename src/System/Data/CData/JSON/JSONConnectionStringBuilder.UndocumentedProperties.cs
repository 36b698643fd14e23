/*
 * Keeps two collections for each builder, both created lazily on first read: a dictionary of
 * name/value pairs exposed internally, and a private list of 152 lowercase property names filled
 * from a static default. A builder that never reads either property allocates neither collection.
 * The dictionary starts empty. The name list is filled once and then reused for the life of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.CodeDom;

namespace System.Data.CData.JSON
{
  /// <summary>
  /// A custom ConnectionStringBuilder for the JSON ADO.NET Provider.
  /// </summary>
  public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder
  {
    /// <summary>
    /// Created empty on first read, and later reads return the same instance, so entries added
    /// through one read stay visible through the next. With the default comparer, keys are matched
    /// case-sensitively.
    /// </summary>
    internal Dictionary<String, String> UndocumentedProperties { 
        get {
            // A null backing field marks the first access, and the field is assigned here, so the
            // allocation runs at most once per instance unless the field is set back to null.
            if (_undocumentedProperties == null)
                _undocumentedProperties = new Dictionary<String, String>();
            return _undocumentedProperties;
        } 
    }

    /// <summary>
    /// Every name in the default list is lowercase, and List lookups such as Contains use default
    /// string equality, so a lookup for "BatchSize" would not match "batchsize" unless the name is
    /// lowercased first.
    /// </summary>
    private List<String> ProviderUndocumentedPropertyList { 
        get {
            if (_providerUndocumentedPropertyList == null)
                _providerUndocumentedPropertyList = GetDefaultUndocumentedPropertyList();
            // The cached list belongs to this instance alone, because the static method builds a
            // fresh list on every call, so changes made to it do not reach other builders.
            return _providerUndocumentedPropertyList;
        } 
    }

    /// <summary>
    /// Builds a new list on each call from a fixed array of lowercase names, so callers can change
    /// the result without touching the defaults.
    /// </summary>
    private static List<String> GetDefaultUndocumentedPropertyList()
    {
      // The array's declared size must equal the number of initializer entries, so adding or
      // removing a name means changing 152 as well, or the code will not compile.
      return new List<String>(new string[152] {
      "accept",
      "acceptcontenttype",
      "allowloadlocalinfile",
      "allowlocalinfile",
      "allownormalizebitasbool",
      "allowreadonlycolumnsinupdate",
      "azureaccount",
      "batchsize",
      "booleanasbit",
      "booleancolumnsize",
      "cachecommandtimeout",
      "cachedriver",
      "cacheoptions",
      "cacheschema",
      "cachestatusconnection",
      "cachestatusprovider",
      "cachetransactionsize",
      "checkpromptmode",
      "class",
      "clientculture",
      "columnprefixdelimiter",
      "connectonopen",
      "connecttimeout",
      "contentbidiformatstr",
      "convertdatetimetogmt",
      "customizedlog",
      "database",
      "datestringformat",
      "datetimestringformat",
      "dbtable",
      "defaultcolumnsize",
      "defaultdecimalprecision",
      "defaultdecimalscale",
      "defaultdomain",
      "defaultlongvarcharcolumnsize",
      "defaulttimestampscale",
      "directquerylimit",
      "disabletelemetry",
      "driver",
      "dropprefixcount",
      "emptydatevalue",
      "enabledscripttypes",
      "enableforeignkeydetection",
      "enableloosecriteriaevaluation",
      "enablemultipesyncs",
      "enablepaging",
      "enablepowerbicriteriamodifier",
      "encalgo",
      "enciv",
      "enckey",
      "enckeylen",
      "encodepostdata",
      "errormsgxpath",
      "excludeembeddedschemas",
      "executestoredprocforschema",
      "fetchsize",
      "followredirects",
      "generateschemaoptions",
      "hideconnectionstringinlog",
      "hidecustomerdatainexceptions",
      "hideproperties",
      "identifierquotestring",
      "ignorecontenttype",
      "ignoretypeerrors",
      "includedualtable",
      "includeresourcecolumns",
      "includesynonyms",
      "invariantdecimalstring",
      "jar",
      "jdbcdriverclassname",
      "jdbcurl",
      "keycolumnname",
      "limitkeysize",
      "logprefix",
      "mapbiginttovarchar",
      "maptoint",
      "maptolongvarchar",
      "maptowvarchar",
      "maximumcolumnsize",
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
      "pathdelimiter",
      "pli",
      "preferreddateformats",
      "prefixcolumns",
      "preloaddatalocation",
      "prompt",
      "providerpermissions",
      "pushkeycolumn",
      "pushrepeatelementname",
      "pushrowsfornullrepeat",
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
      "resultcodexpath",
      "resultsuccesscode",
      "returncatalog",
      "returnschema",
      "returnviewsastables",
      "rolearn",
      "schemacacheduration",
      "selectmethod",
      "setbigstringtryclob",
      "sharepointurl",
      "sorttablecolumns",
      "sorttablecolumnsordinal",
      "sslcert",
      "ssopassword",
      "ssoprovider",
      "ssouser",
      "supportaccesslinkedmode",
      "supportenhancedsql",
      "supportnativedatatype",
      "supportscatalogsintabledefinitions",
      "supportsschemasintabledefinitions",
      "tableidentificationoptions",
      "tablename",
      "testpooledconnection",
      "throwskeynotfound",
      "timestringformat",
      "transactionasbatch",
      "uid",
      "uppercaseidentifiers",
      "url",
      "usecacheinaccesslinkedmode",
      "useec2roles",
      "useinternalsecurityapi",
      "useragent",
      "userdefinedviews",
      "username",
      "userviewsschemaname",
      "usesso",
      "validatestoredprocedureparameters",
      "xpath"});
    }
  }
}
