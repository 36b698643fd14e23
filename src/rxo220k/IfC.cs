/*
 * Updates a group through an avm handler. FI copies name, newname, description, ownerlogin,
 * defaultlogin and ownertype into entry 0 of the handler and sends the update. UG then writes the
 * group name back, together with @affectedrows.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// グループの更新
	class IfC : IXl, WBz
	{
		private avm groupHandler;
        // グループを更新するメソッド
        public void FI(IDn Params)
		{
			this.groupHandler = new avm();
			avf.N(Params, this.groupHandler);
			if (WnC.r())
			{
				WnC.Wu(Params, null);
				this.groupHandler.gl("UsePlatformHTTPClient=true");
			}
			try
			{
				// groupHandler.o() runs before any of the setters for index 0. Each optional value
				// is taken with CQ(key, 0) only when the WnC.mU test on nO(key) fails.
				this.groupHandler.o();
				if (!WnC.mU(Params.nO("name")))
				{
					this.groupHandler.S(0, Params.CQ("name", 0));
				}
				if (!WnC.mU(Params.nO("newname")))
				{
					this.groupHandler.y(0, Params.CQ("newname", 0));
				}
				if (!WnC.mU(Params.nO("description")))
				{
					this.groupHandler.w(0, Params.CQ("description", 0));
				}
				if (!WnC.mU(Params.nO("ownerlogin")))
				{
					this.groupHandler.c(0, Params.CQ("ownerlogin", 0));
				}
				if (!WnC.mU(Params.nO("defaultlogin")))
				{
					this.groupHandler.M(0, Params.CQ("defaultlogin", 0));
				}
				if (!WnC.mU(Params.nO("ownertype")))
				{
					// ownertype is compared after ToLower, so User and USER also map to 0. Any
					// other value that reaches this point maps to 1.
					if (Params.CQ("ownertype", 0).ToLower().Equals("user"))
					{
						this.groupHandler.N(0, 0);
					}
					else
					{
						this.groupHandler.N(0, 1);
					}
				}
                // 結果の受け取り先を設定
                this.groupHandler.BB(this);
                // 更新要求を送信
                this.groupHandler.w();
			}
			catch (avI ex)
			{
				avf.y(Params, this.groupHandler, ex);
				avf.w(Params, ex);
			}
			catch (IDH idhException)
			{
				avf.y(Params, this.groupHandler, idhException);
				throw;
			}
            // 処理内容を確定
            avf.i(Params, this.groupHandler);
        }
        public void UG(IDn ConnResultSet)
		{
            // 成功行を書き込み
            ConnResultSet.CO("name", this.groupHandler.g(0) ?? "");
			// @affectedrows is written only when WnC.mU holds for the reader's value under an
			// empty column name.
			if (WnC.mU(ConnResultSet.nW().nk("")))
			{
				ConnResultSet.CO("@affectedrows", "1");
			}
			ConnResultSet.ns();
		}
		public string FY()
		{
			return "";
		}
	}
}
