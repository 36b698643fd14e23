using System;

namespace SharePointConnector {
  /// <summary>
  /// Date and type constants: BaseTicks (jqu) is the tick count of 1 Jan 1900, the date a time
  /// value is put on; the type names are those the column metadata carries.
  /// </summary>
  internal static class TicksOffset {
    public static readonly long BaseTicks = new DateTime(1900, 1, 1).Ticks;
    public static readonly long jqu = BaseTicks;

    /// <summary>The name of a data type code (the codes of the SQL engine's data types).</summary>
    public static string GetTypeName(int dataType) {
      switch (dataType) {
        case 7: case 8: case 10: case 11: case 12: case 15: return "double";
        case 3: return "bool";
        case 5: case 6: case 17: return "datetime";
        default: return "string";
      }
    }
    /// <summary>The data type code of a type name (as GetTypeName gives it; any other name is a string, VARCHAR 16).</summary>
    public static int GetDataType(string typeName) {
      switch (typeName) {
        case "double": return 8;
        case "bool": return 3;
        case "datetime": return 6;
        default: return 16;
      }
    }
  }
}
