/*
 * Base for parsed shell commands; it holds the list s of segments that came before the command,
 * and W returns that list.
 */
namespace dgp220t
{
	internal abstract class UxV
	{
		protected internal ItemList<string> s;

		protected internal UxV(ItemList<string> segs)
		{
			s = segs;
		}

		public ItemList<string> W()
		{
			ItemList<string> bRet = s;
			return bRet;
		}
	}

}
