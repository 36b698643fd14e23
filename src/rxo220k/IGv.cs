/*
 * Lists role definitions through an avm handler. It asks for one user's roles when username is
 * set, otherwise for one group's when groupname is set, and otherwise for all of them. UG renames
 * type and hidden to roletype and ishidden and writes the row.
 */
using System.Data.Common;
namespace rxo220k
{
	// 役割定義の取得
	class IGv : IXl, WBz
	{
		private avm spVerifier;
		// メソッド実行
		public void FI(IDn ConnectorParams)
		{
			// ハンドラを作成して初期化
			spVerifier = new avm(this);
			avf.N(ConnectorParams, spVerifier);
			// プラットフォームのHTTPクライアントを使用する場合の設定
			if (WnC.r())
			{
				WnC.Wu(ConnectorParams, null);
				spVerifier.gl("UsePlatformHTTPClient=true");
			}
			try
			{
				// 結果の受け取り先を設定
				spVerifier.BB(this);
                // ユーザー名が指定された場合はユーザーの役割を取得
                if (!WnC.mU(ConnectorParams.nO("username")))
				{
					spVerifier.ib(ConnectorParams.nO("username"));
				}
                // グループ名が指定された場合はグループの役割を取得
                else if (!WnC.mU(ConnectorParams.nO("groupname")))
				{
					spVerifier.ir(ConnectorParams.nO("groupname"));
				}
                // 上記以外はすべての役割を取得
                else
				{
					spVerifier.J();
				}
			}
			// 例外の処理
			catch (avI ex)
			{
				avf.y(ConnectorParams, spVerifier, ex);
				avf.w(ConnectorParams, ex);
			}
			catch (IDH idhException)
			{
				avf.y(ConnectorParams, spVerifier, idhException);
				throw;
			}
            // 処理内容を確定させる
            avf.i(ConnectorParams, spVerifier);

		}
		// 結果行をコネクタフレームワークに持ってこさせるメソッド
		public void UG(IDn ResultSet)
		{
			IDt reader = ResultSet.nW();
            // type等のカラムを結果行に設定する
            reader.CR("roletype", reader.nk("type"));
			reader.CR("ishidden", reader.nk("hidden"));
			// A basepermissions value of FullMask is written as -1. Any other value is copied
			// unchanged.
			reader.CR("permissions", WnC.Ep(reader.nk("basepermissions"), "FullMask") ? "-1" : reader.nk("basepermissions"));
            // 行を書き込む
            ResultSet.ns();
		}
		// 切断するメソッド
		public string FY()
		{
			return "";
		}
	}
}
