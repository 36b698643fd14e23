/*
 * Updates list properties one request at a time. For each of twelve known parameters that has a
 * value, FI sends that property for the list through sClient.l. Unset properties are skipped, and
 * the requests follow the order of the checks. An exception stops the remaining updates and goes
 * to avf.y and avf.w. The success row after the catch is written whenever avf.w returns.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// リストのプロパティを更新
	class IfB : IXl
	{
        // リストのプロパティを更新するメソッド
        public void FI(IDn Reader)
		{
			azI sClient = new azI((object)this);
			avf.N(Reader, sClient);
			// プラットフォームのHTTPクライアントを使用する場合の設定
			if (WnC.r())
			{
				WnC.Wu(Reader, null);
				sClient.gl("UsePlatformHTTPClient=true");
			}
            // 更新先のリスト名を取得
            string list = Reader.nO("list");
			try
			{
                // 複数回答の許可が指定された場合は要求処理
                if (!WnC.mU(Reader.nO("allowmultiresponses")))
				{
					// Each property request is followed at once by avf.i, so a failure in an
					// earlier property stops the later ones from being sent.
					sClient.l(list, "AllowMultiResponses", Reader.nO("allowmultiresponses"));
					avf.i(Reader, sClient);
				}
                // 説明文が指定された場合は処理を行う
                if (!WnC.mU(Reader.nO("description")))
				{
					sClient.l(list, "Description", Reader.nO("description"));
					avf.i(Reader, sClient);
				}
                // 表示方向が指定された場合は要求処理
                if (!WnC.mU(Reader.nO("direction")))
				{
					sClient.l(list, "Direction", Reader.nO("direction"));
					avf.i(Reader, sClient);
				}
                // 割り当て先への電子メールが指定された場合の要求処理
                if (!WnC.mU(Reader.nO("enableassignedtoemail")))
				{
					sClient.l(list, "EnableAssignedToEmail", Reader.nO("enableassignedtoemail"));
					avf.i(Reader, sClient);
				}
                // 添付ファイルの有効化が指定された場合の要求処理
                if (!WnC.mU(Reader.nO("enableattachments")))
				{
					sClient.l(list, "EnableAttachments", Reader.nO("enableattachments"));
					avf.i(Reader, sClient);
				}
                // 承認の有効化が指定された場合の要求処理
                if (!WnC.mU(Reader.nO("enablemoderation")))
				{
					sClient.l(list, "EnableModeration", Reader.nO("enablemoderation"));
					avf.i(Reader, sClient);
				}
                // バージョン管理の有効化が指定された場合の要求処理
                if (!WnC.mU(Reader.nO("enableversioning")))
				{
					sClient.l(list, "EnableVersioning", Reader.nO("enableversioning"));
					avf.i(Reader, sClient);
				}
                // 非表示が指定された場合は要求処理
                if (!WnC.mU(Reader.nO("hidden")))
				{
					sClient.l(list, "Hidden", Reader.nO("hidden"));
					avf.i(Reader, sClient);
				}
                // 複数データリストが指定された場合の要求処理
                if (!WnC.mU(Reader.nO("multipledatalist")))
				{
					sClient.l(list, "MultipleDataList", Reader.nO("multipledatalist"));
					avf.i(Reader, sClient);
				}
				// 順序付けが指定された場合の要求処理
				if (!WnC.mU(Reader.nO("ordered")))
				{
					sClient.l(list, "Ordered", Reader.nO("ordered"));
					avf.i(Reader, sClient);
				}
                // アイテムの作成者表示を設定する
                if (!WnC.mU(Reader.nO("showuser")))
				{
					sClient.l(list, "ShowUser", Reader.nO("showuser"));
					avf.i(Reader, sClient);
				}
                // タイトルが空でない場合は要求処理
                if (!WnC.mU(Reader.nO("title")))
				{
					sClient.l(list, "Title", Reader.nO("title"));
				}
                // 更新内容を確定
				avf.i(Reader, sClient);
			}
            // 要求処理がうまくいかなかった場合
            catch (Exception E)
			{
				avf.y(Reader, sClient, E);
				avf.w(Reader, E);
			}
			// 結果を設定
			Reader.CO("result", "success");
            // 行を書き込む
            Reader.ns();
		}
        // 接続解除処理
        public string FY()
        {
			return "";
		}
	}
}
