namespace dgp220t
{
	/// <summary>
	/// Default sizes of the SQL data types.
	/// </summary>
	internal static class DataTypeSizes
	{
		/// <summary>
		/// Display size of a type: digits for numbers, characters for text and dates.
		/// </summary>
		public static int DisplaySize(int dataType)
		{
			switch (dataType)
			{
			case 3: return 1;
			case 10: return 5;
			case 11: return 10;
			case 12: return 19;
			case 7: return 38;
			case 8:
			case 15: return 15;
			case 5: return 10;
			case 6: return 23;
			case 17: return 12;
			default: return 2000;
			}
		}
	}
}
