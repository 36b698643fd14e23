using System;
using System.Collections.Generic;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Supplies schema (.rsd) texts by name in place of the schema files in Location.
	/// </summary>
	public interface ISchemaDefinition {
		List<String> ListSchemas();
		String GetSchema(String schemaName);
	}
}
