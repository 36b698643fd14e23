namespace SharePointConnector
{
	/// <summary>A remote object that does not exist; HttpCallHandler passes it on unchanged.</summary>
	internal class ItemNotFoundException : System.Exception
	{
		public ItemNotFoundException(string message) : base(message)
		{
		}
	}
}
