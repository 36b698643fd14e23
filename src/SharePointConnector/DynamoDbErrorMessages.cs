/*
 * Holds translations of the connector's DynamoDB error and status messages, keyed by their English
 * text, and serves them through one shared Instance. Localize returns the translated text only for
 * the locale equal to ResourceHelper.F, and only when a non-empty translation exists; otherwise
 * the English text comes back unchanged. FormatMessage and CreateException both hand their format
 * and arguments, together with Instance, to ResourceHelper.D. AwsRegionMapper.ValidateRegion
 * builds its error text and exception through these two helpers.
 */
namespace SharePointConnector
{
    using System;


    using System.Xml.Serialization;

    using System.Data.Common;

    internal class DynamoDbErrorMessages : ResourceBase
    {
        
        /// <summary>
        /// Keyed by the exact English message text, including any {0} and {1} placeholders, so a
        /// lookup only hits when the text matches character for character. The values keep the same
        /// placeholders.
        /// </summary>
        private ValueMap<string, string> translations = null;

        protected internal DynamoDbErrorMessages() : base()
        {
            this.translations = new ValueMap<string, string>();
            this.translations.MI("SELECT statement was not specified.", "SELECTステートメントが指定されていません。");
            this.translations.MI("No items found.", "項目が見つかりませんでした。");
            this.translations.MI("You must input an equal number of AttributeDefinitions_AttributeName and AttributeDefinitions_AttributeType.", "attributedefinitions_attributenameとattributedefinitions_attributetypeの同数を入力する必要があります。");
            this.translations.MI("An equal number of inputs for each of the GlobalSecondaryIndexes must be specified.", "各GlobalSecondaryIndexesに対して同数の入力を指定する必要があります。");
            this.translations.MI("At least one primary key must be specified and no more than two can be specified. If more keys are needed, insert them as GlobalSecondaryIndexes or LocalSecondaryIndexes.", "1個以上のプライマリキーを指定する必要がありますが、2個以上のプライマリキーを指定できません。2個以上のキーが必要な場合は、GlobalSecondaryIndexesまたはLocalSecondaryIndexesとしてご入力ください。");
            this.translations.MI("An equal number of primary attribute names and key types must be specified.", "プライマリ属性名とキー型の同数を指定する必要があります。");
            this.translations.MI("An equal number of inputs for each of the LocalSecondaryIndexes must be specified.", "各LocalSecondaryIndexesに対して同数の入力を指定する必要があります。");
            this.translations.MI("The input value type of {0} is invalid. Only the value types of B, BS, S, SS, N, and NS are available.", "入力した{0}の値型は無効です。B、BS、S、SS、N、NSの値型だけが利用可能です。");
            this.translations.MI("At least one attribute must be specified. A value and value type must be specified for each input attribute.", "1つ以上の属性を指定する必要があります。入力した各属性に対する値と値型を指定する必要があります。");
            this.translations.MI("A value and value type must be specified for each input ExclusiveStartKey.", "入力した各exclusivestartkeyに対する値と値型を指定する必要があります。");
            this.translations.MI("Both ReadCapacityUnits and WriteCapacityUnits must be specified in order to update Provisioned Throughput for the table.", "テーブル用のProvisioned Throughputを更新するには、ReadCapacityUnitsとWriteCapacityUnitsの両方を指定する必要があります。");
            this.translations.MI("This operation is not supported for the GAE platform.", "この動作はGAEプラットフォームでサポートされていません。");
            this.translations.MI("Invalid sort option", "無効なソートオプション。");
            this.translations.MI("Sort option cannot be inverted", "ソートオプションを反転できません。");
            this.translations.MI("The number of input parameter names (param_name) must match the number of parameter values (param_value)", "パラメーター名（param_name）のエントリ数はパラメーター値（param_value）のエントリ数と同じでなければなりません。");
            this.translations.MI("Unable to determine the name of the temporary table used to perform the batch operation.", "バッチ操作の実行に使用する一時テーブルの名前を特定できません。");
            this.translations.MI("An Access Key must be specified.", "アクセスキーを指定する必要があります。");
            this.translations.MI("A Secret Key must be specified.", "シークレットキーを指定する必要があります。");
            this.translations.MI("Invalid JSON input for the column {0}. Input the array in JSON format with no child elements.", "列{0}のJSON入力が無効です。子要素を持たないJSON形式の配列を入力してください。");
            this.translations.MI("Multiple values returned for a single-value column.", "単一値の列に対して複数の値が返されました。");
            this.translations.MI("OR is not available: DynamoDB supports combining conditions with only the AND operator.", "OR演算子は使用できません。DynamoDBは、AND演算子を使用した条件の組み合わせだけをサポートします。");
            this.translations.MI("An array column must be filtered by the CONTAINS or BETWEEN keyword.", "配列列は、CONTAINSまたはBETWEENキーワードによってフィルター処理する必要があります。");
            this.translations.MI("No tables found. Please check your connection settings.", "テーブルがありません。接続設定を確認してください。");
            this.translations.MI("The conditions for an update must use the = or IS operator. More advanced conditions are not supported by DynamoDB.", "更新の条件には、=またはIS演算子を使用する必要があります。DynamoDBは、これより高度な条件をサポートしていません。");
            // This entry maps the message to itself, so the unknown-region text reads the same in
            // both locales.
            this.translations.MI("Unknown region [{0}], please select one of the following: [{1}].", "Unknown region [{0}], please select one of the following: [{1}].");
            
        }
		
		/// <summary>
		/// locale is compared with Equals, so it must be non-null and match ResourceHelper.F
		/// exactly, case included; any other locale gets text back as given.
		/// </summary>
		public string Localize(string locale, string text) {
            string ret_ = text ;
            if (locale.Equals(ResourceHelper.F))
            {
                string translated = this.translations.D(text) ;
                // An entry that comes back empty under AttributeMatcher.IsNullOrEmpty leaves the original
                // text in place.
                if (!AttributeMatcher.IsNullOrEmpty(translated))
                {
                    ret_ = translated ;
                }
            }
            return ret_;
        }

        
        /// <summary>
        /// AwsRegionMapper.ValidateRegion uses this to fill the unknown-region template with the
        /// region and the list of accepted names.
        /// </summary>
        public static string FormatMessage(string format, params object[] args)
        {
            return ResourceHelper.D(Instance, format, args);
        }


        /// <summary>
        /// code is passed on unchanged, for example 400 from ValidateRegion.
        /// </summary>
        public static ParseException CreateException(string code, string format, params object[] args)
        {
            return ResourceHelper.D(Instance, code, format, args);
        }

        /// <summary>
        /// Created once when the type is initialized. It is the instance that both static helpers
        /// pass on, so its translations map is shared by all of their callers.
        /// </summary>
        public static DynamoDbErrorMessages Instance = new DynamoDbErrorMessages(); 
        
    }


}
