/*
 * Extends IGH for document library items by asking for four extra columns and copying their ows_
 * values into result columns after the base handling.
 */
using System.Data.Common;
namespace rxo220k
{
	// ドキュメントライブラリからドキュメントを取得する場合の追加情報
	class IGt : IGH, IXl
	{
        // 空の文字列を返す
        protected internal override string UP()
		{
			return "";
		}
		protected internal override string UQ()
		{
            // ドキュメントライブラリの取得時に追加で取得するカラム
            return "_SourceUrl,File_x0020_Size,File_x0020_Type,_CheckinComment";
		}
		// ドキュメントの追加列を結果行に設定
		public override void Uj(IDn ConnResult)
		{
			// 親クラスの処理を実行
			base.Uj(ConnResult);
			IDt reader = ConnResult.nW();
			// webimageurl is taken from ows_encodedabsurl, which is not one of the columns listed
			// in UQ.
			reader.CR("webimageurl", reader.nk("ows_encodedabsurl"));
			reader.CR("sourceurl", reader.nk("ows_sourceurl"));
			reader.CR("filesize", IGH.d(reader.nk("ows_file_x0020_size")));
			reader.CR("filetype", reader.nk("ows_file_x0020_type"));
			reader.CR("checkincomment", IGH.d(reader.nk("ows_checkincomment")));
            // 行を書き込む
            ConnResult.ns();
		}
	}
}
