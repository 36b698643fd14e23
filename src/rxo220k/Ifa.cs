/*
 * Reads the views of a list through an azK handler. With viewid set, FI requests that single view
 * and also adds the handler to Templates. Otherwise it requests all views of the list. Pk builds a
 * fresh azK from the view data it receives and adds it to Templates. UG writes each result row
 * with IsDefault, list, viewid, name and the optional fields and query.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace rxo220k
{
	// リストのビューを取得
	class Ifa : IXl, avn, WBz
	{
		private IDn Reader;
		private Jlf Templates = new Jlf();
		private string listName = "";
		// コネクタフレームワーク要求処理
		public void FI(IDn Params)
		{
			// 処理開始
			Reader = Params;
			listName = Params.nO("list");
			string alias = Params.nO("viewid");
			// リストが空の場合は例外
			if (WnC.mU(listName))
			{
				// An empty list name is rejected before any handler is created, and the message
				// text comes from IfK.N.
				throw new mW("07007", "SharePointException", IfK.N("The List must be specified to return Views.", new object[0]));
			}
            // ビューを取得する要求を作成
            azK nirvanaReq = new azK((object)this);
            avf.N(Params, nirvanaReq);
            // プラットフォームのHTTPクライアントを使用する場合の設定
            if (WnC.r())
            {
                WnC.Wu(Params, null);
                nirvanaReq.gl("UsePlatformHTTPClient=true");
            }
            // ビューIDが指定された場合は単一のビューを取得
            // それ以外はリストのすべてのビューを取得
            try
			{
				nirvanaReq.BB(this);
				nirvanaReq.S(listName);
				if (!WnC.mU(alias))
				{
					nirvanaReq.w(alias);
					nirvanaReq.Ie();
					Templates.Add(nirvanaReq);
				}
				else if (!WnC.mU(listName))
				{
					nirvanaReq.Io();
				}
				avf.i(Params, nirvanaReq);
			}
			// 処理内容が正常に扱われなかった場合の処理
			catch (Exception ex)
			{
				avf.y(Params, nirvanaReq, ex);
				avf.w(Params, ex);
			}
		}
		// 接続解除処理
		public string FY()
		{
			return "";
		}
		public void IY(int code, string description)
		{
		}
		// ビューの情報を一覧に追加する
		public void Pk(string name, string displayName, string url, string viewType, bool isDefault)
		{
			azK nirvanaReq = new azK();
			nirvanaReq.w(name);
			nirvanaReq.e(displayName);
			nirvanaReq.y(url);
			nirvanaReq.H(isDefault);
			nirvanaReq.S(listName);
			Templates.Add(nirvanaReq);
		}
		// ビューの情報を結果行に書き込む
		public void UG(IDn ResultSet)
		{
			IDt reader = ResultSet.nW();

            // 既定のビューかどうかを設定
            ResultSet.CO("IsDefault", WnC.Ef(reader.nk("defaultview"), false).ToString() ?? "");
            // リスト名を設定
            ResultSet.CO("list", listName);
			// "viewid" に "name" を設定
			ResultSet.CO("viewid", reader.nk("name"));
			// "name" に "displayname" を設定
			ResultSet.CO("name", reader.nk("displayname"));
            // 取得が空ではない場合、"fields" に "viewfields" を設定します。
            if (!WnC.mU(reader.nk("viewfields")))
			{
				ResultSet.CO("fields", reader.nk("viewfields"));
			}
			// 取得が空ではない場合、"query" を設定します。
			if (!WnC.mU(reader.nk("query")))
			{
				ResultSet.CO("query", reader.nk("query"));
			}
            // 行を書き込む
			ResultSet.ns();
		}
	}
}
