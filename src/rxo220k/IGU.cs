/*
 * Fetches the role definition bindings of one principal on a list or list item and writes each
 * returned definition as a row. FI uses the RoleDefinitionBindingsDeferred parameter as the
 * request path when it has a value. Only otherwise does it build the path from listname,
 * principalId and the optional itemid. UI flattens the BasePermissions object into PermissionHigh
 * and PermissionLow, copies id, name and description, and adds the result's type. It then emits
 * the row through the parameter object kept by FI.
 */
using System.Data.Common;
namespace rxo220k
{
	// 役割の定義の取得
	class IGU : IXl, IfG
	{
		/// <summary>
		/// Assigned at the start of FI and used by UI to write each row, so FI must have run first.
		/// </summary>
		private IDn rspConnectorParams;
		// リストの場合は、リストの役割の定義情報、リスト項目の場合は項目の役割の定義情報を取得する
		public void FI(IDn ConnectorParams)
		{
			this.rspConnectorParams = ConnectorParams;
			Iff adxUpdatesOn = new Iff(this, false);
			IfE restApiExtension = new IfE(ConnectorParams, adxUpdatesOn);
            // OAuthが有効である場合、AccessTokenを更新する
            restApiExtension.y();

            // 役割の定義のパスを取得
            string path = ConnectorParams.nO("RoleDefinitionBindingsDeferred");
            // パスが空の場合
            if (WnC.mU(path))
			{
                // リスト名を取得
                string listname = ConnectorParams.nO("listname");
                // リスト項目のIDを取得
                string itemid = ConnectorParams.nO("itemid");
                // プリンシパルIDを取得
                string principalId = ConnectorParams.nO("principalId");
                // リスト名が空の場合は例外発生
                if (WnC.mU(listname))
				{
					throw IfK.M("SharePointException", "An list name must be specified.", new object[0]);
				}
                // プリンシパルIDが空の場合は例外発生
                if (WnC.mU(principalId))
				{
					throw IfK.M("SharePointException", "An RoleAssignment principal id must be specified.", new object[0]);
				}
                // リスト項目のIDが空の場合は
                if (WnC.mU(itemid))
				{
					// principalId goes into getbyprincipalid({1}) without quotes, while the list
					// title and item id are quoted. All the values pass through restApiExtension.J
					// before substitution.
					path = WnC.Wy(restApiExtension.u() + "/lists/getbytitle('{0}')/roleassignments/getbyprincipalid({1})/RoleDefinitionBindings", restApiExtension.J(new string[]
					{
						listname,
						principalId
					}));
                }
                // リスト項目のIDが空でない場合
                else
				{
					path = WnC.Wy(restApiExtension.u() + "/lists/getbytitle('{0}')/items('{1}')/roleassignments/getbyprincipalid({2})/RoleDefinitionBindings", restApiExtension.J(new string[]
					{
						listname,
						itemid,
						principalId
					}));
				}
			}
            // HTTPの処理を開始
            restApiExtension.B(ConnectorParams, path, "GET", null);
			// The request's error is taken from adxUpdatesOn after B returns and thrown here,
			// instead of being caught around the call.
			if (adxUpdatesOn.t() != null)
			{
				throw adxUpdatesOn.t();
			}
		}
        // 接続解除
        public string FY()
		{
			return "";
		}
		// 取得した役割の定義を結果行に書き込む
		public void UI(IfH result)
		{
			for (int i = 0; i < result.k.N(); i++)
			{
				string text = (string)result.k.y(i);
				object obj = result.F.y(i);
                // BasePermissionsの場合
                if (WnC.Ep("BasePermissions", text))
				{
					// BasePermissions is cast to IfH and walked as its own list of keys and
					// values. Any key other than High and Low is ignored.
					IfH ifH = (IfH)obj;
					for (int j = 0; j < ifH.k.N(); j++)
					{
						string text2 = (string)ifH.k.y(j);
						string val = (string)ifH.F.y(j);
						// Highの場合、PermissionHighを設定
						if (WnC.Ep("High", text2))
						{
							rspConnectorParams.CO("PermissionHigh", val);
						}
                        // Lowの場合、PermissionLowを設定
                        else if (WnC.Ep("Low", text2))
						{
							rspConnectorParams.CO("PermissionLow", val);
						}
					}
				}
                // IDの場合
                else if (WnC.Ep("id", text))
				{
					rspConnectorParams.CO("id", (string)obj);
				}
                // 名前の場合
                else if (WnC.Ep("name", text))
				{
					rspConnectorParams.CO("name", (string)obj);
				}
                // 説明の場合
                else if (WnC.Ep("description", text))
				{
					rspConnectorParams.CO("description", (string)obj);
				}
            }
            // 型を設定する
            rspConnectorParams.CO("type", result.l);
            // 行を書き込む
            rspConnectorParams.ns();
		}
	}
}
