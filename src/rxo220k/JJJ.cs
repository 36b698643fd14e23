/*
 * Performs one configured HTTP request per storage call. zW sends the method from the 'method'
 * setting to the node path, and zL sends DELETE and reports its result. zh returns a single
 * streamed-table node without contacting the server. SendRequest builds the query or body from the
 * data, customurlparams and paramname/paramvalue settings, and signs it with OAuth or access keys.
 * It keeps the request so PmC and UL can reach it. Copy, move and upload throw.
 */
using System;

namespace rxo220k
{
	internal class JJJ : JJQ, WzU
	{
		/// <summary>
		/// Set by SendRequest. zL reads its result after the call, and PmC and UL act on it.
		/// </summary>
		private WQv request;
		private readonly JKI storageContext;
		private readonly JKR writer;
		public JJJ(JKI context, JKR writer)
		{
			storageContext = context;
			this.writer = writer;
		}
		public void zW(JJz node)
		{
			this.SendRequest(this.storageContext.K("method", "GET").ToUpper(), node.g());
		}
		public JJy zh(JJz node)
		{
			JJy result = JKW.J(this.storageContext);
			result.Add(new JJz(this.storageContext.M(), IUI.J(node.g()), "streamedtable", true));
			return result;
		}
		public bool zL(JJz node)
		{
			try
			{
				this.SendRequest("DELETE", node.g());
				return JKW.B(this.request.t());
			}
			catch (Exception e)
			{
				JKW.p(storageContext.J(), e);
			}
			return false;
		}
		public void PmC()
		{
			if (writer != null)
			{
				writer.t();
			}
			if (request != null)
			{
				request.l();
			}
		}
		public void hU(JJz a, JJz b)
		{
			throw new WSG("The 'COPY' operation is not supported for this storage.");
		}
		public void hv(JJz a, JJz b)
		{
			throw new WSG("The 'MOVE' operation is not supported for this storage.");
		}
		public void hD(JJz a, JWl b)
		{
			throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
		}
		public void UL()
		{
			if (writer != null)
			{
				writer.w();
			}
			if (request != null)
			{
				request.S();
			}
		}
		public static JJv[] i()
		{
			return new JJv[]
			{
				JJv.w,
				JJv.S
			};
		}
		/// <summary>
		/// Returns true at the first matching setting. SendRequest then records ReadFromLocalFile.
		/// </summary>
		private bool UsesLocalFileOptions(WBS httpRequest)
		{
			if (!WnC.mU(this.storageContext.zD("__genhttptestfile")))
			{
				return true;
			}
			if (!WnC.mU(httpRequest.KD()))
			{
				return true;
			}
			if (!WnC.mU(httpRequest.Kt()))
			{
				return true;
			}
			if (!WnC.mU(httpRequest.vc()) && WnC.p(httpRequest.vc()))
			{
				return true;
			}
			if (!WnC.mU(httpRequest.vA()) && WnC.p(httpRequest.vA()))
			{
				return true;
			}
			if (!WnC.mU(httpRequest.KL()))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Parameters are built only when no data is given, so data never mixes with paramname
		/// pairs. OAuth 1.0 uses the mE encoder, and every other case uses mF.
		/// </summary>
		private void SendRequest(string method, string url)
		{
			string body = null;
			string contentType = this.storageContext.zD("contenttype");
			string oauthVersion = this.storageContext.K("version", "Disabled");
			string token = this.storageContext.zD("token");
			string data = this.storageContext.zD("data");
			bool encodePostData = WnC.Ef(this.storageContext.zD("encodepostdata"), true);
			WBS httpRequest = new WBS(this.storageContext.u());
			httpRequest.mr(10000000);
			httpRequest.mu(url);
			httpRequest.d(this.storageContext.K("accept", ""));
			httpRequest.FN(this.storageContext.p("errormsgxpath", 0));
			JWR parameters = new JWR();
			if (WnC.mU(data))
			{
				if (!WnC.mU(this.storageContext.zD("customurlparams")))
				{
					parameters.zj(this.storageContext.zD("customurlparams"));
				}
				if (this.storageContext.zE("paramname") > 0)
				{
					// Names and values are paired by index, so the two counts must be equal.
					int nameCount = this.storageContext.zE("paramname");
					int valueCount = this.storageContext.zE("paramvalue");
					if (nameCount != valueCount)
					{
						throw new WSG("Mismatch between paramname and paramvalue parameters.");
					}
					for (int n = 0; n < nameCount; n++)
					{
						string paramName = this.storageContext.p("paramname", n);
						string paramValue = this.storageContext.p("paramvalue", n);
						if (parameters.w() > 0)
						{
							parameters.zj("&");
						}
						parameters.zj(paramName);
						parameters.zj("=");
						if (!WnC.mU(oauthVersion) && oauthVersion.Equals("1.0"))
						{
							parameters.zj(WnC.mE(paramValue));
						}
						else
						{
							parameters.zj(WnC.mF(paramValue));
						}
					}
				}
			}
			if (method.Equals("GET") || method.Equals("DELETE"))
			{
				if (parameters.w() > 0)
				{
					if (url.IndexOf('?') > 0)
					{
						url = url + "&" + parameters.ToString();
					}
					else
					{
						url = url + "?" + parameters.ToString();
					}
				}
				httpRequest.mu(url);
				// A GET can still carry data as a body.
				if (method.Equals("GET") && !WnC.mU(data))
				{
					body = data;
				}
			}
			else
			{
				if (method.Equals("POST") || method.Equals("PUT") || method.Equals("PATCH"))
				{
					// With no contenttype setting, bodies are sent as form data.
					if (WnC.mU(contentType))
					{
						contentType = "application/x-www-form-urlencoded";
					}
					if (!WnC.mU(data))
					{
						// Data is encoded only for form posts with encodepostdata left on. Other
						// content types get the data as it is.
						if (encodePostData && contentType.Equals("application/x-www-form-urlencoded"))
						{
							if (!WnC.mU(oauthVersion) && oauthVersion.Equals("1.0"))
							{
								parameters.zj(WnC.mE(data));
							}
							else
							{
								parameters.zj(WnC.mF(data));
							}
						}
						else
						{
							parameters.zj(data);
						}
					}
					body = parameters.ToString();
				}
			}
			httpRequest.Fc(contentType);
			bool signedWithOAuth = false;
			if (!WnC.mU(oauthVersion))
			{
				// OAuth signing needs version 1.0 or 2.0 and a token. Without them, access-key
				// signing below may apply.
				if (oauthVersion.Equals("1.0") || oauthVersion.Equals("2.0"))
				{
					if (!WnC.mU(token))
					{
						JKm oauth = JKm.iH(this.storageContext.B());
						oauth.dg(contentType);
						oauth.dc(WnC.Es(this.storageContext.zD("sign_method"), "HMAC-SHA1"));
						oauth.dg(contentType);
						if (parameters.w() > 0)
						{
							// The body is included in the signature only when parameters is not
							// empty.
							oauth.dP(body);
						}
						httpRequest.N(JKn.i(oauth, method, url));
						signedWithOAuth = true;
					}
				}
			}
			// Access-key signing is skipped once OAuth has signed. It signs an empty string when
			// there is no body.
			if (!signedWithOAuth && !WnC.mU(this.storageContext.zD("AccessKey")) && !WnC.mU(this.storageContext.zD("SecretKey")))
			{
				if (body != null)
				{
					IUn.E(httpRequest, this.storageContext.zD("AccessKey"), this.storageContext.zD("SecretKey"), url, method, body);
				}
				else
				{
					IUn.E(httpRequest, this.storageContext.zD("AccessKey"), this.storageContext.zD("SecretKey"), url, method, "");
				}
			}
			if ((!WnC.mU(body) && body.StartsWith("file://")) || this.UsesLocalFileOptions(httpRequest))
			{
				this.storageContext.c().p(WPR.e, "ReadFromLocalFile");
			}
			// Stored on the instance so zL can read its result and PmC and UL can reach the call.
			this.request = new WQv(httpRequest);
			this.request.x(writer);
			if (!WnC.mU(body))
			{
				this.request.K(body);
			}
			else
			{
				// Form variables are attached only when there is no body, and their counts must
				// match like the URL parameters.
				if (httpRequest.B() != null && httpRequest.B().Equals("multipartformdata") && this.storageContext.zE("formvarname") > 0)
				{
					int nameCount = this.storageContext.zE("formvarname");
					int valueCount = this.storageContext.zE("formvarvalue");
					if (nameCount != valueCount)
					{
						throw new WSG("Mismatch between formvarname and formvarvalue parameters.");
					}
					for (int n = 0; n < nameCount; n++)
					{
						string varName = this.storageContext.p("formvarname", n);
						string varValue = this.storageContext.p("formvarvalue", n);
						this.request.g(varName, varValue);
					}
				}
			}
			this.request.N(method);
		}
	}
}
