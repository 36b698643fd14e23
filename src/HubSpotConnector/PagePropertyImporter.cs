/*
 * Uploads one page of integrator objects to a HubSpot import-pages endpoint and then closes the
 * import. Execute opens a connection for reading aggregates, sends the page and then sends the end
 * request. The order matters because BuildPageBody sets itemCount, which the end body reports.
 * Both URLs are built from the import start time in epoch milliseconds, the object type, and
 * either the page number or end.
 */
using System;

namespace HubSpotConnector
{
	internal class PagePropertyImporter: ConnectorBase, ConnectorBase2, IPageConsumer
	{
		
		private HubSpotConnection pageConnection;
		
		/// <summary>
		/// Starts with the opening bracket. Objects are appended with trailing commas, and the last
		/// comma is later replaced by the closing bracket.
		/// </summary>
		private UrlBuilder payload = new UrlBuilder("[");
		
		private int itemCount = 0;
		public PagePropertyImporter()
		{
		}
		
		public void Execute(IConnectionSettings settings)
		{
			base.Initialize();
			this.pageConnection = Connection.CreateConnection();
			this.SendPage();
			this.EndImport();
		}
		
		private void EndImport()
		{
			Parameters.SetValue("requestType", "PUT");
			Url = "https://api.hubapi.com/import-pages/"
				+ DateTimeParser.Parse(Context.GetProperty("importstartedat"), true, true).ToEpochMilliseconds()
				+ "/" + Context.GetProperty("objecttype")
				+ "/end";
			Parameters.SetValue("url", Url);
			// Reports the page number property as the page count, so page 3 with 20 objects gives
			// {"pageCount":3,"itemCount":20}.
			string body = "{\"pageCount\":" + Context.GetProperty("pagenumber") + ",\"itemCount\":" + this.itemCount + "}";
			Parameters.SetValue("postdata", body);
			Context.ExecuteRequest(new HubSpotPagedExecutor(), Parameters, this);
		}
		
		private void SendPage()
		{
			Parameters.SetValue("requestType", "PUT");
			Url = "https://api.hubapi.com/import-pages/"
				+ DateTimeParser.Parse(Context.GetProperty("importstartedat"), true, true).ToEpochMilliseconds()
				+ "/" + Context.GetProperty("objecttype")
				+ "/" + Context.GetProperty("pagenumber");
			Parameters.SetValue("url", Url);
			Parameters.SetValue("postdata", BuildPageBody());
			Context.ExecuteRequest(new HubSpotPagedExecutor(), Parameters, this);
		}
		
		private string BuildPageBody()
		{
			string body;
			try {
				// Each aggregate row is one object. Its integratorobjectid is written directly,
				// and its nested aggregate of key/value rows becomes entries under
				// propertyNameToValues.
				IResponse[] objects = PropertyReader.ReadRows(this.pageConnection, Context.GetProperty("PropertyAggregate"), "", "", false, true);
				this.itemCount = objects.Length;
				foreach (IResponse item in objects) {
					string objectId = item.GetValue("integratorobjectid");
					IResponse[] properties = PropertyReader.ReadRows(this.pageConnection, item.GetValue("propertyaggregate"), "", "", false, true);
					LookupTable<string, string> values = new LookupTable<string, string>();
					foreach (IResponse property in properties) {
						values.Put(property.GetValue("key"), property.GetValue("value"));
					}
					PayloadBuilder json = new PayloadBuilder();
					json.Set("/json/integratorObjectId", objectId, ParamSource<ValueKind>.StringValue);
					IKeyEnumerator keys = values.Keys();
					while (keys.HasMoreElements()) {
						string key = (string) keys.NextElement();
						json.Set("/json/propertyNameToValues/" + key, values.Get(key), ParamSource<ValueKind>.StringValue);
					}
					payload.Append(json.ToString()).Append(",");
				}
				// With no objects there is no comma, so the body becomes [].
				int lastComma = payload.LastIndexOf(",");
				if (lastComma == -1) {
					payload.Append("]");
				} else {
					payload.Replace(lastComma, lastComma + 1, "]");
				}
				body = payload.ToString();
			} catch (Exception ex) {
				throw new ConnectorException2(ex);
			}
			return body;
		}
		
		/// <summary>
		/// Responses are ignored, and nothing is written back per record.
		/// </summary>
		public void HandleResponse(IResponse record)
		{
		}
		
		public string GetDescription()
		{
			string description = null;
			return description;
		}
	}

}
