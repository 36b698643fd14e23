namespace SharePointConnector
{
	/// <summary>Marks an operation whose reply carries credentials (tokens): its traffic is not logged in full.</summary>
	internal interface IAuthOperation
	{
	}
}
