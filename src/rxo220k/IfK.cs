/*
 * Supplies translated messages and message-based exceptions through the shared instance h. The
 * constructor fills a table keyed by English message text. Many entries carry Japanese text, and
 * others repeat English. k uses the table only for the WSS.i language. The static N and M pass h,
 * together with their arguments, to WSS.e and WSS.M.
 */
using System;
namespace rxo220k
{
	// メッセージ処理
	class IfK : WyU
	{
		// ローカライザー
		private JIR<string, string> localizer;

		protected internal IfK()
		{
            // 日本語のメッセージを登録
            localizer = new JIR<string, string>();
            // The first argument of each call is the English message and the second is the text k
            // can return in its place. Placeholders such as {0} appear in both texts, so later
            // formatting still finds its slots.
            localizer.hn("URL is null or empty.", "URL が null または空です。");
			localizer.hn("The new attachment URL could not be retrieved: {0}", "新しい添付ファイルのURLが取得できませんでした: {0}");
			localizer.hn("The local filename is invalid.", "指定されたローカルファイル名が無効です。");
			localizer.hn("Your parameter names and values must contain the same number of entries.", "パラメータ名のエントリ数はパラメータ値のエントリ数と同じでなければなりません。");
			localizer.hn("This operation is not supported in the GAE platform.", "この操作はGAEプラットフォームでサポートされていません。");
			localizer.hn("Invalid URL: {0}", "無効なURL: {0}");
			localizer.hn("The remote file must be specified.", "リモートファイルを指定する必要があります!");
			localizer.hn("The user, password, or site URL cannot be empty.", "ユーザー、パスワード、またはWebサイトのURLを空にすることはできません。");
			localizer.hn("The site URL cannot be empty.", "WebサイトのURLを空にすることはできません。");
			localizer.hn("Each MetadataName must have a corresponding MetadataValue.", "各MetadataNameに対応するMetadataValueを指定する必要があります。");
			localizer.hn("To perform Single Sign On, you must use the NTLM or NEGOTIATE Auth Scheme.", "NTLMとNEGOTIATE認証方式でシングルなサインオンのみを使用することができます。");
			localizer.hn("You must either set a password, provide an auth cookie, or enable SSO to connect to SharePoint.", "SharePointに接続するには、パスワードの設定、認証クッキーの設定、SSOの有効化のいずれかを行う必要があります。");
			localizer.hn("You must either set an auth cookie or specify a username and password to connect to SharePoint Online.", "SharePointオンラインに接続するには、認証クッキーを設定するか、またはユーザー名とパスワードを指定する必要があります。");
			localizer.hn("You must specify the Location connection string property or specify the Schema Directory where the schema file will be written.", "Location接続文字列プロパティを指定するか、またはスキーマファイルが書き込まれるSchemaDirectoryを指定する必要があります。");
			localizer.hn("The list must be specified.", "リストを指定する必要があります。");
			// The placeholder order differs between the two texts here, with {1} first in the
			// Japanese, so the values must be filled by position number and not by order of
			// appearance.
			localizer.hn("Specify the {0} to delete data from {1}.", "{1}からデータを削除するためには、{0}を指定します。");
			localizer.hn("The list in which the item is to be inserted must be specified.", "項目が挿入されるリストを指定する必要があります。");
			localizer.hn("Specify the {0} column  to update data in the {1} table.", "{1}テーブルにデータを更新するためには、{0}列を指定します。");
			localizer.hn("Invalid Id.", "無効なID。");
			localizer.hn("A taxonomy field with the name {0} could not be located.", "{0}という分類法フィールドが見つかりませんでした。");
			localizer.hn("Unsupported operator in filter criteria: [{0}]", "フィルタ基準にサポートされていない演算子があります: [{0}]");
			localizer.hn("There may be additional results to return that were missed by the query. Specify a higher page size to get all results.", "クエリによって返さない結果があるかもしれません。すべての結果を取得するためには、より大きなページサイズを指定してください。");
			localizer.hn("The request to SharePoint Online could not be authenticated. {0}", "The request to SharePoint Online could not be authenticated. {0}");
			localizer.hn("The authentication cookie could not be retrieved from SharePoint Online.", "The authentication cookie could not be retrieved from SharePoint Online. {0}");
			localizer.hn("The table name is required", "The table name is required");
			localizer.hn("The File connection property is required", "The File connection property is required");
			localizer.hn("The connection Id does not exist.", "The connection Id does not exist.");
			localizer.hn("The URL is required", "The URL is required");
			localizer.hn("Connection set property error, Property: {0} , Value: {1}", "Connection set property error, Property: {0} , Value: {1}");
			localizer.hn("Connection set property failed.", "Connection set property failed.");
			localizer.hn("The XML could not be parsed: {0}", "The XML could not be parsed: {0}");
			localizer.hn("Retrieving SharePoint host name failed.", "Retrieving SharePoint host name is failed.");
			localizer.hn("Retrieving SharePoint realm failed.", "Retrieving SharePoint realm is failed.");
			localizer.hn("The {0} column is not found.", "The {0} column is not found.");
			localizer.hn("The {0} query is invalid. Error: {1}", "The {0} query is invalid. Error: {1}");
			localizer.hn("The value in set clause could not be evaluated.", "The value in set clause could not be evaluated.");
			localizer.hn("The column in set clause MUST be the general column.", "The column in set clause MUST be the general column.");
			localizer.hn("The statement is not an UPDATE statement.", "The statement is not the update statement.");
			localizer.hn("The '{0}' table is not supported in REST API.", "The '{0}' table is not supported in REST API.");
			localizer.hn("The batch operation is not supported for the '{0}' table.", "The batch operation does not support for the '{0}' table.");
			localizer.hn("Both a List and an ItemId must be specified to return Attachments.", "添付ファイルを返すには、ListとItemIdの両方を指定する必要があります。");
			localizer.hn("Both a List and an ColumnName must be specified to return GetValidTerms.", "Both a List and an ItemId must be specified to return GetValidTerms.");
			localizer.hn("The List must be specified to return Views.", "クエリで要求するビューの基になるリストを指定してください。");
		}
        // メッセージを翻訳する
        public string k(string language, string message)
		{
			// The original message is returned unless a replacement is found, so other languages
			// and messages without an entry pass through as given.
			string result = message;
            // 値がJapaneseの場合は日本語として扱う
            if (language.Equals(WSS.i))
			{
				string value = localizer.q(message);
				// When WnC.mU holds for the lookup result, the original message is kept.
				if (!WnC.mU(value))
				{
					result = value;
				}
			}
			return result;
		}
		// 上記のメッセージ処理を使用してメッセージを整形
		public static string N(string message, params object[] values)
		{
			// Ifa calls this with "The List must be specified to return Views.", which is one of
			// the keys in the table above.
			return WSS.e(h, message, values);
		}
		// 例外情報の結果型を作成して返す
		public static IDH M(string F, string message, params object[] values)
		{
			// Builds the IDH but does not throw it, so callers write throw IfK.M(...). F is passed
			// through as the first argument, for example "SharePointException" or "500".
			return WSS.M(h, F, message, values);
		}
		// IfK型のインスタンスhを作成（シングルトン）
		public static IfK h = new IfK();
	}
}
