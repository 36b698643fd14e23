/*
 * A message table whose Localize method swaps English connector messages for Japanese text when
 * the requested language matches ResourceHelper.F. One shared Instance holds the table, and
 * CreateException passes that Instance to ResourceHelper.D to build ConnectorExceptions.
 */
namespace SharePointConnector {
	using System;
	using System.IO;
	using System.Xml.Serialization;
	using EvdeFen.Sql;

	class ExcelMessages : ErrorBase {
		/// <summary>
		/// Keys are the exact English message texts, including their {0} and {1} placeholders.
		/// </summary>
		ValueMap<string, string> translations;

		/// <summary>
		/// Protected, so outside subclasses the table exists only through the static Instance.
		/// </summary>
		protected ExcelMessages() {
			translations = new ValueMap<string, string>();
			translations.MI(@"You must specify a sheet", @"シートを指定する必要があります");
			translations.MI(@"The RowId [{0}] is invalid.", @"無効なRowID[{0}]が見つかりました。");
			translations.MI(@"This Excel file version is not supported.", @"このバージョンのファイルはサポートされていません。");
			translations.MI(@"The handle was not specified.", @"接続IDを指定する必要があります。");
			translations.MI(@"No cells specified", @"""excelUpdateRow""で属性""cell#""が必要です。");
			translations.MI(@"The cells and values must match.", @"セルと値が一致する必要があります。");
			translations.MI(@"Sheet is invalid: {0}", @"シートは無効です：{0}");
			translations.MI(@"The cell name cannot be null", @"セル名をnullにすることはできません");
			translations.MI(@"File exists and overwrite was set to false.", @"ファイルが存在し、上書きがfalseに設定されました。");
			translations.MI(@"The row count to delete from the document was not a positive integer.", @"ドキュメントから削除する行数には、正の値を指定する必要があります。");
			translations.MI(@"Enable SupportEnhancedSQL to support queries.", @"クエリーをサポートするには、SupportEnhancedSQLを有効にしてください。");
			translations.MI(@"The operation to execute was not specified.", @"executeOperationに対して操作が指定されていませんでした。");
			translations.MI(@"The operation [{0}] is not supported.", @"操作[{0}]はサポートされていません。");
			translations.MI(@"You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", @"接続するExcelファイルを指定する必要があります。");
			translations.MI(@"Test connection failed: {0}", @"接続テストに失敗しました:{0}");
			// Entries with an empty translation make Localize keep the English text.
			translations.MI(@"The stream data could not be modified", @"");
			translations.MI(@"The creating ExcelDoc action failed", @"");
			translations.MI(@"The retrieving columns operation failed.", @"");
			translations.MI(@"The open operation failed.", @"");
			translations.MI(@"The stream data could not be reopen.", @"");
			translations.MI(@"The cell[{0}:{1}] could not be accessed. Please use the Doc Mode.", @"");
			translations.MI(@"The ""{0}"" method is not supported.", @"");
			translations.MI(@"The ""{0}"" columnName is invalid.", @"");
			// Entries whose translation equals the key yield the same text in either language.
			translations.MI(@"The selected range is out of the index.", @"The selected range is out of the index.");
			translations.MI(@"The ""{0}"" sheet already exists.", @"The ""{0}"" sheet already exists.");
			translations.MI(@"The ""{0}"" sheet does not exist", @"The ""{0}"" sheet does not exist");
			translations.MI(@"Error parsing {0} value [{1}].", @"Error parsing {0} value [{1}].");
			translations.MI(@"Downloading the excel file failed. Error: {0}", @"Downloading the excel file failed. Error: {0}");
			translations.MI(@"The value ""{0}"" is not supported in the URI.", @"The value ""{0}"" is not supported in the ProviderExcel.");
		}
        
        /// <summary>
        /// Returns b unchanged unless a equals ResourceHelper.F and the table holds a non-empty entry
        /// for b; placeholders such as {0} are kept as they are for later formatting.
        /// </summary>
        public string Localize(string a, string b) {
			string c = b;
			if (a.Equals(ResourceHelper.F)) {
				// The lookup uses the unformatted text, so callers must pass the message exactly
				// as it appears in the table before any arguments are filled in.
				string d = translations.D(b);
				if (!AttributeMatcher.IsNullOrEmpty(d)) {
					c = d;
				}
			}
			return c;
		}
        
        /// <summary>
        /// Hands the shared Instance, the category a, the message b and the format arguments c to
        /// ResourceHelper.D. Callers throw the returned exception themselves.
        /// </summary>
        public static ConnectorException CreateException(string a, string b, params object[] c) {
			return ResourceHelper.D(Instance, a, b, c);
		}
        /// <summary>
        /// Created once, when the class is first used, and shared by every caller.
        /// </summary>
        public static ExcelMessages Instance = new ExcelMessages();
	}
}
