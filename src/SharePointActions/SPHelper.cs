using System;
using System.Globalization;
using SharePointConnector;

namespace SharePointActions
{
    /// <summary>
    /// What every SharePoint action does around its client: connect it, check inputs, log the
    /// exchange and report errors.
    /// </summary>
    internal static class SPHelper
    {
        /// <summary>
        /// Gives the client the procedure and the settings of the procedure's "connection".
        /// </summary>
        public static void LoadConnection(IDataProcedure proc, SPClient client)
        {
            client.Load(proc, proc.GetParameter("connection") as SharePointConnection);
        }

        public static void VerifyNotEmpty(string name, IDataProcedure proc)
        {
            if (Utils.IsNullOrEmpty(proc.GetParameterString(name)))
            {
                throw new ProviderException("MissingParameter", "The parameter '" + name + "' is required.");
            }
        }

        /// <summary>
        /// The input must have at least one non-empty value.
        /// </summary>
        public static void VerifyHasValues(string name, IDataProcedure proc)
        {
            for (int index = 0; index < proc.GetParameterCount(name); index++)
            {
                if (!Utils.IsNullOrEmpty(proc.GetParameterString(name, index)))
                {
                    return;
                }
            }
            throw new ProviderException("MissingParameter", "The parameter '" + name + "' requires at least one value.");
        }

        public static string GetParameterDefaultValue(string name, IDataProcedure proc, string defaultValue)
        {
            string value = proc.GetParameterString(name);
            return Utils.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static void LogException(IDataProcedure proc, SPClient client, Exception e)
        {
            proc.LogInfo("SharePoint error: " + Utils.GetMessage(e), client.GetLastResponse());
        }

        public static void LogStatementEvent(IDataProcedure proc, SPClient client)
        {
            proc.LogInfo("SharePoint request: " + client.GetLastRequest(), client.GetLastResponse());
        }

        /// <summary>
        /// With the input "continueonerror" true the error is logged as a warning and the action goes
        /// on; otherwise it is thrown, wrapped in an ActionException unless it is already a
        /// SharePoint, provider or action error.
        /// </summary>
        public static void WarnOrRaise(IDataProcedure proc, Exception e)
        {
            if (Utils.ParseBool(proc.GetParameterString("continueonerror"), false))
            {
                proc.LogInfo("Warning: " + Utils.GetMessage(e), null);
                return;
            }
            if (e is EvdeFenSharePointException || e is ProviderException || e is ActionException)
            {
                throw e;
            }
            throw new ActionException(e);
        }

        /// <summary>
        /// Splits a document address: the library may be given as a whole URL ending in the
        /// library, and the remote file may start with the library's path.
        /// </summary>
        public static SPUrlParser SplitURL(string siteURL, string library, string remotefile)
        {
            SPUrlParser parser = new SPUrlParser();
            parser.url = siteURL ?? "";
            parser.library = (library ?? "").Trim('/');
            parser.remotefile = (remotefile ?? "").Replace('\\', '/').TrimStart('/');
            int slash = parser.library.LastIndexOf('/');
            if (parser.library.StartsWith("http", StringComparison.OrdinalIgnoreCase) && slash > -1)
            {
                parser.url = parser.library.Substring(0, slash);
                parser.library = parser.library.Substring(slash + 1);
            }
            if (parser.remotefile.StartsWith(parser.library + "/", StringComparison.OrdinalIgnoreCase))
            {
                parser.remotefile = parser.remotefile.Substring(parser.library.Length + 1);
            }
            return parser;
        }

        /// <summary>
        /// Formats a value the way SharePoint stores the named type: DateTime as ISO 8601 UTC,
        /// Boolean as 1 or 0, Number with an invariant decimal point; String or no format leaves
        /// it as it is. The result is XML-encoded, ready for a batch.
        /// </summary>
        public static string FormatValue(string value, string format)
        {
            if (value == null)
            {
                return "";
            }
            return Utils.XmlEncode(Format(value, format));
        }

        private static string Format(string value, string format)
        {
            if (Utils.EqualsIgnoreCase(format, "DateTime"))
            {
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
            if (Utils.EqualsIgnoreCase(format, "Boolean"))
            {
                return Utils.ParseBool(value, false) ? "1" : "0";
            }
            if (Utils.EqualsIgnoreCase(format, "Number"))
            {
                return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>
        /// Maps a SQL column type to SharePoint's field type; a name SharePoint knows passes
        /// through.
        /// </summary>
        public static string TranslateColumnType(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "varchar": case "nvarchar": case "char": case "string": case "text":
                    return "Text";
                case "ntext": case "longvarchar": case "memo": case "note":
                    return "Note";
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "long":
                    return "Integer";
                case "decimal": case "double": case "float": case "real": case "numeric": case "number":
                    return "Number";
                case "bit": case "bool": case "boolean":
                    return "Boolean";
                case "date": case "datetime": case "timestamp": case "time":
                    return "DateTime";
                case "money": case "currency":
                    return "Currency";
                default:
                    return type;
            }
        }

        /// <summary>
        /// "Generic List" and "genericlist" both name the template GenericList.
        /// </summary>
        public static string TranslateTemplateValue(string value)
        {
            return value.Replace(" ", "");
        }
    }
}
