/*
 * Parses remote responses into rows and fills request and OAuth settings for several storage
 * connections. IPt picks a format-specific parser subclass. It loads path/name mappings either
 * from a cached IPH under "OpSettings" or straight from context inputs. Each subclass wraps one
 * parser engine that takes whole text (Un) or character chunks (Xk) and finishes in Uh. IPP and
 * IPU replay or page rows from an inner operation, and IoR builds query strings. The remaining
 * classes copy connection properties into an IDt, adding defaults and provider endpoints.
 */
using System;
using System.IO;
using System.Security.Authentication;
using System.Net.Security;
using EvdeFen.Sql;
using EvdeFen;
namespace rxo220k {
	/// <summary>
	/// Request settings whose getters expose the fields unchanged; i merges an IDt into them
	/// without overwriting anything already set.
	/// </summary>
	internal class IPH : WBS
	{
		public string M() {
			return requestType;
		}
		public JIR<string, string> J() {
			return elementNames;
		}
		public JIR<string, string> u() {
			return aggregates;
		}
		public JIR<string, string> N() {
			return delimitedPaths;
		}
		public JIa<string> t() {
			return subRepeatElements;
		}
		public JIa<string> B() {
			return repeatElementXPaths;
		}
		public string f() {
			return postData;
		}
		public bool r() {
			return useTransformSink;
		}
		public IPE d() {
			return dvn;
			}
		public void c(IPE format) {
			dvn = format;
		}
		public void i(IDt settings) {
			// Each scalar is copied only when the field is still unset per WnC.mU and the incoming
			// setting is not, so values set earlier win over the IDt.
			if (WnC.mU(requestType) && !WnC.mU(settings.nk("requesttype")))
			{
				requestType = settings.nk("requesttype");
			}
			if (WnC.mU(postData) && !WnC.mU(settings.nk("postdata")))
			{
				postData = settings.nk("postdata");
			}
			if (WnC.mU(baseUrl) && !WnC.mU(settings.nk("baseurl")))
			{
				baseUrl = settings.nk("baseurl");
			}
			if (WnC.mU(NW) && !WnC.mU(settings.nk("url")))
			{
				NW = settings.nk("url");
			}
			// This flag can only move from false to the parsed value; once true, later calls leave
			// it true. Unparsable text falls back to false through the WnC.Ef default.
			if (!useTransformSink && !WnC.mU(settings.nk("usetransformsink")))
			{
				useTransformSink = WnC.Ef(settings.nk("usetransformsink"), false);
			}
			// Each collection is filled only while empty, so calling i twice does not duplicate
			// entries.
			if (repeatElementXPaths.XD() == 0)
			{
				for (int index = 0; index < settings.nn("repeatelementxpath"); index++)
				{
					repeatElementXPaths.Add(settings.CA("repeatelementxpath", index));
				}
			}
			if (subRepeatElements.XD() == 0)
			{
				for (int index = 0; index < settings.nn("subrepeatelement"); index++)
				{
					subRepeatElements.Add(settings.CA("subrepeatelement", index));
				}
			}
			if (elementNames.u() == 0)
			{
				// Paths and names are paired by index, and the count comes from the "elementname"
				// entries; for the next two maps it comes from the path entries instead.
				for (int index = 0; index < settings.nn("elementname"); index++)
				{
					elementNames.hn(settings.CA("elementpath", index), settings.CA("elementname", index));
				}
			}
			if (aggregates.u() == 0)
			{
				for (int index = 0; index < settings.nn("aggregatepath"); index++)
				{
					aggregates.hn(settings.CA("aggregatepath", index), settings.CA("aggregatename", index));
				}
			}
			if (delimitedPaths.u() == 0)
			{
				for (int index = 0; index < settings.nn("delimitedpath"); index++)
				{
					delimitedPaths.hn(settings.CA("delimitedpath", index), settings.CA("delimitedname", index));
				}
			}
		}
		public IPH() {
		}
		private bool useTransformSink;
		private string requestType = "";
		private string baseUrl = "";
		private string postData = "";
		private JIR<string, string> elementNames = new JIR<string, string>();
		private JIR<string, string> aggregates = new JIR<string, string>();
		private JIR<string, string> delimitedPaths = new JIR<string, string>();
		private JIa<string> subRepeatElements = new JIa<string>();
		private JIa<string> repeatElementXPaths = new JIa<string>();
		/// <summary>
		/// Output format read by d and replaced by c; it starts as XML.
		/// </summary>
		protected internal IPE dvn = IPE.XML;
		private string queryString = "";
		private JIR<string, string> encodedParameters = new JIR<string, string>();
	}
	internal partial class IPm : IPt
	{
		/// <summary>
		/// Raw-response dialect: the structural callbacks do nothing, character data is gathered in
		/// dvq, and Uh writes the whole text as one row.
		/// </summary>
		public override void Un(string text) {
		}
		public override void UF(IDn context) {
		}
		public override void UU(object handler) {
		}
		public override void UW() {
		}
		/// <summary>
		/// Chunks may arrive in several pieces, so each is appended rather than replacing the
		/// buffer.
		/// </summary>
		public override void Xk(char[] buffer, int start, int length) {
			dvq.M(new string(buffer, start, length));
		}
		public override void Uh() {
			// B(false) suppresses the row entirely; by default one row with the single attribute
			// responseAttribute is committed.
			if (emitResponse)
			{
				A.nW().nD(true);
				A.CO(responseAttribute, GetResponseText());
				A.ns();
			}
		}
		public void B(bool emit) {
			emitResponse = emit;
		}
		private string GetResponseText() {
			// With the Base64 option the gathered text is passed through WnC.Ns; any other setting
			// returns it as gathered.
			return encoding != DL.Base64 ? dvq.t() : WnC.Ns(dvq.t());
		}
		private DL ParseEncoding(string name) {
			// Only a name matching "Base64" under WnC.Ep selects Base64; an empty or other value
			// gives DL.None.
			return WnC.Ep(name, "Base64") ? DL.Base64 : DL.None;
		}
		/// <summary>
		/// The base constructor calls UF and UW before this body runs, which works because both are
		/// empty here. Field initializers such as dvq already ran before the base call.
		/// </summary>
		public IPm(IDn context) : base(context)
		{
			encoding = ParseEncoding(context.nO("RawResponseDialect_Encoding_Option"));
			// An unset attribute option falls back to the static name in b.
			responseAttribute = WnC.mU(context.nO("RawResponseDialect_Response_Attr_Option")) ? b : context.nO("RawResponseDialect_Response_Attr_Option");
		}
		private readonly DL encoding;
		private readonly string responseAttribute;
		protected internal WSB dvq = new WSB();
		private bool emitResponse = true;
		public static string b = "response";
	}
	/// <summary>
	/// Runs inner with a copy of the context inputs, collects each record passed to nP, then writes
	/// one affected-rows row followed by every collected record.
	/// </summary>
	internal class IPP : IXl, IDy
	{
		public void FI(IDn context) {
			IDt input = aCz.i();
			WnC.LX(context.nj(), input, false);
			// Marks the copied inputs so the inner operation can tell it was started from here.
			input.CR("FromRecordsAffected", "true");
			context.XI(inner, input, (IDy)this);
			// With reportOneWhenEmpty set, zero records report a count of 1; otherwise the count
			// is the record total (e.g. 3 records give 3).
			if (reportOneWhenEmpty && records.XD() == 0)
			{
				c(context, 1);
			}
			else
			{
				c(context, records.XD());
			}
			d(context, records);
		}
		/// <summary>
		/// Each row is copied into the current output row by IPB.o and committed with ns, one
		/// output row per input row.
		/// </summary>
		public static void d(IDn context, JIa<IDt> rows) {
			using (JIK<IDt> iterator = rows.J())
			{
				while (iterator.MoveNext())
				{
					IPB.o(iterator.Current, context.nW());
					context.ns();
				}
			}
		}
		public static void c(IDn context, int count) {
			// string.Concat turns the integer into its decimal text, e.g. 5 becomes "5".
			context.nW().CR("@affectedrows", string.Concat(count));
			context.ns();
		}
		public string FY() {
			return null;
		}
		/// <summary>
		/// Callback from the inner operation; records persist for the instance's lifetime and are
		/// not cleared by FI.
		/// </summary>
		public void nP(IDt record) {
			records.Add(record);
		}
		private readonly bool reportOneWhenEmpty;
		private IXl inner;
		private JIa<IDt> records = new JIa<IDt>();
	}
	/// <summary>
	/// Refresh operation: builds a token from the context, passes "refresh" to dL, and lets Ih
	/// adjust it before JKn.g runs. d then writes access token, refresh token and expiry as one
	/// row.
	/// </summary>
	internal class IPo : IXl
	{
		public string FY() {
			return null;
		}
		public void FI(IDn context) {
			JKm token = JKm.iH(context);
			token.dL("refresh");
			Ih(context, token);
			JKn.g(token, context, true, 0);
			d(context, token);
		}
		/// <summary>
		/// Hook for subclasses to change the token before the exchange; empty here.
		/// </summary>
		public virtual void Ih(IDn context, JKm token) {
		}
		public virtual void d(IDn context, JKm token) {
			context.CO("OAuthAccessToken", token.a());
			context.CO("OAuthRefreshToken", token.Ug());
			context.CO("ExpiresIn", string.Concat(token.UZ()));
			context.ns();
		}
	}
	/// <summary>
	/// Base for response parsers. W holds aggregate mappings, v element-name mappings and T
	/// delimited mappings; J holds repeat-element paths and Y sub-repeat elements. dvr is a count
	/// that subclasses update.
	/// </summary>
	internal abstract class IPt
	{
		public IDn A;
		public WBP F;
		protected internal int dvr;
		public abstract void Un(string text);
		public abstract void UF(IDn context);
		public abstract void UU(object handler);
		public abstract void UW();
		public abstract void Xk(char[] buffer, int start, int length);
		public abstract void Uh();
		public Jlz W = new Jlz();
		public Jlz v = new Jlz();
		public Jlz T = new Jlz();
		public JIa<string> J = new JIa<string>();
		public JIa<string> Y = new JIa<string>();
		public IPt() {
		}
		public IPt(IDn context) : this(context, true) {
		}
		/// <summary>
		/// UF runs before UW, and both are virtual calls made from this constructor, so subclass
		/// constructor bodies have not run yet. Passing initialize false leaves UW for the caller.
		/// </summary>
		public IPt(IDn context, bool initialize) {
			A = context;
			UF(context);
			if (initialize)
			{
				UW();
			}
		}
		public virtual void Us() {
			F = new WBP(A);
		}
		public IPE B() {
			// Type tests map the runtime class to its format, with anything unmatched reporting
			// XML; IPG and IPm are not tested, so both report XML.
			if (this is IPy)
			{
				return IPE.JSON;
			}
			if (this is IPn)
			{
				return IPE.CSV;
			}
			if (this is IPS)
			{
				return IPE.TSV;
			}
			if (this is IPf)
			{
				return IPE.XLSX;
			}
			if (this is Iol)
			{
				return IPE.JSONPATH;
			}
			if (this is IoI)
			{
				return IPE.XPATH;
			}
			if (this is Ioa)
			{
				return IPE.DELIMITED;
			}
			if (this is IoJ)
			{
				return IPE.FIXEDWIDTH;
			}
			if (this is IPK)
			{
				return IPE.FILE;
			}
			if (this is IPa)
			{
				return IPE.STREAM;
			}
			return IPE.XML;
		}
		public void q(IDn context) {
			// A cached IPH under "OpSettings" takes priority; without one, V reads the same
			// mappings straight from the context inputs.
			IPH settings = (IPH)context.nj("OpSettings");
			if (settings == null)
			{
				V(context);
				return;
			}
			// The IPH getter names do not match their fields: u gives aggregates, J element names,
			// B repeat paths, t sub-repeats and N delimited paths.
			W.S(settings.u());
			v.S(settings.J());
			J.J(settings.B());
			Y.J(settings.t());
			T.S(settings.N());
		}
		/// <summary>
		/// Factory by format. FILE reads "filepath" and "append", with append defaulting to true.
		/// XML, DELIMITED, FIXEDWIDTH and any other value fall through to the raw IPm parser.
		/// </summary>
		public static IPt e(IPE dialect, IDn context) {
			if (dialect == IPE.JSON)
			{
				return new IPy(context);
			}
			if (dialect == IPE.CSV)
			{
				return new IPn(context);
			}
			if (dialect == IPE.TSV)
			{
				return new IPS(context);
			}
			if (dialect == IPE.XLSX)
			{
				return new IPf(context);
			}
			if (dialect == IPE.HTML)
			{
				return new IPG(context);
			}
			if (dialect == IPE.JSONPATH)
			{
				return new Iol(context);
			}
			if (dialect == IPE.XPATH)
			{
				return new IoI(context);
			}
			if (dialect == IPE.FILE)
			{
				return new IPK(context, context.nO("filepath"), WnC.Ef(context.nO("append"), true));
			}
			if (dialect == IPE.STREAM)
			{
				return new IPa(context, null);
			}
			return new IPm(context);
		}
		public void V(IDn context) {
			// Each loop pairs the path and name at the same index, with the count taken from the
			// name key except for the repeat lists. For example, two "aggregatename" entries read
			// aggregatepath[0] and [1].
			for (int index = 0; index < context.nQ("aggregatename"); index++)
			{
				W.M(context.CQ("aggregatepath", index), context.CQ("aggregatename", index));
			}
			for (int index = 0; index < context.nQ("elementname"); index++)
			{
				v.M(context.CQ("elementpath", index), context.CQ("elementname", index));
			}
			for (int index = 0; index < context.nQ("repeatelementxpath"); index++)
			{
				J.Add(context.CQ("repeatelementxpath", index));
			}
			for (int index = 0; index < context.nQ("subrepeatelement"); index++)
			{
				Y.Add(context.CQ("subrepeatelement", index));
			}
			for (int index = 0; index < context.nQ("delimitedname"); index++)
			{
				T.M(context.CQ("delimitedpath", index), context.CQ("delimitedname", index));
			}
		}
		/// <summary>
		/// Default returns null for subclasses that have nothing to supply.
		/// </summary>
		public virtual string UA() {
			return null;
		}
	}
	/// <summary>
	/// Runs the operation from o and buffers its first pageSize rows so column metadata can be
	/// derived from them. It then writes the columns and buffered rows and streams every later row
	/// directly.
	/// </summary>
	internal abstract class IPU : IXl, IDy
	{
		public abstract IXl o();
		public void FI(IDn context) {
			EvdeFen.Sql.SqlParser parser = (EvdeFen.Sql.SqlParser)context.nj("query");
			WEK connection = (WEK)context.nj("connection");
			// The table name comes from the parsed statement when a query object is present,
			// otherwise from the TableName input.
			tableName = parser == null ? context.nO("TableName") : parser.GetStatement().GetTableName();
			columnsWritten = false;
			scriptContext = context;
			bufferedRows = new JIa<IDt>();
			// Page size comes from the connection, defaulting to 100.
			pageSize = connection.OI("PageSize", 100);
			// When a "rows@next" input is present, rowCount starts at pageSize + 1, so the first
			// nP flushes an empty buffer. No column rows are derived on such a call, and every row
			// is written directly.
			if (!WnC.mU(context.nO("rows@next")))
			{
				rowCount = pageSize + 1;
				context.Qk(o(), context.nj(), (IDy)this, (IDt)null);
			}
			else
			{
				// After the inner run, Flush writes whatever is still buffered. With page size 100
				// and 40 rows, all 40 are buffered, so columns and rows are written only here.
				context.Qk(o(), context.nj(), (IDy)this, (IDt)null);
				Flush();
			}
		}
		public string FY() {
			return null;
		}
		public void nP(IDt record) {
			// Example with page size 100 and 150 rows: rows 0 to 99 are buffered. Row 100 triggers
			// Flush (columns from 100 rows, then those rows) and is written directly, as are rows
			// 101 to 149.
			if (rowCount >= pageSize)
			{
				Flush();
				WriteRow(record);
			}
			else
			{
				bufferedRows.Add(record);
			}
			rowCount++;
		}
		/// <summary>
		/// Merges every buffered row's names and values into one WSK. It then registers a
		/// ColumnInfo per name, skipping "rows@next", with ordinals counting only the registered
		/// names.
		/// </summary>
		private void WriteColumns() {
			if (!columnsWritten)
			{
				WSK columns = new WSK();
				int ordinal;
				using (JIK<IDt> rows = bufferedRows.J())
				{
					while (rows.MoveNext())
					{
						IDt row = rows.Current;
						foreach (string name in row.nn())
						{
							columns.d(name, row.nk(name));
						}
					}
				}
				ordinal = 0;
				using (JIK<string> names = columns.B().J())
				{
					while (names.MoveNext())
					{
						string column = names.Current;
						if (!WnC.Ep(column, "rows@next"))
						{
							IPB.r(scriptContext, new EvdeFen.Sql.ColumnInfo(ordinal++, tableName, tableName, column, column, aWI.J(columns.a(column)), columns.M(column)));
						}
					}
				}
			}
			// Set even when the buffer was empty, so later flushes never derive columns again.
			columnsWritten = true;
		}
		private void Flush() {
			WriteColumns();
			WriteBufferedRows();
		}
		private void WriteBufferedRows() {
			using (JIK<IDt> rows = bufferedRows.J())
			{
				while (rows.MoveNext())
				{
					IDt row = rows.Current;
					WriteRow(row);
				}
			}
			// Clearing prevents rows from being emitted twice by a later Flush.
			bufferedRows.Clear();
		}
		/// <summary>
		/// Copies the row's data into the current output row and commits it with ns.
		/// </summary>
		private void WriteRow(IDt row) {
			scriptContext.nW().nU((string)null);
			scriptContext.nW().nD(true);
			scriptContext.nW().nE(row.nU());
			scriptContext.nW().nT(row.nv());
			scriptContext.ns();
		}
		protected IPU() {
		}
		private JIa<IDt> bufferedRows;
		private int pageSize;
		private int rowCount;
		private IDn scriptContext;
		private bool columnsWritten;
		private string tableName;
	}
	internal class IPv
	{
		public IPv() {
		}
	}
}
namespace rxo220k {
	internal class IoQ
	{
		public static string W = "https://storage.googleapis.com/storage/v1/b";
		public IoQ() {}
	}
	internal class IoB : WyU
	{
		private JIR<string, string> messages;
		private IoB() {
			messages = new JIR<string, string>();
			messages.hn("Column {0} is required", "");
			messages.hn("Operator {0} not supported", "");
		}
		/// <summary>
		/// Builds the result through WSS.M using the single shared instance for lookup.
		/// </summary>
		public static IDH S(string category, string message, params object[] args) {
			return WSS.M(instance, category, message, args);
		}
		/// <summary>
		/// Returns a stored replacement only for category WSS.i and only when the replacement is
		/// non-empty. Both entries stored in the constructor are empty, so those messages come back
		/// unchanged.
		/// </summary>
		public string k(string category, string message) {
			string result = message;
			if (category.Equals(WSS.i))
			{
				string translated = messages.q(message);
				if (!WnC.mU(translated))
				{
					result = translated;
				}
			}
			return result;
		}
		private static IoB instance = new IoB();
	}
	internal class IoR
	{
		private readonly string baseUrl;
		private bool encodeValues;
		private JIR<string, JIa<string>> parameters;
		/// <summary>
		/// Returns baseUrl untouched when there are no parameters. Otherwise it appends "?" or, if
		/// baseUrl already has one, "&amp;". Each key's values are joined with commas; only values,
		/// not names, go through WnC.mF when encodeValues is set. Example: "a?x=1" with k=[1,2]
		/// gives "a?x=1&amp;k=1,2".
		/// </summary>
		public override string ToString()
		{
			if (parameters.u() == 0)
			{
				return baseUrl;
			}
			JWR builder = new JWR(baseUrl);
			JlP keys = parameters.x();
			builder.zj(baseUrl.Contains("?") ? "&" : "?");
			string name, value;
			bool first = true;
			while (keys.PmQ())
			{
				name = (string)keys.PmP();
				value = WnC.Cu(",", parameters.q(name));
				if (first)
				{
					first = false;
				}
				else
				{
					builder.zj("&");
				}
				builder.zj(name);
				builder.zj("=");
				builder.zj(encodeValues ? WnC.mF(value) : value);
			}
			return builder.ToString();
		}
	}
	internal class Iol : IPt
	{
		public WDv Q;
		public Iol() {
		}
		public Iol(IDn context) : base(context) {
		}
		/// <summary>
		/// Configures the engine and loads the mappings through q before using Y, W and T. A single
		/// sub-repeat element goes through Q.d; zero or several go through Q.H.
		/// </summary>
		public override void UF(IDn context) {
			Q = new WDv(context);
			Q.u(true);
			Q.N(false);
			q(context);
			if (Y.XD() == 1)
			{
				Q.d(Y.XG(0));
			}
			else
			{
				Q.H(Y);
			}
			Q.c(W);
			Q.a(T);
		}
		public override void UU(object handler) {
			// Only WBv handlers are attached; anything else, including null, is ignored.
			if (handler != null && handler is WBv)
			{
				Q.f((WBv)handler);
			}
		}
		public override void Un(string text) {
			Q.y(text);
		}
		public override void UW() {
			// A single repeat path uses Q.t; zero or several use Q.H, each together with the
			// element-name mappings in v.
			if (J.XD() == 1)
			{
				Q.t(v, J.XG(0), true);
			}
			else
			{
				Q.H(v, J, true);
			}
		}
		public override void Xk(char[] buffer, int start, int length) {
			Q.o(new string(buffer, start, length));
		}
		public override void Uh() {
			// The row count is read from Q before Q.vG finishes the engine.
			if (Q != null)
			{
				dvr = Q.vh();
				Q.vG();
			}
		}
	}
	/// <summary>
	/// XPath parser wrapping WXQ; it also implements WBz, and UG counts each committed row in dvr.
	/// </summary>
	internal class IoI : IPt, WBz
	{
		public WXQ M;
		public IoI() {
		}
		public IoI(IDn context) : base(context) {
		}
		public override void Un(string text) {
			M.J(text);
		}
		public override void UF(IDn context) {
			M = new WXQ(context);
			q(context);
		}
		public override void UU(object handler) {
			if (handler != null && handler is WBz)
			{
				M.c((WBz)handler);
			}
		}
		public override void UW() {
			// Y is folded into J with J.J before J is counted, so sub-repeat elements affect the
			// single-versus-list choice.
			J.J(Y);
			M.vh(W);
			M.vj(v);
			if (J.XD() == 1)
			{
				M.o(J.XG(0));
			}
			else
			{
				M.vI(J);
			}
		}
		public override void Xk(char[] buffer, int start, int length) {
			M.l(new string(buffer, start, length));
		}
		public override void Uh() {
			if (M != null)
			{
				M.vG();
			}
		}
		public void UG(IDn context) {
			dvr++;
			context.ns();
		}
	}
	/// <summary>
	/// Base for parsers built on WXC. Subclasses may assign u before calling UF, and the engine is
	/// created here only when none exists.
	/// </summary>
	internal class IoW : IPt
	{
		public IoW() {
		}
		public IoW(IDn context) : base(context) {
		}
		public override void Us() {
			base.Us();
		}
		public override void Un(string text) {
			u.J(text);
		}
		public override void UF(IDn context) {
			// Mappings must be loaded by q before Y is folded into J.
			q(context);
			J.J(Y);
			if (u == null)
			{
				u = new WXC(context);
			}
		}
		public override void UU(object handler) {
			if (handler != null && handler is WBz)
			{
				u.c((WBz)handler);
			}
		}
		public override void UW() {
			u.vI(J);
			u.vj(v);
		}
		public override void Xk(char[] buffer, int start, int length) {
			// The character array is passed on without first building a string.
			u.u(buffer, start, length);
		}
		public override void Uh() {
			if (u != null)
			{
				u.vG();
			}
		}
		public WXC u;
	}
	/// <summary>
	/// Has only the implicit parameterless constructor, so UF and UW are not run on construction
	/// and must be called in that order. UW passes only the repeat list, not element names.
	/// </summary>
	internal class Ioa : IoW
	{
		public override void UF(IDn context) {
			if (u == null)
			{
				// u is set before base.UF so the base keeps this engine instead of creating a
				// plain WXC.
				u = new WXD(context);
			}
			base.UF(context);
		}
		public override void UW() {
			u.vI(J);
		}
	}
	/// <summary>
	/// Same pattern as Ioa with a WXX engine, again needing UF and UW to be called explicitly.
	/// </summary>
	internal class IoJ : IoW
	{
		public override void UF(IDn context) {
			if (u == null)
			{
				u = new WXX(context);
			}
			base.UF(context);
		}
		public override void UW() {
			u.vI(J);
		}
	}
	internal class IoK
	{
		/// <summary>
		/// Fills OAuth settings from the connection: credentials first, then a callback when no
		/// custom client id and secret exist, then ProjectId, which is required, and optional token
		/// and upload limit.
		/// </summary>
		public static void M(IDn context, IDt settings) {
			WEK connection = (WEK)context.nj("connection");
			Wfy.p(settings, (EvdeFen.Sql.IDataConnection)connection);
			IUl.N(connection, settings, "efmrNTpODRCyUwgzPPagNoe5CqUlLvnReEYl3303LCQ8kXQ1nteZCs6/dh+z3TE0SuWj0WWQoOVpQehPVL0MQfm1UVvxvA/R52GdNySE4u4=", "Kc7+YliAmcg3rrox4/UqfTJR0rgUdqAa6WlwAl7VVNM=", null);
			string clientId = connection.GetConnectionProperty("oauthclientid");
			string clientSecret = connection.GetConnectionProperty("oauthclientsecret");
			if (WnC.mU(clientId) && WnC.mU(clientSecret))
			{
				string callbackUrl = settings.nk("CallbackUrl");
				if (WnC.mU(callbackUrl))
				{
					callbackUrl = connection.GetConnectionProperty("CallbackUrl");
				}
				// An unset callback, or one equal to the bare loopback root, is replaced by a
				// fixed loopback default; the chosen callback is carried in "state".
				if (WnC.mU(callbackUrl) || WnC.Ep("http://127.0.0.1/", callbackUrl))
				{
					callbackUrl = "http://127.0.0.1:33332";
				}
				settings.CR("callback_url", "https://oauth.example/oauth/");
				settings.CR("state", callbackUrl);
			}
			if (!WnC.mU(connection.GetConnectionProperty("ProjectId")))
			{
				settings.CR("ProjectId", connection.GetConnectionProperty("ProjectId"));
			}
			else
			{
				// Missing ProjectId stops here by throwing the result of IoB.S, before the
				// optional properties are copied.
				throw IoB.S("OAuthException", "Connection property {0} is required", new object[]{"ProjectId"});
			}
			if (!WnC.mU(connection.GetConnectionProperty("oauthaccesstoken")))
			{
				settings.CR("oauthaccesstoken", connection.GetConnectionProperty("oauthaccesstoken"));
			}
			if (!WnC.mU(connection.GetConnectionProperty("SimpleUploadLimit")))
			{
				settings.CR("SimpleUploadLimit", connection.GetConnectionProperty("SimpleUploadLimit"));
			}
		}
	}
	internal class IoC
	{
		public IoC() {}
	}
}
namespace rxo220k {
	internal class Ion : ItI
	{
		public override void UU() {
			// When AuthScheme matches the literal, provider and app credential fields are set
			// before base.UU so the base hook sees them.
			if (WnC.Ep(dvz.GetConnectionProperty("AuthScheme"), "AzureAD"))
			{
				dvy = ItI.Df.Microsoft;
				m = "VREHtfbbca+Lnl647zvAqSLHOhZQt8/x3L2uusAH0dNH3QmFhbAwMscvWzLJONg6";
				dwa = "nfa+boxYCYFhg6Alz9lQCifN8NKaWJK4rMLTCr51ce3iAAkKeN3Q3srru9oDtiaF";
				dwb = true;
			}
			base.UU();
		}
		public override void UR() {
			i("Directory");
			i("ChunkSize");
			i("MaxThreads");
			i("IncludeSubDirectories");
			V("Account", true);
			i("AccessKey");
			V("FileSystem", true);
			// l restricts the property to the listed environment names; V marks Account and
			// FileSystem as required.
			l("AzureEnvironment", WnC.CB(",", new string[]{"GLOBAL","CHINA","USGOVT","USGOVTDOD","GERMANY"}));
			if (!WnC.mU(dvz.GetConnectionProperty("SharedAccessSignature")))
			{
				string signature = dvz.GetConnectionProperty("SharedAccessSignature");
				// The leading question mark is dropped (JIt.K from offset 1) so "?sv=x" is stored
				// as "sv=x".
				if (signature.StartsWith("?"))
				{
					signature = JIt.K(signature, 1);
				}
				e.CR("SharedAccessSignature", signature);
			}
		}
	}
	internal class IoG : ItI
	{
		/// <summary>
		/// XU runs first, then property declarations. Tenant and upper-cased environment select the
		/// authorize (dvx) and token (G) endpoints, and UU runs last so it sees every field set
		/// here.
		/// </summary>
		public override void XF(IDn context, EvdeFen.Sql.IDataConnection connection, IDt settings) {
			XU(context, connection, settings);
			i("Directory");
			i("ChunkSize");
			l("AzureEnvironment", "GLOBAL,CHINA,GERMANY,USGOVT");
			// Account is required unless StorageSourceMode parses as true.
			V("Account", !WnC.Ef(settings.nk("StorageSourceMode"), false));
			i("AzureAccount");
			i("TenantID");
			i("AzureTenantID");
			i("AzureTenant");
			i("DirectoryRetrievalDepth");
			i("");
			V("oauthgranttype", false, "CLIENT,CODE");
			string tenantId = settings.nk("TenantID");
			string environment = settings.nk("AzureEnvironment").ToUpper();
			dvx = aUH.H(environment, tenantId, 1);
			this.G = aUH.K(environment, tenantId, 1);
			dvy = ItI.Df.Microsoft;
			m = "VREHtfbbca+Lnl647zvAqSLHOhZQt8/x3L2uusAH0dNH3QmFhbAwMscvWzLJONg6";
			dwa = "nfa+boxYCYFhg6Alz9lQCifN8NKaWJK4rMLTCr51ce3iAAkKeN3Q3srru9oDtiaF";
			dwb = true;
			UU();
		}
		/// <summary>
		/// Maps alias property names onto canonical ones: AzureAccount to "account", AzureTenantID
		/// and AzureTenant to "TenantID"; anything else is returned unchanged.
		/// </summary>
		protected internal override string UE(string name) {
			if (WnC.Ep(name, "AzureAccount"))
			{
				return "account";
			}
			if (WnC.Ep(name, "AzureTenantID") || WnC.Ep(name, "AzureTenant"))
			{
				return "TenantID";
			}
			return name;
		}
	}
	internal class Ioy : ItU, IXl
	{
		public override void FI(IDn context) {
			// Starts the authorization-URL flow with IoX set to the "AuthURL" action.
			S(context, new IoX("AuthURL"));
		}
	}
	internal class IoS : Itt, IXl
	{
		public override void FI(IDn context) {
			H(context, new IoX("AccessToken"));
		}
	}
	internal class IoX : Itm
	{
		/// <summary>
		/// Picks the scope in order. The client grant or service principal scheme gets the default
		/// scope. With no scope input, the admin action gets read/write without offline access and
		/// any other action adds offline access. An explicit scope input is left as given.
		/// </summary>
		public override IDt UD(IDn context) {
			IDt settings = base.UD(context);
			EvdeFen.Sql.IDataConnection connection = (EvdeFen.Sql.IDataConnection)context.nj("connection");
			string grantType = connection.GetConnectionProperty("oauthgranttype");
			settings.CR("useEvdeFenCallback", "true");
			settings.CR("oauthendpointversion", "2.0");
			if ((!WnC.mU(grantType) && WnC.Ep(grantType, "CLIENT")) || WnC.Ep(connection.GetConnectionProperty("authscheme"), "azureServicePrincipal"))
			{
				settings.CR("scope", "https://graph.microsoft.com/.default");
			}
			else if (WnC.mU(context.nO("scope")) && WnC.Ep(authAction, "AdminAuthURL"))
			{
				settings.CR("scope", "https://graph.microsoft.com/files.readwrite.all");
			}
			else if (WnC.mU(context.nO("scope")))
			{
				settings.CR("scope", "offline_access https://graph.microsoft.com/files.readwrite.all");
			}
			return settings;
		}
		public override string Uk() {
			return "w4ser4Iv0so8ij2rLG8UnhkIgTMLpwK0g3la2xtykUlMVhzsCuYzjuUIlkkOi3eh";
		}
		public override string Un() {
			return "6XlSg7Vb5EOUp09GxgMLF/LArIpXHF+M4sRCU07HqK6qMRfVsG9X5tunq0uPofjU";
		}
		public override string UF() {
			return "https://graph.microsoft.com/";
		}
		private string authAction = "AuthURL";
		public IoX() {}
		/// <summary>
		/// The action name only affects the scope branch in UD.
		/// </summary>
		public IoX(string action) {
			this.authAction = action;
		}
	}
}
namespace rxo220k {
	internal class Iof : ItU, IXl
	{
		public void FI(IDn context) {
			S(context, new IoH("AuthURL"));
		}
	}
	internal class IoE : Itt, IXl
	{
		public void FI(IDn context) {
			H(context, new IoH("AccessToken"));
		}
	}
	internal class IoH : Itm
	{
		/// <summary>
		/// Same scope order as IoX for this resource: the client grant or service principal scheme
		/// first, then the admin action, then the default with offline access, leaving an explicit
		/// scope input alone.
		/// </summary>
		public override IDt UD(IDn context) {
			IDt settings = base.UD(context);
			EvdeFen.Sql.IDataConnection connection = (EvdeFen.Sql.IDataConnection)context.nj("connection");
			string grantType = connection.GetConnectionProperty("oauthgranttype");
			settings.CR("oauthendpointversion", "2.0");
			settings.CR("useEvdeFenCallback", "true");
			if (WnC.Ep(connection.GetConnectionProperty("authscheme"), "azureServicePrincipal") || WnC.Ep(grantType, "CLIENT"))
			{
				settings.CR("scope", "https://datalake.azure.net//.default");
			}
			else if (WnC.mU(context.nO("scope")) && WnC.Ep(authAction, "AdminAuthURL"))
			{
				settings.CR("scope", "https://datalake.azure.net//.default");
			}
			else if (WnC.mU(context.nO("scope")))
			{
				settings.CR("scope", "https://datalake.azure.net//user_impersonation offline_access");
			}
			return settings;
		}
		public override string UF() {
			return "https://datalake.azure.net/";
		}
		public override string Uk() {
			return clientId;
		}
		public override string Un() {
			return clientSecret;
		}
		private string clientId = "VREHtfbbca+Lnl647zvAqSLHOhZQt8/x3L2uusAH0dNH3QmFhbAwMscvWzLJONg6";
		private string clientSecret = "nfa+boxYCYFhg6Alz9lQCifN8NKaWJK4rMLTCr51ce3iAAkKeN3Q3srru9oDtiaF";
		private string authAction = "AuthURL";
		public IoH() {}
		public IoH(string action) {
			authAction = action;
		}
	}
	internal class IoD : ItI
	{
		/// <summary>
		/// Provider and token endpoint are set before base.XF so the base flow uses them.
		/// </summary>
		public override void XF(IDn context, EvdeFen.Sql.IDataConnection connection, IDt settings) {
			dvy = ItI.Df.IBM;
			this.G = "https://iam.bluemix.net/identity/token";
			base.XF(context, connection, settings);
		}
		public override void UR() {
			// ApiKey is the only property declared as required here.
			V("ApiKey", true);
			i("CloudObjectStorageCRN");
			i("Location");
			i("Region");
		}
	}
	internal class Iom
	{
		public static void V(IDn context, IDt settings) {
			d((EvdeFen.Sql.IDataConnection)context.nj("connection"), settings);
		}
		/// <summary>
		/// Wfy.p runs first; IsEvdeFenApp chooses the built-in app credentials and callback or this
		/// class's credentials. Each later property is copied when set, otherwise a default is
		/// written: "false", "false", "2000", "5" and "2".
		/// </summary>
		public static void d(EvdeFen.Sql.IDataConnection connection, IDt settings) {
			Wfy.p(settings, connection);
			if (WnC.Ef(settings.nk("IsEvdeFenApp"), false))
			{
				settings.CR("UseEvdeFenCallback", "true");
				IUl.N(connection, settings, "Ojq3DiUl5lF5Z/JpB6H0tM1sq3MsjjmX1jVURCUtL0hbWIppMlXV/aK3zrZ0m59LSuWj0WWQoOVpQehPVL0MQfm1UVvxvA/R52GdNySE4u4=", "HJjbO2iTB9vMQ4BaZNsjZ5ezYI56braN9TMBbC0MBt8=", null);
			}
			else
			{
				IUl.N(connection, settings, clientId, clientSecret, null);
			}
			if (!WnC.mU(connection.GetConnectionProperty("TeamDriveSupport")))
			{
				settings.CR("TeamDriveSupport", connection.GetConnectionProperty("TeamDriveSupport"));
			}
			else
			{
				settings.CR("TeamDriveSupport", "false");
			}
			if (!WnC.mU(connection.GetConnectionProperty("oauthaccesstoken")))
			{
				settings.CR("oauthaccesstoken", connection.GetConnectionProperty("oauthaccesstoken"));
			}
			if (!WnC.mU(connection.GetConnectionProperty("OfflineTestsTcl")))
			{
				settings.CR("OfflineTestsTcl", connection.GetConnectionProperty("OfflineTestsTcl"));
			}
			else
			{
				settings.CR("OfflineTestsTcl", "false");
			}
			if (!WnC.mU(connection.GetConnectionProperty("RandomTclServerPort")))
			{
				settings.CR("RandomTclServerPort", connection.GetConnectionProperty("RandomTclServerPort"));
			}
			else
			{
				settings.CR("RandomTclServerPort", "2000");
			}
			if (!WnC.mU(connection.GetConnectionProperty("MaximumRequestRetries")))
			{
				settings.CR("MaximumRequestRetries", connection.GetConnectionProperty("MaximumRequestRetries"));
			}
			else
			{
				settings.CR("MaximumRequestRetries", "5");
			}
			if (!WnC.mU(connection.GetConnectionProperty("RetryWaitTime")))
			{
				settings.CR("RetryWaitTime", connection.GetConnectionProperty("RetryWaitTime"));
			}
			else
			{
				settings.CR("RetryWaitTime", "2");
			}
			// Copied unconditionally, so an unset value is written as returned by the connection.
			settings.CR("skipChildren", connection.GetConnectionProperty("skipChildren"));
		}
		public Iom() {}
		private static readonly string clientId = "CKFyEjzp4Ic/0TrIXX4+UjElQGX+0JoKoOLGz76sCi//901XUgp3NhxBw52uoBmXSuWj0WWQoOVpQehPVL0MQfm1UVvxvA/R52GdNySE4u4=";
		private static readonly string clientSecret = "kcowevQO3NhxB0Cb4JtJX2qr0lcZwmjc9Z93FA/pS+F=";
	}
	internal class IoP : ItI
	{
		/// <summary>
		/// Endpoints and credentials are fixed at construction, before any XF/XU call.
		/// </summary>
		public IoP() {
			this.G = "https://www.dropbox.com/oauth2/token";
			dvx = "https://www.dropbox.com/oauth2/authorize";
			m = "9LAbvTT+wbz2+spFQi4FXw==";
			dwa = "Hx0S+mMlB0Q8OxmlQ9qTHg==";
		}
		public override void UR() {
			i("IncludeSubDirectories");
			i("ImpersonateUserMode");
			i("ImpersonateUserId");
			i("IncludeTeamResources");
		}
		public override void XU(IDn context, EvdeFen.Sql.IDataConnection connection, IDt settings) {
			base.XU(context, connection, settings);
			// dwb is only ever switched on here; a false flag leaves its previous value.
			if (WnC.Ef(settings.nk("IsEvdeFenApp"), false))
			{
				dwb = true;
			}
		}
	}
	internal class Ioo
	{
		private Ioo() {}
		public static void o(IDn context, IDt settings) {
			u((EvdeFen.Sql.IDataConnection)context.nj("connection"), settings);
		}
		public static void u(EvdeFen.Sql.IDataConnection connection, IDt settings) {
			Wfy.p(settings, connection);
			// Both branches make the same IUl.u call; the difference is that the callback flag is
			// set when IsEvdeFenApp is true or neither client id nor secret is configured.
			bool noCustomApp = WnC.mU(connection.GetConnectionProperty("OAuthClientId")) && WnC.mU(connection.GetConnectionProperty("OAuthClientSecret"));
			if (WnC.Ef(settings.nk("IsEvdeFenApp"), false) | noCustomApp)
			{
				settings.CR("UseEvdeFenCallback", "true");
				IUl.u(connection, settings, clientId, clientSecret);
			}
			else
			{
				IUl.u(connection, settings, clientId, clientSecret);
			}
			if (!WnC.mU(connection.GetConnectionProperty("OAuthAccessToken")))
			{
				settings.CR("accesstoken", connection.GetConnectionProperty("OAuthAccessToken"));
			}
			if (!WnC.mU(connection.GetConnectionProperty("OAuthJWTSubjectType")))
			{
				settings.CR("OAuthJWTSubjectType", connection.GetConnectionProperty("OAuthJWTSubjectType"));
			}
			if (!WnC.mU(connection.GetConnectionProperty("OAuthJWTPublicKeyId")))
			{
				settings.CR("OAuthJWTPublicKeyId", connection.GetConnectionProperty("OAuthJWTPublicKeyId"));
			}
			if (!WnC.mU(connection.GetConnectionProperty("IncludeCustomFields")))
			{
				settings.CR("IncludeCustomFields", connection.GetConnectionProperty("IncludeCustomFields"));
			}
			// Copied unconditionally, unlike the optional properties above; the authorize and
			// token endpoints are always fixed.
			settings.CR("ImpersonateUserMode", connection.GetConnectionProperty("ImpersonateUserMode"));
			settings.CR("authorize_url", "https://app.box.com/api/oauth2/authorize");
			settings.CR("access_token_url", "https://app.box.com/api/oauth2/token");
		}
		private static readonly string clientId = "xdop0Oqac3r4sqasdd0OnfGN3cy3erIw3YIWyWOB716qMRfVsG9X5tunq0uPofjU";
		private static readonly string clientSecret = "X2bmUxqlnMx/VVK2XPcsr0pkzosCKa2Ew8NwIuO98WodQKrBwI5K0dirq7wSykpB";
	}
}
