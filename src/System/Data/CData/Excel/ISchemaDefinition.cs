using System;
using System.Collections.Generic;

namespace System.Data.CData.Excel {
  /// <summary>
  /// Supplies schema files by name, for ExcelConnection.SetSchemaDefinition.
  /// </summary>
  public interface ISchemaDefinition {
    List<String> ListSchemas();
    String GetSchema(String schemaName);
  }
}
