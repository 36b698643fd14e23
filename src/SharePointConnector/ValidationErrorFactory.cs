/*
 * Builds ParseException errors through ResourceHelper using one instance that only this class can
 * construct. Localize returns the message unchanged unless the code equals ResourceHelper.F and a
 * non-empty entry is stored for that message.
 */
using System;
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class ValidationErrorFactory : ResourceBase
  {
    private ValueMap<string, string> messages;

    private ValidationErrorFactory()
    {
      this.messages = new ValueMap<string, string>();
      this.messages.MI("Column {0} is required", "");
      this.messages.MI("Operator {0} not supported", "");
    }

    public static ParseException CreateError(string code, string message, params object[] args) => ResourceHelper.D(ValidationErrorFactory.Instance, code, message, args);

    public string Localize(string code, string message)
    {
      string result = message;
      if (code.Equals(ResourceHelper.F))
      {
        string localized = this.messages.D(message);
        if (!AttributeMatcher.IsNullOrEmpty(localized))
          result = localized;
      }
      return result;
    }

    /// <summary>
    /// The shared instance passed by CreateError, which RegionEndpointResolver and
    /// RestRequestHandler call.
    /// </summary>
    public static ValidationErrorFactory Instance = new ValidationErrorFactory();
  }
}
