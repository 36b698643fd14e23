using System;

namespace App.Licensing
{
	/// <summary>
	/// Fixed facts about the JSON provider, by name.
	/// </summary>
	internal static class ProductInfo
	{
		/// <summary>
		/// The provider type a connection's session is built for.
		/// </summary>
		public const string ProviderType = "JSON";

		/// <summary>
		/// The type of the shared session commands use before their connection is open.
		/// </summary>
		public const string NativeJSON = "NativeJSON";

		public const string PublicLocation = "JSON";

		public static string GetValue(string name) {
			switch ((name ?? "").ToLowerInvariant()) {
				case "product": return "CData ADO.NET Provider for JSON 2022";
				case "version": return "22.0.8257.0";
				case "datasource": return "JSON";
				case "nodeid": return LicenseCodec.GetNodeId();
				case "helpurl": return "http://www.cdata.example/help/DJR/ado";
				case "sku": return "DJRHA";
				case "location": return "%APPDATA%\\CData\\JSON Data Provider\\Schema";
				case "environment": return "ado";
				case "appcfg": return "";
				case "marketingcategory": return "File";
				case "realdb": return "false";
				case "datasyncversion": return "22.0.8257.0";
				case "datasynccategory": return "File";
				case "license": return "No licence installed";
			}
			return null;
		}
	}
}
