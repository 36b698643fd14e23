/*
 * Paging transform that records the key attribute of the rows it applies to. After the request, it
 * rewrites the "url" setting so the next page starts after that key.
 */
using System;
namespace rxo220k
{
	internal class Imz : ImE
	{
		private string lastKey;

		private string keyAttribute;

		private string urlParameter;

		private int pageSize;

		private int rowCount;

		private static string pageSizeProperty = "transform:pageSize";

		internal bool e = true;

		public override void Us(IDn propertybag)
		{
			keyAttribute = WnC.Es(propertybag.nO("KeyAttr"), "Id");
			urlParameter = propertybag.nO("UrlParam");
			rowCount = 0;
			pageSize = WnC.EC(propertybag.nO(pageSizeProperty), -1);
			e = !WnC.Ef(propertybag.nO("isSingleRow"), false);
		}

		/// <summary>
		/// With pageSize 100, rows 1 to 99 set e false and row 100 onward sets it true; with
		/// pageSize -1 every row sets it true.
		/// </summary>
		public override void Uk(IDt currentItem)
		{
			e = ++rowCount >= pageSize;
		}

		public override void UA(IDt currentItem)
		{
			lastKey = currentItem.nk(keyAttribute);
		}

		/// <summary>
		/// An existing "&amp;param=" found past index 0 is kept and everything after it is replaced
		/// by the key. For example, "q?a=1&amp;after=5&amp;b=2" with key 9 becomes
		/// "q?a=1&amp;after=9"; otherwise "&amp;after=9" is appended.
		/// </summary>
		public override void UR(IDn propertybag)
		{
			string text = propertybag.nO("url");
			if (!WnC.mU(lastKey))
			{
				string text2 = "&" + urlParameter + "=";
				int num = text.IndexOf(text2);
				string b = "";
				b = ((num <= 0) ? (text + text2 + lastKey) : (text.Substring(0, num + text2.Length) + lastKey));
				((Wzy)propertybag.nj("pageprovider")).vR(b);
			}
		}

		public override bool UG()
		{
			return e;
		}
	}
}
