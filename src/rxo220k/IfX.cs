/*
 * Updates a role definition through an avm handler. FI sets name, description, permissions and
 * newname on entry 0 when they are present and sends the update. It then writes @affectedrows 1
 * together with the name, description and permissions read back from the handler.
 */
using System.Data.Common;
namespace rxo220k
{
	// 役割を更新
	class IfX : IXl
	{
		private avm spMethodManipulator;
        // 役割を更新するメソッド
        public void FI(IDn ConnParams)
		{
			spMethodManipulator = new avm();
			avf.N(ConnParams, spMethodManipulator);
			if (WnC.r())
			{
				WnC.Wu(ConnParams, null);
				spMethodManipulator.gl("UsePlatformHTTPClient=true");
			}
			try
			{
				spMethodManipulator.M();

                // 名前を設定
                if (!WnC.mU(ConnParams.nO("name")))
				{
					spMethodManipulator.B(0, ConnParams.nO("name"));
				}

                // 説明を設定
                if (!WnC.mU(ConnParams.nO("description")))
				{
					spMethodManipulator.e(0, ConnParams.nO("description"));
				}

                // 権限を設定
                if (!WnC.mU(ConnParams.nO("permissions")))
				{
					// The permissions text passes through WnC.mw before being stored. It is read
					// back with q(0) and turned into a string with string.Concat.
					spMethodManipulator.f(0, WnC.mw(ConnParams.nO("permissions")));
				}
                
                // 新しい名前を設定
                if (!WnC.mU(ConnParams.nO("newname")))
				{
					spMethodManipulator.t(0, ConnParams.nO("newname"));
				}

                // 更新要求を送信
                spMethodManipulator.S();
			}
            // 例外の処理
            catch (avI ex)
			{
				avf.y(ConnParams, spMethodManipulator, ex);
				avf.w(ConnParams, ex);
			}
			catch (IDH idhException)
			{
				avf.y(ConnParams, spMethodManipulator, idhException);
				throw;
			}
			
			// 更新した行数と結果を設定
			ConnParams.CO("@affectedrows", "1");
			ConnParams.CO("name", spMethodManipulator.p(0));
			ConnParams.CO("description", spMethodManipulator.w(0));
			ConnParams.CO("permissions", string.Concat(spMethodManipulator.q(0)));

            // 行を書き込む
            ConnParams.ns();
			avf.i(ConnParams, spMethodManipulator);
		}
        // 接続解除メソッド
        public string FY()
		{
			return "";
		}
	}
}
