/*
 * Holds the settings for an EDI read or write run and the format object they configure, which is
 * chosen by a numeric EDI standard. It also owns a schema holder that loads schemas using the
 * stored loop, root, version, type and dictionary settings. String-keyed options arrive through
 * GetOrSetOption, which either reports a value as text or routes it to the matching setter,
 * handing unknown keys to the base class. Setters store a value and push it to the current format
 * where that format kind holds it. Validation problems reach ReportError, which writes, throws or
 * ignores them depending on the error level.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System;

namespace SharePointConnector{
	internal class LoopProcessor : SmimeEncoderBase, IErrorReporter {
		private int ediStandard;
		private int schemaFormat;
		private bool dateSixDigits;
		private int commentMode;
		/// <summary>
		/// 1 forwards errors to WriteSegment, 2 throws, and any other value ignores them; see
		/// SetValidationLevel.
		/// </summary>
		private int errorLevel = 1;
		private string loopIdentifier = "Loop";
		private string rootElement = "";
		private string schemaVersion = "";
		private string schemaType = "";
		private string dictionaryFile = "";
		private bool isaRepetition = true;
		private bool allowSpaceDelimiter = true;
		private bool checkQualifiers = true;
		private bool outputComments = true;
		private string jsonPrefix = "";
		private SchemaHolder schemaHolder = new SchemaHolder();
		/// <summary>
		/// Starts as an X12Reader built without the stored options; SetEdiStandard replaces it.
		/// </summary>
		private IEdiFormat format = new X12Reader();

		public LoopProcessor(object k) : base(k) { }

		public string GetWriterName() {
			return this.format.GetName();
		}
		public int GetEdiStandard() {
			return this.ediStandard;
		}
		/// <summary>
		/// Builds a new format object for the code, so any state held by the previous one is lost.
		/// Codes 0, 2 and 6 copy the stored options into the new object, 1 copies only the
		/// qualifier check, and 3, 4, 5 and 7 take none. An unknown code keeps the old format but
		/// still records the code, which the option setters then use to decide which type to cast
		/// the format to.
		/// </summary>
		public virtual void SetEdiStandard(int k) {
			this.ediStandard = k;
			switch (this.ediStandard) {
			case 0:
				this.format = new X12Reader(this.isaRepetition);
				((X12Reader) this.format).SetAllowSpaceDelimiter(this.allowSpaceDelimiter);
				this.format.SetCheckQualifiers(this.checkQualifiers);
				((X12Reader) this.format).SetDateSixDigits(this.dateSixDigits);
				return;
			case 7:
				this.format = new RawEdiFormat();
				return;
			case 1:
				this.format = new EdifactReader();
				this.format.SetCheckQualifiers(this.checkQualifiers);
				return;
			case 2:
				this.format = new X12Writer(this.isaRepetition);
				((X12Writer) this.format).SetAllowSpaceDelimiter(this.allowSpaceDelimiter);
				this.format.SetCheckQualifiers(this.checkQualifiers);
				return;
			case 3:
				this.format = new PlainEdiFormat();
				return;
			case 4:
				this.format = new CompactEdiFormat();
				return;
			case 5:
				this.format = new ExtendedEdiFormat();
				return;
			case 6:
				this.format = new EdifactWriter();
				((EdifactWriter) this.format).SetIsaRepetition(this.isaRepetition);
				((EdifactWriter) this.format).SetAllowSpaceDelimiter(this.allowSpaceDelimiter);
				((EdifactWriter) this.format).SetJsonPrefix(this.jsonPrefix);
				((EdifactWriter) this.format).SetOutputComments(this.outputComments);
				this.format.SetCheckQualifiers(this.checkQualifiers);
				return;
			default:
				return ;
			}
		}
		public int GetSchemaFormat() {
			return this.schemaFormat;
		}
		public void SetSchemaFormat(int k) {
			this.schemaFormat = k;
		}
		public int GetErrorLevel() {
			return this.errorLevel;
		}
		public void SetErrorLevel(int k) {
			this.errorLevel = k;
		}
		public bool GetIsaRepetition() {
			return this.isaRepetition;
		}
		/// <summary>
		/// Pushes the flag only to the format kinds that hold it. For other standards the flag is
		/// kept and applied when SetEdiStandard next builds one of those kinds.
		/// </summary>
		public void SetIsaRepetition(bool k) {
			this.isaRepetition = k;
			if (this.ediStandard == 0) {
				((X12Reader) this.format).SetIsaRepetition(k);
			}
			if (this.ediStandard == 2) {
				((X12Writer) this.format).SetIsaRepetition(k);
			}
			if (this.ediStandard == 6) {
				((EdifactWriter) this.format).SetIsaRepetition(k);
			}
		}
		public bool GetAllowSpaceDelimiter() {
			return this.allowSpaceDelimiter;
		}
		/// <summary>
		/// Follows the same rule as SetIsaRepetition.
		/// </summary>
		public void SetAllowSpaceDelimiter(bool k) {
			this.allowSpaceDelimiter = k;
			if (this.ediStandard == 0) {
				((X12Reader) this.format).SetAllowSpaceDelimiter(k);
			}
			if (this.ediStandard == 2) {
				((X12Writer) this.format).SetAllowSpaceDelimiter(k);
			}
			if (this.ediStandard == 6) {
				((EdifactWriter) this.format).SetAllowSpaceDelimiter(k);
			}
		}
		public string GetJsonPrefix() {
			return this.jsonPrefix;
		}
		/// <summary>
		/// The prefix is only stored. It reaches a writer when SetEdiStandard(6) builds one, so
		/// changing it afterwards leaves the current writer unchanged.
		/// </summary>
		public void SetJsonPrefix(string k) {
			this.jsonPrefix = k;
		}
		public bool GetCheckQualifiers() {
			return this.checkQualifiers;
		}
		/// <summary>
		/// Unlike the other option setters, this applies to whatever format is current, and only
		/// when that format's flag differs.
		/// </summary>
		public virtual void SetCheckQualifiers(bool k) {
			this.checkQualifiers = k;
			if (this.format!=null && this.format.GetCheckQualifiers() != this.checkQualifiers) {
				this.format.SetCheckQualifiers(this.checkQualifiers);
			}
		}
		public bool GetDateSixDigits() {
			return this.dateSixDigits;
		}
		/// <summary>
		/// Pushed only to an X12Reader, i.e. standard 0; the writer kinds never receive it.
		/// </summary>
		public void SetDateSixDigits(bool k) {
			this.dateSixDigits = k;
			if (this.ediStandard == 0 && this.format!=null) {
				((X12Reader) this.format).SetDateSixDigits(this.dateSixDigits);
			}
		}
		public int GetCommentMode() {
			return this.commentMode;
		}
		public void SetCommentMode(int k) {
			this.commentMode = k;
		}
		public bool GetOutputComments() {
			return this.outputComments;
		}
		/// <summary>
		/// The flag is only stored, and is applied when SetEdiStandard(6) builds a writer, as with
		/// the JSON prefix.
		/// </summary>
		public void SetOutputComments(bool k) {
			this.outputComments = k;
		}
		public SchemaHolder GetSchemaHolder() {
			return this.schemaHolder;
		}
		/// <summary>
		/// Later loads and lookups go to the new holder, not to schemas loaded into the old one.
		/// </summary>
		public virtual void SetSchemaHolder(SchemaHolder k) {
			this.schemaHolder = k;
		}
		protected internal EdiDelimiters IncludeUna() {
			return this.format.GetDelimiters();
		}
		protected internal void SetDelimiters(EdiDelimiters k) {
			this.format.SetDelimiters(k);
		}
		protected internal IEdiFormat UNH2ControllingAgency() {
			return this.format;
		}
		/// <summary>
		/// Copies the five schema settings into the holder before loading. They must therefore be
		/// set through GetOrSetOption beforehand to affect this load.
		/// </summary>
		public virtual void LoadSchemaFile(string k) {
			this.schemaHolder.SetLoopIdentifier(this.loopIdentifier);
			this.schemaHolder.SetRootElement(this.rootElement);
			this.schemaHolder.SetSchemaVersion(this.schemaVersion);
			this.schemaHolder.SetSchemaType(this.schemaType);
			this.schemaHolder.SetDictionaryFile(this.dictionaryFile);
			this.schemaHolder.LoadFile(k, this.schemaFormat);
		}
		/// <summary>
		/// Same as LoadSchemaFile, but reads the schema from a byte source.
		/// </summary>
		public virtual void LoadSchemaDocument(ByteSource k) {
			this.schemaHolder.SetLoopIdentifier(this.loopIdentifier);
			this.schemaHolder.SetRootElement(this.rootElement);
			this.schemaHolder.SetSchemaVersion(this.schemaVersion);
			this.schemaHolder.SetSchemaType(this.schemaType);
			this.schemaHolder.SetDictionaryFile(this.dictionaryFile);
			this.schemaHolder.LoadStream(k, this.schemaFormat);
		}
		/// <summary>
		/// Get requests return the value as text, with C# bool text being True or False; set
		/// requests return an empty string. printSchemas answers only gets and AddSchemaFilename
		/// only sets. The other form of those two keys falls through the chain and ends in the base
		/// class.
		/// </summary>
		protected internal override string GetOrSetOption(EdiSettingKey k) {
			if (k.Is("XsdLoopIdentifier")) {
				if (k.IsGet()) {
					return this.loopIdentifier;
				}
				this.loopIdentifier = k.GetValue();
			}
			else if (k.Is("XsdRootElement")) {
				if (k.IsGet()) {
					return this.rootElement;
				}
				this.rootElement = k.GetValue();
			}
			else if (k.Is("ISA11IsRepetitionSeparator")) {
				if (k.IsGet()) {
					return "" + this.GetIsaRepetition();
				}
				this.SetIsaRepetition(k.GetBoolValue());
			}
			else if (k.Is("AllowSpaceCharAsComponentDelimiter")) {
				if (k.IsGet()) {
					return "" + this.GetAllowSpaceDelimiter();
				}
				this.SetAllowSpaceDelimiter(k.GetBoolValue());
			}
			else if (k.Is("CheckISAQualifiers")) {
				if (k.IsGet()) {
					return "" + this.GetCheckQualifiers();
				}
				this.SetCheckQualifiers(k.GetBoolValue());
			}
			else if (k.Is("X12AllowGS6DigitsDate")) {
				if (k.IsGet()) {
					return "" + this.GetDateSixDigits();
				}
				this.SetDateSixDigits(k.GetBoolValue());
			}
			else if (k.Is("printSchemas") && k.IsGet()) {
				return this.PrintSchemas();
			}
			else if (k.Is("SchemaVersion")) {
				if (k.IsGet()) {
					return this.schemaVersion;
				}
				this.schemaVersion = k.GetValue();
			}
			else if (k.Is("SchemaType")) {
				if (k.IsGet()) {
					return this.schemaType;
				}
				this.schemaType = k.GetValue();
			}
			else if (k.Is("SchemaDictionaryFile")) {
				if (k.IsGet()) {
					return this.dictionaryFile;
				}
				this.dictionaryFile = k.GetValue();
			}
			else if (k.Is("AddSchemaFilename") && !k.IsGet()) {
				this.schemaHolder.AddSchemaFile(k.GetValue());
			}
			else if (k.Is("UseXMLComments")) {
				if (k.IsGet()) {
					if (this.GetCommentMode() != 1) {
						return "False";
					}
					return "True";
				}
				// Only the text 2 selects mode 2; anything else is read as a boolean that gives 1
				// or 0. A get reports True only for mode 1, so mode 2 reads back as False.
				if (k.GetValue().Trim().Equals("" + 2)) {
					this.SetCommentMode(k.GetIntValue());
				}
				else {
					this.SetCommentMode((k.GetBoolValue() ? 1 : 0));
				}
			}
			else if (k.Is("OutputCommentsToJSON")) {
				if (k.IsGet()) {
					return "" + this.GetOutputComments();
				}
				this.SetOutputComments(k.GetBoolValue());
			}
			else if (k.Is("StrictSchemaValidation")) {
				if (k.IsGet()) {
					return "" + this.GetErrorLevel();
				}
				// A get returns the numeric level, not the word that set it; e.g. setting Fail
				// reads back as 2.
				this.SetValidationLevel(k.GetValue());
			}
			else if (k.Is("EDIStandard")) {
				if (k.IsGet()) {
					return "" + this.GetEdiStandard();
				}
				this.SetEdiStandard(k.GetIntValue());
			}
			else if (k.Is("CacheJSONSchemas")) {
				if (k.IsGet()) {
					return "" + SchemaCache.CacheEnabled;
				}
				// The cache flag is static, so it affects every instance. Turning it off also
				// empties the cache.
				SchemaCache.CacheEnabled = k.GetBoolValue();
				if (!k.GetBoolValue()) {
					SchemaCache.Clear();
				}
			}
			else if (k.Is("ClearSchemaCache")) {
				// Clears the cache on a get as well as a set.
				SchemaCache.Clear();
			}
			else if (k.Is("JSONElementPrefix")) {
				if (k.IsGet()) {
					return this.GetJsonPrefix();
				}
				this.SetJsonPrefix(k.GetValue());
			}
			else {
				return base.GetOrSetOption(k);
			}
			return "";
		}
		/// <summary>
		/// At level 0 the error is dropped without any trace.
		/// </summary>
		public void ReportError(int k, string z, int aa, string ab, string ac, string af, string aj, int ak, int al, int am) {
			if (this.GetErrorLevel() == 1) {
				this.WriteSegment(k, z, aa, ab, ac, af, aj, ak, al, am);
			}
			else if (this.GetErrorLevel() == 2) {
				throw new CodecException(1099, z);
			}
		}
		/// <summary>
		/// Does nothing here; subclasses override it to record the errors that arrive at level 1.
		/// </summary>
		public virtual void WriteSegment(int k, string z, int aa, string ab, string ac, string af, string aj, int ak, int al, int am) { }

		/// <summary>
		/// Lists each loaded TransactionSchema by name, then its SchemaNode tree, indented two
		/// spaces per level and marked [min,max] or [NOT USED]. Example: schema S with a child node
		/// N that occurs once gives S, then two spaces and N[1,1], each on its own CRLF line. A
		/// dashed line separates schemas. Entries of other types are skipped, although the
		/// separator test counts every entry.
		/// </summary>
		private string PrintSchemas() {
			StringBuilder k = new StringBuilder();
			CertificateList z = this.schemaHolder.GetSchemas();
			for (int aa = 0; aa<z.Count; aa++) {
				object ab = z [aa];
				if (ab is TransactionSchema) {
					TransactionSchema ac = (TransactionSchema) ab;
					int af = 0;
					if (aa>0) {
						k.Append("\r\n------------------------------------------\r\n");
					}
					k.Append(ac.GetName());
					k.Append("\r\n");
					af+= 2;
					for (int aj = 0; aj<ac.GetChildCount(); aj++) {
						object ak = ac.GetChild(aj);
						if (ak is SchemaNode) {
							this.AppendSchemaNode(af, (SchemaNode) ak, k);
						}
					}
				}
			}
			return k.ToString();
		}
		/// <summary>
		/// k is the current indent; children recurse with two more spaces.
		/// </summary>
		private void AppendSchemaNode(int k, SchemaNode z, StringBuilder aa) {
			for (int ab = 0; ab<k; ab++) {
				aa.Append(" ");
			}
			aa.Append(z.GetName());
			if (z.IsUnused()) {
				aa.Append("[NOT USED]");
			}
			else {
				aa.Append("[");
				aa.Append(z.GetMinOccurs());
				aa.Append(",");
				aa.Append(z.GetMaxOccurs());
				aa.Append("]");
			}
			aa.Append("\r\n");
			k+= 2;
			for (int ac = 0; ac<z.GetChildCount(); ac++) {
				object af = z.GetChild(ac);
				if (af is SchemaNode) {
					this.AppendSchemaNode(k, (SchemaNode) af, aa);
				}
			}
		}
		/// <summary>
		/// Words match case-insensitively and digits match exactly. Any other text, including 0,
		/// turns reporting off.
		/// </summary>
		private void SetValidationLevel(string k) {
			if (ByteArrayHelper.EqualsIgnoreCase(k, "Fail") || k.Equals("2")) {
				this.errorLevel = 2;
			}
			else if (ByteArrayHelper.EqualsIgnoreCase(k, "Warn") || k.Equals("1")) {
				this.errorLevel = 1;
			}
			else {
				this.errorLevel = 0;
			}
		}
		/// <summary>
		/// Passes the current format object to the holder along with the segment name.
		/// </summary>
		internal TransactionSchema FindSchemaSegment(string k) {
			return this.schemaHolder.FindSegment(this.UNH2ControllingAgency(), k);
		}
		internal char GetDelimiterChar(EdiSettingKey k) {
			return this.ReadDelimiterValue(k, false);
		}
		/// <summary>
		/// A delimiter must be exactly one character, e.g. * yields '*'. An empty value gives '\0'
		/// only when z is true. Other empty values and any longer value throw error 0 naming the
		/// property.
		/// </summary>
		internal char ReadDelimiterValue(EdiSettingKey k, bool z) {
			string aa = k.GetValue();
			if (aa.Length == 1) {
				return aa [0];
			}
			if (z && aa.Length == 0) {
				return '\0';
			}
			throw new CodecException(0, "Invalid value for property: " + k.GetName());
		}
	}
}
