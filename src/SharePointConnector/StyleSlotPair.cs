/*
 * Pairs two TextNode slots, Primary and Secondary, each with a separately held name. Reset nulls
 * both names and clears both nodes, so the instance can be reused.
 */
namespace SharePointConnector
{
	internal sealed class StyleSlotPair
	{
		private string primaryName;

		private string secondaryName;

		public TextNode Primary = new TextNode();

		public TextNode Secondary = new TextNode();

		public void SetPrimaryName(string name)
		{
			primaryName = name;
		}

		public void SetSecondaryName(string name)
		{
			secondaryName = name;
		}

		public string GetPrimaryName()
		{
			return primaryName;
		}

		public string GetSecondaryName()
		{
			return secondaryName;
		}

		public void Reset()
		{
			SetSecondaryName(null);
			SetPrimaryName(null);
			Primary.Clear();
			this.Secondary.Clear();
		}
	}
}
