using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// What every SharePoint operation does around its client: connect it (D), check inputs (h, J),
  /// read inputs with defaults (f), log the exchange (y) and errors (D with an exception), and
  /// warn or raise (T). The readable twin is SharePointActions.SPHelper. A client that is no
  /// IActionClient is accepted and left alone.
  /// </summary>
  internal static class ActionHelper {
    /// <summary>LoadConnection: the client takes the context's connection settings.</summary>
    public static void D(ConnectionContext context, object client) {
      IActionClient c = client as IActionClient;
      if (c != null) c.ApplySettings(context);
    }

    /// <summary>LogException: logs the error with the last response of the client.</summary>
    public static void D(ConnectionContext context, object client, Exception e) {
      IActionClient c = client as IActionClient;
      context.AddMessage("SharePoint error: " + AttributeMatcher.GetMessage(e), c == null ? null : c.GetLastResponse());
    }

    /// <summary>LogStatementEvent: logs the last request and response of the client.</summary>
    public static void y(ConnectionContext context, object client) {
      IActionClient c = client as IActionClient;
      if (c == null) return;
      context.AddMessage("SharePoint request: " + c.GetLastRequest(), c.GetLastResponse());
    }

    /// <summary>
    /// WarnOrRaise: with the input "continueonerror" true the error is logged as a warning and the
    /// operation goes on; otherwise it is thrown (wrapped in a ProviderException unless it already
    /// is a ParseException, ConnectorException or ProviderException).
    /// </summary>
    public static void T(ConnectionContext context, Exception e) {
      if (AttributeMatcher.ToBoolean(context.GetInput("continueonerror"), false)) {
        context.AddMessage("Warning: " + AttributeMatcher.GetMessage(e), null);
        return;
      }
      if (e is ParseException || e is ConnectorException || e is ProviderException) throw e;
      throw new ProviderException(e);
    }

    /// <summary>Reports an error found while running a request (the same rule as T).</summary>
    public static void f(ConnectionContext context, ParseException e) { T(context, e); }

    /// <summary>VerifyNotEmpty: the input must have a value.</summary>
    public static void h(string name, ConnectionContext context) {
      if (AttributeMatcher.IsNullOrEmpty(context.GetInput(name)))
        throw new ProviderException("MissingParameter", "The parameter '" + name + "' is required.");
    }

    /// <summary>VerifyHasValues: the input must have at least one non-empty value.</summary>
    public static void J(string name, ConnectionContext context) {
      for (int i = 0; i < context.GetCount(name); i++) if (!AttributeMatcher.IsNullOrEmpty(context.cd(name, i))) return;
      throw new ProviderException("MissingParameter", "The parameter '" + name + "' requires at least one value.");
    }

    /// <summary>GetParameterDefaultValue: the input's value, or the default when it is empty.</summary>
    public static string f(string name, ConnectionContext context, string defaultValue) {
      string value = context.GetInput(name);
      return AttributeMatcher.IsNullOrEmpty(value) ? defaultValue : value;
    }

    /// <summary>A result-type input normalized: empty gives "", otherwise trimmed.</summary>
    public static string f(string value) { return value == null ? "" : value.Trim(); }

    /// <summary>SplitURL: site, library and file of a document address (Name = site, Key = library, Value = file).</summary>
    public static StringTriple y(string siteUrl, string library, string remoteFile) {
      string url = siteUrl ?? "";
      string lib = (library ?? "").Trim('/');
      string file = (remoteFile ?? "").Replace('\\', '/').TrimStart('/');
      int slash = lib.LastIndexOf('/');
      if (lib.StartsWith("http", StringComparison.OrdinalIgnoreCase) && slash > -1) {
        url = lib.Substring(0, slash);
        lib = lib.Substring(slash + 1);
      }
      if (file.StartsWith(lib + "/", StringComparison.OrdinalIgnoreCase)) file = file.Substring(lib.Length + 1);
      return new StringTriple(url, lib, file);
    }

    /// <summary>A date and time value as SharePoint stores it: ISO 8601 UTC.</summary>
    public static string y(string value) {
      return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
        .ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// FormatValue: a value formatted the way SharePoint stores the named type (DateTime ISO UTC,
    /// Boolean 1/0, Number invariant), XML-encoded.
    /// </summary>
    public static string o(string value, string format) {
      if (value == null) return "";
      string text = value;
      if (string.Equals(format, "DateTime", StringComparison.OrdinalIgnoreCase)) text = y(value);
      else if (string.Equals(format, "Boolean", StringComparison.OrdinalIgnoreCase)) text = AttributeMatcher.ToBoolean(value, false) ? "1" : "0";
      else if (string.Equals(format, "Number", StringComparison.OrdinalIgnoreCase))
        text = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
      return System.Security.SecurityElement.Escape(text);
    }

    /// <summary>A list's ServerTemplate id as SharePoint's template name (100 GenericList); an unknown id unchanged.</summary>
    public static string T(string serverTemplate) { return SharePointActions.ListTemplates.NameOf(serverTemplate); }

    /// <summary>TranslateTemplateValue: "Generic List" and "genericlist" both name GenericList.</summary>
    public static string o(string value) { return value == null ? null : value.Replace(" ", ""); }

    /// <summary>TranslateColumnType: a SQL column type as SharePoint's field type; a name SharePoint knows passes.</summary>
    public static string h(string type) {
      switch ((type ?? "").ToLowerInvariant()) {
        case "varchar": case "nvarchar": case "char": case "string": case "text": return "Text";
        case "ntext": case "longvarchar": case "memo": case "note": return "Note";
        case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "long": return "Integer";
        case "decimal": case "double": case "float": case "real": case "numeric": case "number": return "Number";
        case "bit": case "bool": case "boolean": return "Boolean";
        case "date": case "datetime": case "timestamp": case "time": return "DateTime";
        case "money": case "currency": return "Currency";
        default: return type;
      }
    }
  }
}
