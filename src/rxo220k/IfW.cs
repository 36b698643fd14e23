/*
 * Reads the version history of one file in a document library through an avt handler and writes a
 * row for each version. The library defaults to Shared Documents and file is required. The
 * operation is refused when WnC.r() holds. After x and avf.i, FI reads each version by index and
 * copies its comments, createby, date, size, url and version, plus the file and library. The Q and
 * U callbacks are empty, so rows come only from the loop.
 */
using System;
using System.Data.Common;
namespace rxo220k
{
	// サーバファイルのバージョン履歴を取得する
	class IfW : IXl, avD
	{
		private IDn Reader;
		// コネクタフレームワークの要求処理
		public void FI(IDn Params)
		{
			Reader = Params;
            
            // ハンドラを作成して初期化
            avt sideNavigationRESTApiHandler = new avt((object)this);
            avf.N(Params, sideNavigationRESTApiHandler);

            // GAEプラットフォームはサポートしていない
            if (WnC.r())
			{
				throw IfK.M("SharePoint Exception", "This operation is not supported in the GAE platform.", new object[0]);
			}

            // ライブラリ名を取得（既定はShared Documents）
            string fileDirRef = Params.nO("library");
			// WnC.Es supplies Shared Documents as the fallback when library is not given.
			fileDirRef = WnC.Es(fileDirRef, "Shared Documents");

            // ファイルの指定を確認
            avf.M("file", Params);
			sideNavigationRESTApiHandler.e(fileDirRef);
			string text = Params.nO("file");

            // ファイル履歴の取得
            try
            {
				sideNavigationRESTApiHandler.x(text);
				avf.i(Params, sideNavigationRESTApiHandler);
				// M() bounds the loop and M(i) supplies the version, which also serves as id and
				// forms part of the CX label, for example a.docx version: 2.0.
				for (int i = 0; i < sideNavigationRESTApiHandler.M(); i++)
				{
					// コメントの取得
					Params.CO("comments", sideNavigationRESTApiHandler.a(i));
                    // ファイル履歴の更新者名の取得
                    Params.CO("createby", sideNavigationRESTApiHandler.r(i));
					// ファイル履歴の更新日の取得
					Params.CO("date", sideNavigationRESTApiHandler.K(i));
					Params.CO("size", string.Concat((object)sideNavigationRESTApiHandler.N(i)));
					Params.CO("url", sideNavigationRESTApiHandler.o(i));
					Params.CO("version", sideNavigationRESTApiHandler.M(i));
					Params.CO("file", text);
					Params.CO("library", fileDirRef);
					Params.CO("id", sideNavigationRESTApiHandler.M(i));
					Params.CX(text + " version: " + sideNavigationRESTApiHandler.M(i), null);
				}
            }
            // 要求処理中にエラーが発生した場合の処理
            catch (Exception ex)
            {
				avf.y(Params, sideNavigationRESTApiHandler, ex);
				avf.w(Params, ex);
			}
		}
        // 接続解除処理
        public string FY()
		{
			return "";
		}
		public void Q(string name, string url, string createdBy, string modified, string size, string comments, string version, bool isCurrent)
		{
		}
		public void U(string name, string url, string createdBy, long size, string comments, string version)
		{
		}
	}
}
