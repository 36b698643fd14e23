namespace SharePointConnector
{
	/// <summary>An observer that the response mapper hands each part of the reply to.</summary>
	internal interface ResponseChunk
	{
	}
}
