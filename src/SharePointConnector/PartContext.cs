namespace SharePointConnector {
    /**
     * 読み込み結果を格納するクラス
     */
    internal class PartContext {
        /*字段*/internal SharedStringsReader2 SharedStrings;

        /*字段*/internal WorkbookSheetReader Workbook;

        /*字段*/internal StylesReader2 Styles;

        /*字段*/internal RelationshipsReader2 Relations;

        /*字段*/internal TablePartReader[] Tables;
    }
}
