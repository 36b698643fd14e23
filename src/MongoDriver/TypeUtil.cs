namespace MongoDriver
{
	/// <summary>
	/// Names of the SQL data types in schema files.
	/// </summary>
	internal static class TypeUtil
	{
		public static string DataTypeToCString(int dataType)
		{
			switch (dataType)
			{
			case 1: return "binary";
			case 3: return "bool";
			case 5: return "date";
			case 6: return "datetime";
			case 7: return "decimal";
			case 8:
			case 15: return "double";
			case 10:
			case 11: return "int";
			case 12: return "long";
			case 17: return "time";
			default: return "string";
			}
		}
	}
}
