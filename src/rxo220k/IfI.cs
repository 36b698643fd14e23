/*
 * Fetches user information through an avm handler, optionally narrowed by group and role options
 * passed as UserGroup= and UserRole= strings. UG copies isdomaingroup to isindomaingroup, and sid
 * to securityid when sid has a value, before writing each row.
 */
using System.Data.Common;
namespace rxo220k
{
	// ユーザまたは複数ユーザの情報を取得する
	class IfI : IXl, WBz
	{
		private avm userHandler;
		public void FI(IDn Param)
		{
			// httpの要求設定
			userHandler = new avm(this);
			avf.N(Param, userHandler);
			// プラットフォームのHTTPクライアントを使用する場合の設定
			if (WnC.r())
			{
				WnC.Wu(Param, null);
				userHandler.gl("UsePlatformHTTPClient=true");
			}
			try
			{
                // グループが指定された場合はユーザが所属するグループを指定
                if (!WnC.mU(Param.nO("group")))
				{
					userHandler.gl("UserGroup=" + Param.nO("group"));
				}
                // ロールが指定された場合はユーザのロールを指定
                if (!WnC.mU(Param.nO("role")))
				{
					userHandler.gl("UserRole=" + Param.nO("role"));
				}

                // 結果の受け取り先を設定
                userHandler.BB(this);
                // ユーザーの情報を取得する
                userHandler.p();
			}
			catch (avI ex)
			{
				avf.y(Param, userHandler, ex);
				avf.w(Param, ex);
			}
			catch (IDH idhException)
			{
				avf.y(Param, userHandler, idhException);
				throw;
			}
            // 処理内容を確定
            avf.i(Param, userHandler);
		}
		// 成功した結果行が返され、その結果行をコネクタフレームワークに持ってこさせるメソッド
		public void UG(IDn Param)
		{
			IDt reader = Param.nW();

            // isdomaingroupから取得した情報を設定
            reader.CR("isindomaingroup", reader.nk("isdomaingroup"));
			// SIDが空の場合は処理なし
			if (!WnC.mU(reader.nk("sid")))
			{
				reader.CR("securityid", reader.nk("sid"));
			}
            // 行を書き込む
            Param.ns();
		}
        // 接続解除処理
        public string FY()
		{
			return "";
		}
	}
}
