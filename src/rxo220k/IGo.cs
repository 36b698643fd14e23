/*
 * Reads the permissions of a web or a list through an azR handler and emits a row through UG for
 * each result. FI validates objectType and objectName, then runs the handler between the avf
 * setup, error and completion calls. UG fills rolename from userlogin, falling back to groupname,
 * before writing the row.
 */
using System.Data.Common;
namespace rxo220k
{
	// オブジェクトの権限の取得
	class IGo : IXl, WBz
	{
		private azR spVerifier;
		// 権限の取得
		public void FI(IDn ConnectorParams)
		{
			// オブジェクトの名前を取得
			string spsurl = ConnectorParams.nO("objectName");
            // オブジェクトのタイプを取得
            string objtype = ConnectorParams.nO("objectType");
            // オブジェクトタイプが不正な場合は例外発生
            if (!WnC.Ep("web", objtype) && !WnC.Ep("list", objtype))
			{
				throw new mW("07007", "SharePointException", "An ObjectType value must be one of web/list.");
			}
            // オブジェクトの名前が空で オブジェクトのタイプが「リスト」である場合は例外発生
            if (WnC.mU(spsurl) && WnC.Ep("list", objtype))
			{
				throw IfK.M("SharePointException", "An ObjectName must be specified when the ObjectType is list.", new object[0]);
			}
            // ハンドラを作成して初期化
            spVerifier = new azR(this);
			avf.N(ConnectorParams, spVerifier);
			try
			{
                // 結果の受け取り先を設定
                this.spVerifier.BB(this);
                // オブジェクトの権限を取得
                this.spVerifier.J(spsurl, objtype);
            }
			catch (avI ex)
			{
				// avI errors go to avf.w after avf.y. IDH errors get the same avf.y call and are
				// then rethrown unchanged, so avf.i is skipped for them.
				avf.y(ConnectorParams, this.spVerifier, ex);
				avf.w(ConnectorParams, ex);
			}
			catch (IDH idhException)
			{
				avf.y(ConnectorParams, this.spVerifier, idhException);
				throw;
			}
			avf.i(ConnectorParams, this.spVerifier);
		}
		// 成功した時のみ、割り当てられた処理ハンドラメソッドは、結果行セットを受け取る
		public void UG(IDn ConnResultSet)
		{
			IDt reader = ConnResultSet.nW();

            // ユーザーのログイン名またはグループ名を"rolename"に設定
            reader.CR("rolename", WnC.Es(reader.nk("userlogin"), reader.nk("groupname")));
            // 行を書き込む
            ConnResultSet.ns();
		}
		// 接続解除メソッド
		public string FY()
		{
			return "";
		}
	}
}
