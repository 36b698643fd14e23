/*
 * Fetches role assignments for a list, or for one item of it when itemid has a value, by sending a
 * GET to a path built from the connector parameters. FI keeps the parameter object in rspKey,
 * builds the path and sends the request. UI later copies an item's principalid, member and
 * roledefinitionbindings fields into that same object and calls ns on it. An error held by the Iff
 * object after the request is rethrown, so FI then throws instead of returning.
 */
using System.Data.Common;
namespace rxo220k
{
	// 役割の割り当ての取得
	class IGP : IXl, IfG
	{
		/// <summary>
		/// Set only in FI. UI writes through it, so calling UI before FI would use a null field.
		/// </summary>
		private IDn rspKey;
		// リスト/リスト項目の役割の割り当てを取得します。
		public void FI(IDn ConnectorParams)
		{
			this.rspKey = ConnectorParams;
			Iff adxUpdatesOn = new Iff(this,false);
			IfE restApiExtension = new IfE(ConnectorParams, adxUpdatesOn);
            // OAuthが有効である場合、AccessTokenを更新する
            restApiExtension.y();

            // リストの名前と項目のIDを取得
            string strlistname = ConnectorParams.nO("listname");
			string strListItemID = ConnectorParams.nO("itemid");
            // リスト名が空の場合は例外を発生
            if (WnC.mU(strlistname))
			{
				throw IfK.M("SharePointException", "An list name must be specified.", new object[0]);
			}
            // 項目のIDが空の場合は、リストに対する役割の割り当てを取得する
            string path2;
			if (WnC.mU(strListItemID))
			{
				// The list title is passed through restApiExtension.J before it is placed into the
				// quoted getbytitle('{0}') slot.
				path2 = WnC.Wy(restApiExtension.u() + "/lists/getbytitle('{0}')/roleassignments", restApiExtension.J(new string[]
				{
					strlistname
				}));
			}
            // 項目のIDが空でない場合は、リスト項目に対する役割の割り当てを取得する
            else
			{
				path2 = WnC.Wy(restApiExtension.u() + "/lists/getbytitle('{0}')/items('{1}')/roleassignments", restApiExtension.J(new string[]
				{
					strlistname,
					strListItemID
				}));
			}
			// 要求を送信
			restApiExtension.B(ConnectorParams, path2, "GET", null);
			// The error is read from adxUpdatesOn after B returns rather than being caught, so a
			// failure recorded during the request is thrown from here.
			if (adxUpdatesOn.t() != null)
			{
				throw adxUpdatesOn.t();
			}
		}
		// 接続解除メソッド
		public string FY()
		{
			return "";
		}
		// 取得した役割の割り当てを結果行に書き込む
		public void UI(IfH ResultItem)
		{
			for (int i = 0; i < ResultItem.k.N(); i++)
			{
				string text = (string)ResultItem.k.y(i);
				object obj = ResultItem.F.y(i);
				// プリンシパルIDの場合
				if (WnC.Ep("principalid", text))
				{
					this.rspKey.CO("principalid", (string)obj);
				}
				else if (WnC.Ep("member", text))
				{
					this.rspKey.CO("memberdeferred", ((IfH)obj).O);
				}
				else if (WnC.Ep("roledefinitionbindings", text))
				{
					this.rspKey.CO("roledefinitionbindingsdeferred", ((IfH)obj).O);
				}
			}
            // 行を結果セットに書き込む
            this.rspKey.ns();
		}
	}
}
