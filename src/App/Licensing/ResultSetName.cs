namespace App.Licensing
{
	internal static class ResultSetName
	{
		/// <summary>
		/// The name of a result set whose statement has no alias of its own.
		/// </summary>
		public const string Default = "Table";
	}
}
