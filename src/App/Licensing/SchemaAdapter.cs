/*
 * Exposes an optional JSON schema definition through ISchemaSource, so callers can list schema
 * names and then fetch one schema's text by name.
 */
using System.Data.Common;

namespace App.Licensing {
	internal class SchemaAdapter : ISchemaSource {

		private System.Data.CData.JSON.ISchemaDefinition schemaDefinition;

		public SchemaAdapter(System.Data.CData.JSON.ISchemaDefinition definition) {
			schemaDefinition = definition;
		}

		public ObjectList<string> GetSchemaList() {
			// A null definition is allowed: listing then yields an empty list and fetching text
			// yields null.
			if (schemaDefinition == null) {
				return new ObjectList<string>();
			} else {
				ObjectList<string> names = new ObjectList<string>();
				names.AddRange(schemaDefinition.ListSchemas());
				return names;
			}
		}

		public string GetSchemaText(string schemaName) {
			if (schemaDefinition == null) {
				return null;
			} else {
				return schemaDefinition.GetSchema(schemaName);
			}
		}
	}
}
