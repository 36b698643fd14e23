/*
 * Applies metadata template values to a Box file. It reads the Files column list with custom
 * fields switched on, then breaks Templatevalues on ; into pairs and each pair on = into key and
 * value. Each value is typed by the matching column and added to a JSON body. The body is sent to
 * the file's metadata URL with a Bearer value from accesstoken and an optional As-User header.
 * Success is then reported as one record.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class SetBoxMetadataAction : ICommand
  {
    public void Execute(ConnectionContext context)
    {
        JsonNodeBuilder input = context.RI();
        ConnectionContext2 connection = (ConnectionContext2) context.zR("connection");
        ColumnInfoList columns;
        // The property is cleared in finally, so the connection is left without it even if the
        // column lookup throws.
        try
        {
          connection.SetConnectionProperty("__IncludeCustomFields", "True");
          columns = DataTypeConverter.m((IDataConnection) connection, "Files");
        }
        finally
        {
          connection.SetConnectionProperty("__IncludeCustomFields", "");
        }
        string scope = input.jlu("Scope");
        string templateKey = input.jlu("TemplateKey");
        string url = "https://api.box.com/2.0/files/" + input.jlu("FileId") + "/metadata/" + scope + "/" + templateKey;

        JsonBodyBuilder body = new JsonBodyBuilder();
        if (!AttributeMatcher.DT(input.jlu("Templatevalues")))
        {
          foreach (string pair in AttributeMatcher.NZ(input.jlu("Templatevalues"), ";"))
          {
            string[] parts = AttributeMatcher.NZ(pair, "=");
            string key = parts[0];
            string value = parts[1];
            // Example: scope enterprise, template contract and key Amount look up column
            // enterprise_contract_amount.
            string columnName = (scope + "_" + templateKey + "_" + key).ToLower();
            int dataType = columns.o(columnName);
            // Type 5 values are reparsed as date-times. A result of -99 uses writer imn; other
            // types go through DataTypeConverter.dJ.
            if (dataType == 5)
              value = DateTimeValue2.D(value, false, true).ToString();
            body.h("/json/" + key, value, dataType == -99 ? JsonValueWriters<JsonConstants>.imn : DataTypeConverter.dJ(dataType, JsonValueWriters<JsonConstants>.imo));
          }
        }
        HttpRequest request = new HttpRequest(input, DataTypeConverter.oL(context));
        request.s("Bearer " + input.jlu("accesstoken"));
        request.Kp("application/json");
        request.f("*/*");
        request.K("Expect", "100-Continue");
        request.K("Proxy-Connection", "Keep-Alive");
        string asUserId = context.zH("AsUserId");
        if (!AttributeMatcher.DT(asUserId))
          request.K("As-User", asUserId);
        request.mi(url);
        HttpClient client = new HttpClient();
        HttpCall call = new HttpCall(request);
        call.f(client);
        // When DT reports the body text as empty, {} is sent instead.
        call.n(AttributeMatcher.DT(body.ToString()) ? "{}" : body.ToString());
        try
        {
          call.K();
        }
        finally
        {
          // Runs in finally, so it happens whether or not call.K() throws.
          call.o();
        }
        context.cO("Success", "True");
        context.RF();
    }

    public string GetDefaultValue() => "";
  }
}
