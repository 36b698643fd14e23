using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// The language messages are given in (set once per process) and the formatting of messages
  /// through a translation table (also called ErrorFactory by some callers). F (LocalizedLanguage)
  /// is the language the tables translate into.
  /// </summary>
  internal static class ResourceHelper {
    public const string F = "ja";
    public const string DefaultLanguage = F;
    public const string LocalizedLanguage = F;
    private static string language = "en";

    public static void SetLanguage(string value) { language = value ?? "en"; }
    public static string GetLanguage() { return language; }

    /// <summary>The message in the current language, with its {n} placeholders filled.</summary>
    public static string D(ResourceBase resources, string message, params object[] args) {
      string text = resources == null ? message : resources.Localize(language, message);
      return args == null || args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
    }
    /// <summary>An error with a code and the message in the current language.</summary>
    public static ParseException D(ResourceBase resources, string code, string message, object[] args) {
      return new ParseException(code, D(resources, message, args));
    }
    /// <summary>The same, wrapping the exception that caused it.</summary>
    public static ParseException D(ResourceBase resources, string code, string message, Exception cause, object[] args) {
      return new ParseException(code, D(resources, message, args), cause);
    }
    /// <summary>An error of a table of ErrorBase: a ConnectorException.</summary>
    public static ConnectorException D(ErrorBase resources, string code, string message, params object[] args) {
      return new ConnectorException(code, D((ResourceBase)resources, message, args), (System.Exception)null);
    }
    public static ConnectorException CreateException(ErrorBase resources, string code, string message, params object[] args) {
      return D(resources, code, message, args);
    }
    public static ConnectorException CreateException(ErrorBase resources, string code, string message, Exception inner, params object[] args) {
      return new ConnectorException(code, D((ResourceBase)resources, message, args), inner);
    }
    public static ParseException CreateException(ResourceBase resources, string code, string message, object[] args) {
      return D(resources, code, message, args);
    }
    public static ParseException CreateException(ResourceBase resources, string code, string message, Exception inner, object[] args) {
      return new ParseException(code, D(resources, message, args), inner);
    }
    public static ParseException CreateError(ResourceBase resources, string code, string message, object[] args) {
      return D(resources, code, message, args);
    }
  }
}
