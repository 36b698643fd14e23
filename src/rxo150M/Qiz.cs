/*
 * Like QUe, except h hands um a new QiV; o yields null.
 */
namespace rxo150M
{
	internal class Qiz : Ui
	{
		internal static char[] s;
		public string o()
		{
			string a = null;
			return a;
		}
		public void h(Hm a)
		{
			((Hc)((object)a)).um(new QiV(), a.vN());
		}
	}
}
