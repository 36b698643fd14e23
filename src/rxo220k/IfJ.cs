/*
 * Sends an OAuth token refresh using the oauthrefreshtoken parameter. FI derives a host name and a
 * realm from siteURL and targets the IGB.v template filled with the realm. It posts client_id and
 * resource built from both values and passes the request to JKn.g and IGB.p. When an IDH occurs,
 * this instance is registered with a WDW object, and UG throws any message row it receives.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// OAuth認証時におけるアクセストークン・リフレッシュトークンを取得する
	class IfJ : IXl, WBU
	{
        // リフレッシュトークンでアクセストークンを更新する
        public void FI(IDn Params)
		{
			JKm restApiRest = IGB.M(Params);
			try
			{
				restApiRest.dL("refresh");
				string hostName = IGB.J(Params.nO("siteURL"));
				string realm = IGB.u(Params, Params.nO("siteURL"));

                // ホスト名が取得できない場合は例外
                if (WnC.mU(hostName))
                {
                    throw new IDH("SharePoint Exception", "Retrieving SharePoint host name failed.");
                }
                // リアルムが取得できない場合は例外
                if (WnC.mU(realm))
                {
                    throw new IDH("SharePoint Exception", "Retrieving SharePoint realm failed.");
                }
                // トークン要求のURLを設定
                restApiRest.d(WnC.Wy(IGB.v, new string[]
				{
					realm
				}));

				// 要求パラメータ
				Jlz mPostDataClient = new Jlz();
				// For example, client_id abc with realm r is sent as abc@r, and resource becomes
				// IGB.H, a slash, then host@r.
				mPostDataClient.M("client_id", Params.nO("client_id") + "@" + realm);
				mPostDataClient.M("resource", IGB.H + "/" + hostName + "@" + realm);
				restApiRest.dE(mPostDataClient);
				//  リフレッシュ処理
				restApiRest.id(Params.nO("oauthrefreshtoken"));
				JKn.g(restApiRest, Params, true, 0);
				IGB.p(Params, restApiRest);
			}
			catch (IDH idhTimer)
			{
				try
				{
					string timeText = restApiRest.kd();
					WDW wEErrorNotifier = new WDW(Params);
					wEErrorNotifier.J(this);
					wEErrorNotifier.a(timeText);
				}
				catch (Exception)
				{
					// If handling the failure fails as well, the original IDH is thrown instead of
					// the second exception.
					throw idhTimer;
				}
			}
		}
		// エラーメッセージの行を受け取った場合は例外を発生させる
		public void UG(IDn Param)
		{
			string text = Param.nW().nk("message");
			throw IfK.M("500", text, new object[0]);
		}
		public void UW(JIa<IDt> valorRegresado)
		{
		}
		public string FY()
		{
			return "";
		}
	}
}
