using System;

namespace SharePointConnector
{
    /// <summary>
    /// Japanese translations keyed by the exact English message text. A message is translated only
    /// when it matches a key character for character, including the "{0}" placeholders.
    /// </summary>
    internal class SharePointErrorMessages : ErrorBase
    {
        /// <summary>
        /// Shared instance passed to ErrorFactory by Format and CreateException, so every message
        /// from this file goes through Localize.
        /// </summary>
        public static SharePointErrorMessages Instance = new SharePointErrorMessages();
        /// <summary>
        /// Keys are the English messages exactly as callers pass them, so any change to a caller's
        /// message text must also be made to its key here.
        /// </summary>
        private LookupTable<string, string> translations;
        /// <summary>
        /// Every instance builds its own table, so Instance is the one meant for shared use.
        /// </summary>
        protected internal SharePointErrorMessages() : base()
        {
            translations = new LookupTable<string, string>();
            // In each pair, the first string is the English key and the second is the text
            // returned for the translated language. A key has to keep its "{0}" and "{1}"
            // placeholders as written, or the caller's message will not match it.
            translations.MI("URL is null or empty.", "URL が null または空です。");
            translations.MI("The new attachment URL could not be retrieved: {0}", "新しい添付ファイルのURLが取得できませんでした: {0}");
            translations.MI("The local filename is invalid.", "指定されたローカルファイル名が無効です。");
            translations.MI("Your parameter names and values must contain the same number of entries.", "パラメータ名のエントリ数はパラメータ値のエントリ数と同じでなければなりません。");
            translations.MI("This operation is not supported in the GAE platform.", "この操作はGAEプラットフォームでサポートされていません。");
            translations.MI("Invalid URL: {0}", "無効なURL: {0}");
            translations.MI("The remote file must be specified.", "リモートファイルを指定する必要があります!");
            translations.MI("The user, password, or site URL cannot be empty.", "ユーザー、パスワード、またはWebサイトのURLを空にすることはできません。");
            translations.MI("The site URL cannot be empty.", "WebサイトのURLを空にすることはできません。");
            translations.MI("Each MetadataName must have a corresponding MetadataValue.", "各MetadataNameに対応するMetadataValueを指定する必要があります。");
            translations.MI("To perform Single Sign On, you must use the NTLM or NEGOTIATE Auth Scheme.", "NTLMとNEGOTIATE認証方式でシングルなサインオンのみを使用することができます。");
            translations.MI("You must either set a password, provide an auth cookie, or enable SSO to connect to SharePoint.", "SharePointに接続するには、パスワードの設定、認証クッキーの設定、SSOの有効化のいずれかを行う必要があります。");
            translations.MI("You must either set an auth cookie or specify a username and password to connect to SharePoint Online.", "SharePointオンラインに接続するには、認証クッキーを設定するか、またはユーザー名とパスワードを指定する必要があります。");
            translations.MI("You must specify the Location connection string property or specify the Schema Directory where the schema file will be written.", "Location接続文字列プロパティを指定するか、またはスキーマファイルが書き込まれるSchemaDirectoryを指定する必要があります。");
            translations.MI("The list must be specified.", "リストを指定する必要があります。");
            // Placeholder indexes point to the same args in both texts, so a translation may
            // reorder them. Here the Japanese puts {1} before {0}, so with args ("Id", "Tasks")
            // "Tasks" comes first.
            translations.MI("Specify the {0} to delete data from {1}.", "{1}からデータを削除するためには、{0}を指定します。");
            translations.MI("The list in which the item is to be inserted must be specified.", "項目が挿入されるリストを指定する必要があります。");
            // This key has two spaces after "column". A caller's message matches it only with the
            // same spacing.
            translations.MI("Specify the {0} column  to update data in the {1} table.", "{1}テーブルにデータを更新するためには、{0}列を指定します。");
            translations.MI("Invalid Id.", "無効なID。");
            translations.MI("A taxonomy field with the name {0} could not be located.", "{0}という分類法フィールドが見つかりませんでした。");
            translations.MI("Unsupported operator in filter criteria: [{0}]", "フィルタ基準にサポートされていない演算子があります: [{0}]");
            translations.MI("There may be additional results to return that were missed by the query. Specify a higher page size to get all results.", "クエリによって返さない結果があるかもしれません。すべての結果を取得するためには、より大きなページサイズを指定してください。");
            translations.MI("The request to SharePoint Online could not be authenticated. {0}", "The request to SharePoint Online could not be authenticated. {0}");
            translations.MI("The authentication cookie could not be retrieved from SharePoint Online.", "The authentication cookie could not be retrieved from SharePoint Online. {0}");
            translations.MI("The table name is required", "The table name is required");
            translations.MI("The File connection property is required", "The File connection property is required");
            translations.MI("The connection Id does not exist.", "The connection Id does not exist.");
            translations.MI("The URL is required", "The URL is required");
            translations.MI("Connection set property error, Property: {0} , Value: {1}", "Connection set property error, Property: {0} , Value: {1}");
            translations.MI("Connection set property failed.", "Connection set property failed.");
            translations.MI("The XML could not be parsed: {0}", "The XML could not be parsed: {0}");
            translations.MI("Retrieving SharePoint host name failed.", "Retrieving SharePoint host name is failed.");
            translations.MI("Retrieving SharePoint realm failed.", "Retrieving SharePoint realm is failed.");
            translations.MI("The {0} column is not found.", "The {0} column is not found.");
            translations.MI("The {0} query is invalid. Error: {1}", "The {0} query is invalid. Error: {1}");
            translations.MI("The value in set clause could not be evaluated.", "The value in set clause could not be evaluated.");
            translations.MI("The column in set clause MUST be the general column.", "The column in set clause MUST be the general column.");
            translations.MI("The statement is not an UPDATE statement.", "The statement is not the update statement.");
            translations.MI("The '{0}' table is not supported in REST API.", "The '{0}' table is not supported in REST API.");
            translations.MI("The batch operation is not supported for the '{0}' table.", "The batch operation does not support for the '{0}' table.");
            translations.MI("Both a List and an ItemId must be specified to return Attachments.", "添付ファイルを返すには、ListとItemIdの両方を指定する必要があります。");
            translations.MI("Both a List and an ColumnName must be specified to return GetValidTerms.", "Both a List and an ItemId must be specified to return GetValidTerms.");
            translations.MI("The List must be specified to return Views.", "クエリで要求するビューの基になるリストを指定してください。");
        }

        /// <summary>
        /// A null language throws a NullReferenceException from Equals, so callers must pass a
        /// non-null value. A null message is handed to the lookup as is.
        /// </summary>
        public string Localize(string language, string message)
        {
            // Starts from the original text so every path that does not translate still returns
            // something usable.
            string localstr = message;
            // Only the language equal to ResourceHelper.F is translated. Any other language, an
            // unknown message or an empty translation returns the message unchanged.
            if (language.Equals(ResourceHelper.F))
            {
                string lmstr = translations.D(message);
                if (!AttributeMatcher.IsNullOrEmpty(lmstr))
                {
                    localstr = lmstr;
                }
            }
            return localstr;
        }

        public static string Format(string msg, params object[] args)
        {
            // The arguments go along with msg unchanged, so msg must be the untranslated key, not
            // text that is already formatted.
            return ResourceHelper.D(Instance, msg, args);
        }
        public static ConnectorException CreateException(string code, string msg, params object[] args)
        {
            // The code is passed through unchanged; only msg is looked up against the keys above.
            return ResourceHelper.D(Instance, code, msg, args);
        }
    }
}
