/*
 * Produces ParseException errors through ResourceHelper with one shared Instance, and rejects
 * queries on tables listed with fixed requirement messages. Localize returns the message unchanged
 * unless the code equals ResourceHelper.F and a non-empty entry is stored for that message.
 */
using System;
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class SearchErrorFactory : ResourceBase
  {
    private ValueMap<string, string> messages;

    protected internal SearchErrorFactory()
    {
      this.messages = new ValueMap<string, string>();
      this.messages.MI("Column {0} is required", "");
      this.messages.MI("Operator {0} not supported", "");
      this.messages.MI("The query field is not specified. When selecting files/folders without an Id, a query or a name to search by is required.", "");
      this.messages.MI("When specifying the {0} you should also specify a search term.", "");
    }

    /// <summary>
    /// Any listed table throws, whatever criteria the caller has; unlisted tables return without
    /// error. A null table throws NullReferenceException at ToLower.
    /// </summary>
    public static void ValidateTableQuery(string table)
    {
      ValueMap<string, string> requirements = new ValueMap<string, string>();
      requirements.MI("tasks", "To query this table you have to specify a primary key or an itemId.");
      requirements.MI("tasks2", "To update a task you have to provide a message.");
      requirements.MI("comments", "To query this table you have to specify a primary key or a fileId.");
      requirements.MI("files", "To query this table you have to specify a primary key or a folderId.");
      requirements.MI("taskassignments", "To query this table you have to specify a primary key or a taskId.");
      requirements.MI("memberships", "To query this table you have to specify a primary key, userId or groupId.");
      requirements.MI("collaborations", "When querying this table you have to specify an ID, FolderId or a GroupId.");
      requirements.MI("shareditems", "When querying this table you have to specify a sharedlink.");
      requirements.MI("trasheditems", "When querying this table with an ID you also have to specify the item type.");
      requirements.MI("fileversions", "To query this table you have to specify a file Id.");
      // The name is lower-cased first, so Files and FILES both throw with the folderId requirement
      // text under code 400.
      if (requirements.D(table.ToLower()) != null)
        throw new ParseException("400", requirements.D(table.ToLower()));
    }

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

    public static ParseException CreateError(string code, string message, params object[] args) => ResourceHelper.D(SearchErrorFactory.Instance, code, message, args);

    public static ParseException CreateErrorWithCause(Exception cause, string code, string message, params object[] args) => ResourceHelper.D(SearchErrorFactory.Instance, code, message, cause, args);

    /// <summary>
    /// The single shared instance that CreateError and CreateErrorWithCause pass to
    /// ResourceHelper.D.
    /// </summary>
    public static SearchErrorFactory Instance = new SearchErrorFactory();
  }
}
