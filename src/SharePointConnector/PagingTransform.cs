/*
 * Builds the next page URL. CountRow decides whether the page is full, and once it is, ProcessRow
 * keeps the key of each row it sees. Finish adds that key to the url setting as the UrlParam value
 * and hands the result to the page provider.
 */
namespace SharePointConnector {
	internal class PagingTransform : RowTransformBase {
		private string lastKey;
		private string keyAttribute;
		private string urlParam;
		private int pageSize;
		private int rowCount;
		public override void Initialize(ConnectionContext context) {
			keyAttribute = AttributeMatcher.gB(context.zH("KeyAttr"), "Id");
			this.urlParam = context.zH("UrlParam");
			this.rowCount = 0;
			pageSize = AttributeMatcher.go(context.zH(PageSizeKey), -1);
			hasMorePages = !AttributeMatcher.gS(context.zH("isSingleRow"), false);
		}
		public override void CountRow(JsonNodeBuilder row) {
			int count = this.rowCount + 1;
			this.rowCount = count;
			// With pageSize 50, rows 1 to 49 leave hasMorePages false, so ProcessRow runs only
			// from the 50th row on. The default of -1 makes every row count.
			hasMorePages = count >= pageSize;
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			lastKey = row.jlu(keyAttribute);
		}
		public override void Finish(ConnectionContext context) {
			string url = context.zH("url");
			if (!AttributeMatcher.DT(lastKey)) {
				string parameter = "&" + this.urlParam + "=";
				int position = url.IndexOf(parameter);
				string nextUrl = "";
				// When the url already has "&" + UrlParam + "=", the key follows the text that
				// StringHelper.f returns up to the end of that parameter. Otherwise text such as
				// "&after=60" is appended.
				if (position > 0) {
					nextUrl = StringHelper.f(url, 0, position + parameter.Length) + lastKey;
				} else {
					nextUrl = url + parameter + lastKey;
				}
				((PageProvider)context.zR("pageprovider")).jSk(nextUrl);
			}
		}
		public override bool ShouldContinue() {
			return hasMorePages;
		}
		internal bool hasMorePages = true;
		public PagingTransform() {
		}
		private static string PageSizeKey = "transform:pageSize";
	}
}
