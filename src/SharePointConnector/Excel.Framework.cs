/*
 * Reads CSV text through a CsvParser. Initialize builds the parser from the input settings,
 * WriteChars feeds each block of characters to it, and Finish flushes the last record, turning any
 * failure into a ParseException with code "300". Rows go to a DatabaseRowSink unless a sink was
 * given to the constructor or a RowSinkBase is later passed to RegisterObserver, which replaces
 * the current sink.
 */
namespace SharePointConnector {
	/// <summary>
	/// Responsible for reading CSV-based schema, iterating over it, and posting row data.
	/// </summary>
	internal class CsvReader : ResponseDialect {
		private CsvParser parser;
		private RowSinkBase initialSink;
		/// <summary>
		/// The parser is still null when this constructor runs, so a non-null sink is kept
		/// and applied once Initialize builds the parser.
		/// </summary>
		public CsvReader(ConnectionContext context, RowSinkBase sink) : base(context) {
			if (sink != null) {
				initialSink = sink;
			}
		}
		public override void SetContentType(string contentType) {
		}
		public override void Initialize(ConnectionContext context) {
			string delimiter = AttributeMatcher.Coalesce(context.GetInput("Delimiter"), ",");
			bool trimSpaces = AttributeMatcher.ToBoolean(context.GetInput("TrimSpaces"), false);
			string rowDelimiter = context.GetInput("RowDelimiter");
			string quoteChar = AttributeMatcher.Coalesce(context.GetInput("QuoteChar"), "\"");
			string escapeChar = AttributeMatcher.Coalesce(context.GetInput("QuoteEscapeChar"), "\0");
			bool ignoreComments = AttributeMatcher.ToBoolean(context.GetInput("IgnoreCommentsAtStartOfFile"), true);
			if (AttributeMatcher.EqualsIgnoreCase(AttributeMatcher.Coalesce(context.GetInput("QuoteChar"), "\""), "NONE")) {
				quoteChar = "\0";
			}
			// The parser is built only once, so a second Initialize keeps the first settings. Only
			// the first character of the quote and escape strings is used. QuoteChar "NONE", in
			// any case, sets the quote character to the null character, the same as the escape
			// default.
			if (parser == null) {
				parser = new CsvParser((RowSinkBase)new DatabaseRowSink(context), delimiter, trimSpaces, rowDelimiter);
				parser.SetCommentsEnabled(ignoreComments);
				parser.SetQuoteChar(quoteChar[0]);
				parser.SetEscapeChar(escapeChar[0]);
				if (initialSink != null) {
					parser.SetSink(initialSink);
				}
			}
		}
		public override void RegisterObserver(object observer) {
			if (observer is RowSinkBase) {
				parser.SetSink((RowSinkBase)observer);
			}
		}
		public override void WriteRecords() {
		}
		public override void WriteChars(char[] buffer, int offset, int count) {
			parser.ProcessBlock(buffer, offset, count);
		}
		public override void Finish() {
			try {
				parser.FinishRecord();
			} catch (System.Exception ex) {
				throw new ParseException("300", AttributeMatcher.GetMessage(ex), ex);
			}
		}
	}
}
