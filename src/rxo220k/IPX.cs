/*
 * Builds an OAuth authorization URL from bag settings instead of requesting tokens. The optional
 * scope is copied in, the IW hook runs, JKn.J builds the URL, and the y hook writes it to "url"
 * and calls ns.
 */
namespace rxo220k
{
	internal class IPX : IXl
	{
		public string FY()
		{
			return "";
		}

		public void FI(IDn propertybag)
		{
			JKm oauthUtils = JKm.iH(propertybag);
			if (!WnC.mU(propertybag.nO("scope")))
			{
				oauthUtils.kf().M("scope", propertybag.nO("scope"));
			}
			IW(propertybag, oauthUtils);
			string url = JKn.J(oauthUtils, propertybag, true);
			y(propertybag, url);
		}

		public virtual void IW(IDn propertybag, JKm oauthutilities)
		{
		}

		public virtual void y(IDn propertybag, string url)
		{
			propertybag.CO("url", url);
			propertybag.ns();
		}
	}
}
