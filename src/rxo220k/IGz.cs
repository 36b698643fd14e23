/*
 * Runs a single site data request through an azI handler. The completion call avf.i sits inside
 * the try, so an exception of any type, including one from avf.i, goes to avf.y and avf.w.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// サイトデータを取得
	class IGz : IXl
	{
		// サイトデータの取得
		public void FI(IDn ConnectorParams)
		{
			// httpの要求設定
			azI spClientOAuthHandler = new azI(this);
			avf.N(ConnectorParams, spClientOAuthHandler);
			// プラットフォームのHTTPクライアントを使用する場合の設定
			if (WnC.r())
			{
				WnC.Wu(ConnectorParams, null);
				spClientOAuthHandler.gl("UsePlatformHTTPClient=true");
			}
			try
			{
                // サイトデータを取得
                spClientOAuthHandler.p();
                // 処理内容を確定
                avf.i(ConnectorParams, spClientOAuthHandler);
			}
            // 例外発生時の処理
            catch (Exception ex)
			{
				avf.y(ConnectorParams, spClientOAuthHandler, ex);
				avf.w(ConnectorParams, ex);
			}
		}
		// 接続解除処理
		public string FY()
		{
			return "";
		}
	}
}
