using System;
using System.Collections.Generic;
using System.Globalization;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The SQL engine options the provider sets (ProviderSetup) and the connection reads back.
  /// </summary>
  internal class DbOptionBuilder {
    private readonly Dictionary<DbOptions, object> options = new Dictionary<DbOptions, object>();

    /// <summary>The builder made last (ProviderSetup makes the provider's one); null before setup.</summary>
    public static DbOptionBuilder Current { get; private set; }

    public DbOptionBuilder() { Current = this; }

    public void Config(DbOptions option, object value) { options[option] = value; }
    public object GetConfig(DbOptions option) { object v; return options.TryGetValue(option, out v) ? v : null; }
    public bool GetConfigAsBoolean(DbOptions option) {
      object v = GetConfig(option);
      return v is bool ? (bool)v : AttributeMatcher.ToBoolean(Convert.ToString(v, CultureInfo.InvariantCulture), false);
    }
    /// <summary>The option as text, or def when it is not set.</summary>
    public string GetConfigAsString(DbOptions option, string def) { return GetConfig(option) == null ? def : GetConfigAsString(option); }
    public string GetConfigAsString(DbOptions option) {
      object v = GetConfig(option);
      return v is string[] ? string.Join(",", (string[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
  }
}
