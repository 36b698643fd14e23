/*
 * Keeps a table of message translations, used through one shared static instance H. The
 * constructor fills the table once. k returns the stored translation for one locale. l hands H,
 * together with the key, the default text and the arguments, to WSS.M.
 */
using System;
using EvdeFen.Sql;
namespace rxo220k {
internal class Iym : WyU {
/// <summary>
/// Maps each original message, placeholders such as {0} included, to its translated form. Keys are
/// the exact English texts used as messages.
/// </summary>
private JIR<string, string> translations;
protected Iym() {
this.translations = new JIR<string, string>();
this.translations.hn("You must specify a sheet", "シートを指定する必要があります");
this.translations.hn("The RowId [{0}] is invalid.", "無効なRowID[{0}]が見つかりました。");
this.translations.hn("This Excel file version is not supported.", "このバージョンのファイルはサポートされていません。");
this.translations.hn("The handle was not specified.", "接続IDを指定する必要があります。");
this.translations.hn("No cells specified", "\"excelUpdateRow\"で属性\"cell#\"が必要です。");
this.translations.hn("The cells and values must match.", "セルと値が一致する必要があります。");
this.translations.hn("Sheet is invalid: {0}", "シートは無効です：{0}");
this.translations.hn("The cell name cannot be null", "セル名をnullにすることはできません");
this.translations.hn("File exists and overwrite was set to false.", "ファイルが存在し、上書きがfalseに設定されました。");
this.translations.hn("The row count to delete from the document was not a positive integer.", "ドキュメントから削除する行数には、正の値を指定する必要があります。");
this.translations.hn("Enable SupportEnhancedSQL to support queries.", "クエリーをサポートするには、SupportEnhancedSQLを有効にしてください。");
this.translations.hn("The operation to execute was not specified.", "executeOperationに対して操作が指定されていませんでした。");
this.translations.hn("The operation [{0}] is not supported.", "操作[{0}]はサポートされていません。");
this.translations.hn("You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", "接続するExcelファイルを指定する必要があります。");
this.translations.hn("Test connection failed: {0}", "接続テストに失敗しました:{0}");
// The entries from here on carry no Japanese text. Some are empty and some repeat the English key;
// the last differs from its key only in wording.
this.translations.hn("The stream data could not be modified", "");
this.translations.hn("The creating ExcelDoc action failed", "");
this.translations.hn("The retrieving columns operation failed.", "");
this.translations.hn("The open operation failed.", "");
this.translations.hn("The stream data could not be reopen.", "");
this.translations.hn("The cell[{0}:{1}] could not be accessed. Please use the Doc Mode.", "");
this.translations.hn("The \"{0}\" method is not supported.", "");
this.translations.hn("The \"{0}\" columnName is invalid.", "");
this.translations.hn("The selected range is out of the index.", "The selected range is out of the index.");
this.translations.hn("The \"{0}\" sheet already exists.", "The \"{0}\" sheet already exists.");
this.translations.hn("The \"{0}\" sheet does not exist", "The \"{0}\" sheet does not exist");
this.translations.hn("Error parsing {0} value [{1}].", "Error parsing {0} value [{1}].");
this.translations.hn("Downloading the excel file failed. Error: {0}", "Downloading the excel file failed. Error: {0}");
this.translations.hn("The value \"{0}\" is not supported in the URI.", "The value \"{0}\" is not supported in the ProviderExcel.");
}
/// <summary>
/// Translate the message text based on Locale
/// </summary>
/// <param name="loc">Locale</param>
/// <param name="text">Original message</param>
public string k(string loc, string text) {
string result = text;
if (loc.Equals(WSS.i)) {
string translated = this.translations.q(text);
if (!WnC.mU(translated)) {
result = translated;
}
}
return result;
}
/// <summary>
/// Creates an exception for a specific key whose message is translated.
/// </summary>
public static IDH l(string Key, string DefaultValue, params object[] args) {
return WSS.M(H, Key, DefaultValue, args);
}
/// <summary>
/// Shared instance used by l. It is created once, when the class is first used, so the table is
/// filled a single time.
/// </summary>
public static Iym H = new Iym();
}
}// class Iym
