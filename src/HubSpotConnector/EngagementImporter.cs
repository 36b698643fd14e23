/*
 * Builds a JSON payload for one engagement from connection settings, posts it to the engagements
 * endpoint and writes one output row per response record. Execute fills a PayloadBuilder with the
 * common engagement and association fields, then adds the metadata fields for the chosen type.
 * AddValue converts each setting into the right JSON kind at its path. The request runs through
 * HubSpotPagedExecutor with this object as the consumer, so HandleResponse is called back for each
 * record found under /json/engagement.
 */
using System;

namespace HubSpotConnector
{
	internal class EngagementImporter: ConnectorBase, ConnectorBase2, IPageConsumer
	{
		
		public void Execute(IConnectionSettings settings)
		{
			PayloadBuilder json = new PayloadBuilder();
			string type = settings.GetProperty("engagementtype");
			// An unset type falls back to NOTE, so the body always carries a type and the NOTE
			// metadata branch below is taken.
			if (StringUtil.IsNullOrEmpty(type)) {
				type = "NOTE";
			}
			json.Set("/json/engagement/type", type, ParamSource<ValueKind>.StringValue);
			this.AddValue(json, "/json/engagement/active", settings.GetProperty("engagementisactive"), "boolean");
			this.AddValue(json, "/json/engagement/timestamp", settings.GetProperty("engagementtime"), "datetime");
			this.AddValue(json, "/json/associations/contactIds", settings.GetProperty("associatedcontacts"), "array");
			this.AddValue(json, "/json/associations/companyIds", settings.GetProperty("associatedcompanies"), "array");
			this.AddValue(json, "/json/associations/dealIds", settings.GetProperty("associateddeals"), "array");
			this.AddValue(json, "/json/associations/ownerIds", settings.GetProperty("associatedowners"), "array");
			// These comparisons are case-sensitive. A type that matches none of the four names,
			// such as lowercase note, is still sent but gets no metadata fields.
			if (type.Equals("NOTE")) {
				this.AddValue(json, "/json/metadata/body", settings.GetProperty("notebody"), "string");
			} else if (type.Equals("EMAIL")) {
				this.AddValue(json, "/json/metadata/from/email", settings.GetProperty("fromemail"), "string");
				this.AddValue(json, "/json/metadata/from/firstName", settings.GetProperty("fromfirstname"), "string");
				this.AddValue(json, "/json/metadata/from/lastName", settings.GetProperty("fromlastname"), "string");
				this.AddValue(json, "/json/metadata/to", settings.GetProperty("toemail"), "emailarray");
				this.AddValue(json, "/json/metadata/cc", settings.GetProperty("emailcc"), "emailarray");
				this.AddValue(json, "/json/metadata/bcc", settings.GetProperty("emailbcc"), "emailarray");
				this.AddValue(json, "/json/metadata/subject", settings.GetProperty("emailsubject"), "string");
				this.AddValue(json, "/json/metadata/html", settings.GetProperty(""), "string");
				this.AddValue(json, "/json/metadata/text", settings.GetProperty("emailtext"), "string");
			} else if (type.Equals("TASK")) {
				this.AddValue(json, "/json/metadata/body", settings.GetProperty("taskbody"), "string");
				this.AddValue(json, "/json/metadata/status", settings.GetProperty("taskstatus"), "string");
				this.AddValue(json, "/json/metadata/forObjectType", settings.GetProperty("taskforobjecttype"), "string");
			} else if (type.Equals("MEETING")) {
				this.AddValue(json, "/json/metadata/body", settings.GetProperty("meetingbody"), "string");
				this.AddValue(json, "/json/metadata/startTime", settings.GetProperty("meetingstarttime"), "datetime");
				this.AddValue(json, "/json/metadata/endTime", settings.GetProperty("meetingendtime"), "datetime");
				this.AddValue(json, "/json/metadata/title", settings.GetProperty("meetingtitle"), "string");
			}
			string body = json.ToString();
			Parameters.SetValue("postdata", body);
			Parameters.SetValue("url", EndpointCatalog.GetUrl(EndpointCatalog.EndpointKind.Engagements));
			Parameters.SetValue("requesttype", "POST");
			Parameters.SetValue("repeatelement", "/json/engagement");
			settings.ExecuteRequest(new HubSpotPagedExecutor(), Parameters, this);
		}
		
		public string GetDescription()
		{
			string description = "";
			return description;
		}
		
		/// <summary>
		/// Writes one setting into the payload, converting it by valueType. An empty or null value
		/// writes nothing, so an unset setting leaves no key in the JSON, and an unknown valueType
		/// is ignored.
		/// </summary>
		private void AddValue(PayloadBuilder json, string path, string value, string valueType)
		{
			if (StringUtil.IsNullOrEmpty(value)) {
				return;
			}
			if (valueType.Equals("boolean")) {
				// The value is parsed with ParseBool and written as a literal true or false
				// boolean.
				json.Set(path, StringUtil.ParseBool(value, true) ? "true" : "false", ParamSource<ValueKind>.BooleanValue);
			} else if (valueType.Equals("datetime")) {
				json.Set(path, (DateTimeParser.Parse(value, false, true).ToEpochSeconds() * 1000L).ToString(), ParamSource<ValueKind>.NumberValue);
			} else if (valueType.Equals("string")) {
				json.Set(path, value, ParamSource<ValueKind>.StringValue);
			} else if (valueType.Equals("array")) {
				string[] items = StringUtil.SplitList(value, true);
				for (int i = 0; i < items.Length; i++) {
					json.Set(path + "[" + i + "]", items[i], ParamSource<ValueKind>.NumberValue);
				}
			} else if (valueType.Equals("emailarray")) {
				string[] items = StringUtil.SplitList(value, true);
				for (int i = 0; i < items.Length; i++) {
					json.Set(path + "[" + i + "]/email", items[i], ParamSource<ValueKind>.StringValue);
				}
			}
		}
		
		public void HandleResponse(IResponse record)
		{
			// Marks the current output row successful and fills it with the response's id and
			// message before writing it.
			this.Context.GetRow().SetSuccess(true);
			this.Context.GetRow().SetId(record.GetId());
			this.Context.GetRow().SetMessage(record.GetMessage());
			this.Context.WriteRow();
		}
	}

}
