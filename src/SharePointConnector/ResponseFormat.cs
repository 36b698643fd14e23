namespace SharePointConnector
{
	/// <summary>How a REST operation's reply is read (RequestSettings.GetResponseType).</summary>
	internal enum ResponseFormat
	{
		Raw,
		Element,
		RecordSet,
		Record,
		NestedRecord,
		Subtree,
		XmlElement,
		XmlWriter,
		XmlBuffered,
		XmlSimple,
		XmlStreamed,
		Json,
		Csv,
		File
	}
}
