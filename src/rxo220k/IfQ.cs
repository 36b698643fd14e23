/*
 * Updates list items, or moves or renames an attachment or document, through an avz handler. FI
 * requires list, and itemid as well except for move and rename, then fills the handler in one of
 * two shapes. With itemcount set, it adds one row per item and one column per fieldname. Without
 * it, it adds a single row whose column 0 is ID and whose further columns come from the paired
 * name and value parameters. UG reports per-item success for the first shape, and otherwise the
 * title with @affectedrows.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// リスト項目の更新・移動・名前変更
	class IfQ : IXl, WBz
	{
		/// <summary>
		/// Stays -1 unless itemcount is given. UG uses it to choose between the per-item result
		/// form and the single-row result form.
		/// </summary>
		private int rownum = -1;
		public void FI(IDn ConnParams)
		{
			avz spUpdateMgr = new avz(this);
			string aduriString = ConnParams.nW().nk("operationname");

            // 移動または名前変更の操作かどうかを判定
            bool isClear = WnC.Ep(aduriString, "spsMoveAttachmentOrDocument") || WnC.Ep(aduriString, "spsRenameAttachmentOrDocument");

            // ハンドラを初期化
            avf.N(ConnParams, spUpdateMgr);
			// プラットフォームのHTTPクライアントを使用する場合の設定
			if (WnC.r())
			{
				WnC.Wu(ConnParams, null);
				spUpdateMgr.J("UsePlatformHTTPClient=true");
			}
			avf.M("list", ConnParams);
			if (!isClear)
			{
				avf.M("itemid", ConnParams);
			}
			int num2;
			try
			{
				// 更新するリストを設定
				spUpdateMgr.d(ConnParams.nO("list"));

                // エラー時に処理を続行するかを設定する
                if (!WnC.mU(ConnParams.nO("continueonerror")))
				{
					spUpdateMgr.J("ContinueOnError=" + ConnParams.nO("continueonerror"));
				}
			}
			catch (avI ex)
			{
				avf.y(ConnParams, spUpdateMgr, ex);
				avf.w(ConnParams, ex);
			}
			catch (IDH idhException)
			{
				avf.y(ConnParams, spUpdateMgr, idhException);
				throw;
			}
			// 名前と値の数を確認
			int num = ConnParams.nQ("name");
			num2 = ConnParams.nQ("value");
			if (num != num2)
			{
				throw IfK.M("SharePoint Exception", "Your parameter names and values must contain the same number of entries.", new object[0]);
			}
			try
			{
				if (!WnC.mU(ConnParams.nO("itemcount")))
				{
					rownum = WnC.EC(ConnParams.nO("itemcount"), -1);
					for (int i = 0; i < rownum; i++)
					{
						spUpdateMgr.N();
						spUpdateMgr.H(i, ConnParams.nQ("fieldname"));
						for (int j = 0; j < spUpdateMgr.p(i); j++)
						{
							spUpdateMgr.q(i, j);

                            // 値を指定されたフィールドの名前
                            string fieldname = ConnParams.CQ("fieldname", j);
							spUpdateMgr.a(i, fieldname);

                            // attr_付きの列がある場合はその列を使う
                            if (ConnParams.nj().nF("attr_" + fieldname).Length != 0)
							{
								fieldname = "attr_" + fieldname;
							}
							// 上記に従い取得する
							string ullya = ConnParams.CQ(fieldname, i);
							ullya = ((!WnC.mU(ullya)) ? WnC.Nm(ullya) : "");

                            // 値の形式を取得する
                            string f = WnC.Es(ConnParams.CQ("format", j), "String");
							
							// 形式に応じて値を変換
							if (!WnC.mU(f))
							{
								f = f.ToLower();
								if (f.Equals("datetime") && !WnC.mU(ullya))
								{
									ullya = avf.H(ullya);
								}
								else if (f.Equals("boolean"))
								{
									ullya = (WnC.Ef(ullya, false) ? "1" : "0");
								}
							}
							spUpdateMgr.t(i, ullya);
						}
					}
				}
				else
				{
					spUpdateMgr.N();
					// The new row is the last one, so its index is H() minus 1. It gets num2 + 1
					// columns: column 0 for ID and columns 1 to num2 for the pairs. With 2 pairs,
					// for example, the row has 3 columns.
					int row = spUpdateMgr.H() - 1;
					spUpdateMgr.H(row, num2 + 1);
					spUpdateMgr.q(row, 0);
					spUpdateMgr.a(row, "ID");
					spUpdateMgr.t(row, ConnParams.nO("itemid"));
					for (int j = 0; j < num2; j++)
					{
						string text = avf.p(ConnParams.CQ("value", j), WnC.Es(ConnParams.CQ("format", j), "String"));
						spUpdateMgr.q(row, j + 1);
						spUpdateMgr.a(row, ConnParams.CQ("name", j));
						spUpdateMgr.t(row, text);
					}
				}
				spUpdateMgr.BB(this);
				if (isClear)
				{
					spUpdateMgr.K();
					spUpdateMgr.kt(new IDH("500", "SuccessWithError"));
				}
				else
				{
					spUpdateMgr.B();
				}
			}
			catch (avI ex)
			{
				avf.y(ConnParams, spUpdateMgr, ex);
				// With itemcount set, an avI with code 909 goes to avf.y but not to avf.w, so
				// processing continues to avf.i.
				if (WnC.mU(ConnParams.nO("itemcount")) || ex.e() != 909)
				{
					avf.w(ConnParams, ex);
				}
			}
			catch (IDH ex2)
			{
				// Only an IDH for which WnC.iG against [0x00000000] is false is recorded and
				// rethrown. Any other IDH falls through to avf.i.
				if (!WnC.iG(WnC.vp(ex2), "[0x00000000]", true))
				{
					avf.y(ConnParams, spUpdateMgr, ex2);
					throw ex2;
				}
			}
			avf.i(ConnParams, spUpdateMgr);
		}
		public void UG(IDn ConnResult)
		{
			IDt reader = ConnResult.nW();
			ConnResult.CO("id", ConnResult.nW().nk("ows_id"));
			if (rownum > -1)
			{
				if (WnC.mU(reader.nk("errortext")))
				{
					ConnResult.CO("Success", "true");
				}
				else
				{
					ConnResult.CO("Success", "false");
					ConnResult.CO("ErrorMessage", reader.nk("errortext"));
				}
			}
			else
			{
				ConnResult.CO("title", reader.nk("ows_title"));
				ConnResult.CO("@affectedrows", "1");
				ConnResult.CO("result", "true");
			}
			ConnResult.ns();
		}
		public string FY()
		{
			return "";
		}
	}
}
