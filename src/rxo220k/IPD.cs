/*
 * Runs an OAuth token request from bag settings and writes the resulting tokens back into the bag.
 * The optional scope is copied in and the Ij hook runs before JKn.g; an AuthMode matching "WEB"
 * selects mode 0 and anything else selects 1. After success the N hook writes the access token,
 * refresh token and ExpiresIn.
 */
using System;
namespace rxo220k
{
	internal class IPD : IXl
	{
		protected internal string q;

		protected internal JKm k;

		public void FI(IDn propertybag)
		{
			k = JKm.iH(propertybag);
			if (!WnC.mU(propertybag.nO("scope")))
			{
				k.kf().M("scope", propertybag.nO("scope"));
			}
			q = propertybag.nO("AuthMode");
			Ij(propertybag, k);
			try
			{
				if (!WnC.mU(q) && WnC.Ep(q, "WEB"))
				{
					JKn.g(k, propertybag, true, 0);
				}
				else
				{
					JKn.g(k, propertybag, true, 1);
				}
			}
			catch (IDH ex)
			{
				string descriptionParameterName = WnC.Es(propertybag.nO("errorDescriptionParameterName"), "error");
				string text = (string)k.kw().J("error");
				if (!WnC.mU(text) && WnC.mU(k.p()))
				{
					string text2 = WnC.NF(text);
					string text3 = (string)k.kw().J(descriptionParameterName);
					if (!WnC.mU(text3))
					{
						text2 = text2 + " : " + WnC.NF(text3);
					}
					throw IPC.c("500", text2);
				}
				if (ex.y().Equals("Timeout. Please try again."))
				{
					throw IPC.c("500", "Request timed out. Either there is a server issue, or you've entered wrong credentials or wrong callback url.");
				}
				throw ex;
			}
			N(propertybag, k);
		}

		public virtual void Ij(IDn propertybag, JKm oauthutilities)
		{
		}

		public virtual void N(IDn propertybag, JKm oauthutilities)
		{
			propertybag.CO("OAuthAccessToken", oauthutilities.a());
			propertybag.CO("OAuthRefreshToken", oauthutilities.Ug());
			propertybag.CO("ExpiresIn", "" + oauthutilities.UZ());
			propertybag.ns();
		}

		public string FY()
		{
			return "";
		}
	}
}
