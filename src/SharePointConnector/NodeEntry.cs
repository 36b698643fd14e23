namespace SharePointConnector
{
	/// <summary>
	/// One occurrence of an element inside a buffered row (see ElementNode): its full path D(),
	/// local name y(), text T() (also as the one-item list f()), child entries Z() and attributes
	/// (names h(), values J()).
	/// </summary>
	internal class NodeEntry
	{
		private readonly string path;
		private readonly string name;
		private string value;
		private readonly ItemList<string> values = new ItemList<string>();
		private readonly ItemList<NodeEntry> children = new ItemList<NodeEntry>();
		private readonly ItemList<string> attributeNames = new ItemList<string>();
		private readonly ItemList<string> attributeValues = new ItemList<string>();

		public NodeEntry(string path, string name)
		{
			this.path = path;
			this.name = name;
		}

		public string D()
		{
			return path;
		}

		public string y()
		{
			return name;
		}

		public string T()
		{
			return value;
		}

		public ItemList<string> f()
		{
			return values;
		}

		public bool U()
		{
			return children.GetCount() > 0;
		}

		public ItemList<NodeEntry> Z()
		{
			return children;
		}

		public bool K()
		{
			return attributeNames.GetCount() > 0;
		}

		public ItemList<string> h()
		{
			return attributeNames;
		}

		public ItemList<string> J()
		{
			return attributeValues;
		}

		internal void SetValue(string text)
		{
			value = text;
			values.Clear();
			values.Add(text);
		}

		internal void AddAttribute(string attributeName, string attributeValue)
		{
			attributeNames.Add(attributeName);
			attributeValues.Add(attributeValue);
		}
	}
}
