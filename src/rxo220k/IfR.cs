/*
 * Lists site templates. FI clears Templates, runs the azI handler created with this instance, and
 * after avf.i writes a row for each collected Ifl entry. Of the avS callback methods here, only QU
 * has a body. It stores a name and a description, which WriteTemplate writes as template and
 * description and also passes to CX.
 */
using System.Data.Common;
namespace rxo220k
{
	// サイトテンプレートの一覧を取得
	class IfR : IXl, avS
	{
		private Jlf Templates = new Jlf();
		private azI rspSS;
		private IDn rspResultSet;
		// テンプレートの一覧を取得して結果行に書き込む
		public void FI(IDn Param)
		{
			this.rspResultSet = Param;

            // ハンドラを作成して初期化
            this.rspSS = new azI(this);
            avf.N(Param, this.rspSS);

            // プラットフォームのHTTPクライアントを使用する場合の設定
            if (WnC.r())
			{
				WnC.Wu(Param, null);
				this.rspSS.gl("UsePlatformHTTPClient=true");
			}

            // テンプレートの取得
            this.Templates.Clear();
			try
			{
                this.rspSS.c();
			}
			catch (avI ex)
			{
				avf.y(Param, this.rspSS, ex);
				avf.w(Param, ex);
			}
			catch (IDH idhException)
			{
				avf.y(Param, this.rspSS, idhException);
				throw;
			}
			avf.i(Param, this.rspSS);
			// Rows are written only after avf.i, so no template row is emitted on the IDH path
			// that rethrows.
			for (int i = 0; i < this.Templates.N(); i++)
			{
				this.WriteTemplate((Ifl)this.Templates.y(i));
			}
		}
        public void IC(int code, string description)
		{
		}
		public void Pn(string name, string url, string description, bool enabled, string id)
		{
		}
		public void PF(string name, string url, string title, string id, string value)
		{
		}
		public void PU(string name, string description, string title, string url, int count)
		{
		}
		public void P(string id, int index, int level, string name, string title, string url, string parentId, int count, string value)
		{
		}
		public void II(string version, string description)
		{
		}
        // テンプレートを一覧に追加する
        public void QU(string webTemplate, string name, string displayName, string description)
		{
			// webTemplate and displayName are not kept. Only name and description reach the
			// result.
			Ifl ifl = new Ifl(name, description);
			this.Templates.Add(ifl);
		}
        // 接続解除処理
        public string FY()
		{
			return "";
		}

        // テンプレートを結果行として書き込む
        private void WriteTemplate(Ifl template)
		{
			if (template == null)
			{
				return;
			}
			this.rspResultSet.CO("template", template.e);
			this.rspResultSet.CO("description", template.s);
			this.rspResultSet.CX(template.e, template.s);
		}
	}
}
