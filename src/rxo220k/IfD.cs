/*
 * Updates one column of a list in three phases that share UG as the callback, told apart by the
 * listSearch and columnSearch flags. First, sClient.K runs and UG sets listFound on a title match.
 * Next, sClient.c runs for the list and UG sets columnFound on a match by colname, falling back to
 * displayname. Finally, the column attributes are set on entry 0 and sClient.J sends the update,
 * and UG turns its response rows into a Result of Success or Failed. If no such row arrives, FI
 * writes Success itself.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// リストの列を更新
	class IfD : IXl, WBz
	{
		private IDn connParams;
		/// <summary>
		/// The flags must start with listSearch true and the rest false, so the first callbacks are
		/// read as list rows. FI flips them between the phases.
		/// </summary>
		private bool listSearch = true;
		private bool listFound = false;
		private bool columnSearch = false;
		private bool columnFound = false;
		private bool resultWritten = false;
		internal azI sClient;
		private string TableName = "";
		private string colName = "";
        // 列の定義を更新するメソッド
        public void FI(IDn Conn)
		{
			connParams = Conn;

            // ハンドラを作成して初期化
            sClient = new azI(this);
			avf.N(Conn, sClient);
			sClient.BB(this);
			// パラメータを取得
			TableName = Conn.nO("list");
			colName = Conn.nO("ColumnName");

            // リストの情報を取得
            sClient.K();
			// リストが見つからない場合は例外
			if (!listFound)
			{
				throw IfK.M("500", "The list {0} was not found.", new object[]
				{
					TableName
				});
			}
            // 列の検索を開始
            listSearch = false;
			columnSearch = true;
			sClient.c(TableName);
			// 列が見つからない場合は例外
			if (!columnFound)
			{
				throw IfK.M("500", "The {0} column is not found.", new object[]
				{
					colName
				});
			}
			// With both search flags false, every later UG call takes the update-result branch.
			columnSearch = false;

            // 列名を設定
            if (!WnC.mU(Conn.nO("DisplayName")))
			{
				sClient.e(0, Conn.nO("DisplayName"));
			}

            // 列のデフォルト値を設定
            if (!WnC.mU(Conn.nO("DefaultValue")))
			{
				sClient.r(0, Conn.nO("DefaultValue"));
			}

            // 列のタイプを設定
            if (!WnC.mU(Conn.nO("ColumnType")))
			{
				sClient.a(0, avf.V(Conn.nO("ColumnType")));
			}
			//  列の最大長を設定
			if (!WnC.mU(Conn.nO("MaxLength")))
			{
				int l = WnC.EC(Conn.nO("MaxLength"), 2000);
				sClient.u(0, l);
			}

            // 列が主キーかを設定
            if (!WnC.mU(Conn.nO("PrimaryKey")))
			{
				bool s = WnC.Ef(Conn.nO("PrimaryKey"), false);
				sClient.S(0, s);
			}
			// 列が読み取り専用かを設定
			if (!WnC.mU(Conn.nO("ReadOnly")))
			{
				bool y = WnC.Ef(Conn.nO("ReadOnly"), false);
				sClient.y(0, y);
			}

            // 列の入力を必須かの設定
            if (!WnC.mU(Conn.nO("Required")))
			{
				bool w = WnC.Ef(Conn.nO("Required"), false);
				sClient.p(0, w);
			}

            // 更新する列を設定
            sClient.B(0, 2);
			sClient.BC("/Envelope/Body/UpdateListResponse/UpdateListResult/Results/UpdateFields");
			try
			{
				// リストを更新
				sClient.J(TableName);
			}
            // エラーの処理
            catch (avI E)
			{
				avf.y(Conn, sClient, (Exception)E);
				avf.w(Conn, (Exception)E);
			}
			catch (IDH E2)
			{
				avf.y(Conn, sClient, (Exception)E2);
				throw;
			}

            // 結果を設定
            if (!resultWritten)
            {
                Conn.CO("Result", "Success");
                // 行を書き込む
                Conn.ns();
            }
		}
		// 切断処理
		public string FY()
		{
			return null;
		}
		// 処理結果をコネクタフレームワークに持ってこさせるメソッド
		public void UG(IDn ResultSet)
		{
			IDt reader = ResultSet.nW();
			if (listSearch)
			{
				// Only the first matching title counts. Later rows in the list phase are ignored
				// once listFound is true.
				if (!listFound && WnC.Ep(TableName, reader.nk("title")))
				{
					listFound = true;
                    return;
				}
			}
			else if (columnSearch)
			{
				if (!columnFound && WnC.iG(WnC.Es(reader.nk("colname"), reader.nk("displayname")), colName, true))
				{
					columnFound = true;
					return;
				}
			}
			else
			{
				// 更新の結果を判定
                resultWritten = true;
                bool failed = WnC.iG(reader.nk("method.errortext"), "failed", true);
                reader.nU("*");
                reader.nE(new Jlz());
                if (failed)
				{
					ResultSet.CO("Result", "Failed");
				}
				else
				{
					ResultSet.CO("Result", "Success");
				}
				ResultSet.ns();
			}
		}
	}
}
