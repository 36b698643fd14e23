/*
 * Resolves three names for a query context and leaves all others to the base iT. Criteria and
 * Criteriaq turn the context's condition tree into condition text through recursive
 * AppendCondition; the q form wraps column names in brackets. CellRange walks the same tree with
 * ReadRowRange, which narrows firstRow and lastRow from comparisons on rowid, and then formats
 * them as a sheet range. Both paths apply the alias list, so comparisons use the mapped column
 * names.
 */
using System;

namespace rxo150M {
internal class QUi : iT {
	public override string R(string name, Qm context) {
	oW<PG> columns = context.B;
	string result;
	bool isCriteria = rU.i(name, CriteriaName) || rU.i(name, QuotedCriteriaName);
	if(isCriteria) {
	bool quoted = rU.i(name, QuotedCriteriaName);
	rV builder = new rV();
	bool missing = context.v == null || context.v.e() == null || context.v.e().ado == null || columns == null;
	if(!missing) {
	this.AppendCondition(context.v.e().ado, builder, context.V, columns, ((mf)context.v.e()).x, quoted);
	}
	string criteria = builder.ToString();
	// AppendCondition always wraps its output in one outer pair of parentheses, so rU.t with 1 and
	// Length - 1 keeps only the inside. An empty builder (missing condition or columns) yields an
	// empty string.
	if(criteria.Length > 2) {
	criteria = rU.t(criteria, 1, criteria.Length - 1);
	}
	result = criteria;
	} else if(rU.i(name, CellRangeName)) {
	bool valid = true;
	string range = "";
	bool missing = context.v == null || context.v.e() == null || context.v.e().ado == null;
	if(!missing) {
	valid = this.ReadRowRange(context.v.e().ado, ((mf)context.v.e()).x);
	}
	// Example: rowid >= 5 AND rowid < 10 gives firstRow 5 and lastRow 9, so "#A5:*9"; rowid > 5
	// alone gives "#A6:**". An OR or an empty span yields an empty string.
	if(valid && (firstRow != -1 || lastRow != -1)) {
	string start = firstRow == -1 ? "A1" : "A" + firstRow;
	string end = lastRow == -1 ? "**" : "*" + lastRow;
	range = "#" + start + ":" + end;
	} else {
	range = "";
	}
	result = range;
	} else {
	result = base.R(name, context);
	}
	return result;
	}
	/// <summary>
	/// Returns false for any OR, for a rowid compared against a value that J() flags, and whenever
	/// a known lastRow is not above firstRow. Strict &gt; and &lt; are shifted by one so the stored
	/// bounds are inclusive.
	/// </summary>
	private bool ReadRowRange(mW condition, oW<mo> aliases) {
	if(condition is mn) {
	mn group = (mn)condition;
	if(!this.ReadRowRange(group.t, aliases)) {
	return false;
	}
	switch(group.x) {
	case cV.And:
	break;
	case cV.Or:
	return false;
	}
	if(!this.ReadRowRange(group.g, aliases)) {
	return false;
	}
	} else {
	md comparison = (md)condition;
	string column = comparison.aea.d;
	oS<mo> aliasEnumerator = aliases.H();
	try {
	while(aliasEnumerator.MoveNext()) {
	mo alias = aliasEnumerator.Current;
	// Every alias whose S matches the current name renames it to w, so a later alias can match the
	// renamed value.
	if(alias.S.Equals(column)) {
	column = alias.w;
	}
	}
	} finally {
	if(aliasEnumerator != null) {
	((IDisposable)aliasEnumerator).Dispose();
	}
	}
	if(rU.i(column, "rowid")) {
	if(comparison.aec.J()) {
	return false;
	}
	int row = Wo.A(comparison.aec.d, 0);
	if(comparison.aeb.Contains(">")) {
	if(firstRow == -1 || row < firstRow) {
	firstRow = comparison.aeb.Contains("=") ? row : row + 1;
	}
	} else if(comparison.aeb.Contains("<")) {
	if(lastRow == -1 || row > lastRow) {
	lastRow = comparison.aeb.Contains("=") ? row : row - 1;
	}
	}
	}
	if(lastRow != -1 && lastRow <= firstRow) {
	return false;
	}
	}
	return true;
	}
	private void AppendCondition(mW condition, rV builder, oW<Qk> parameters, oW<PG> columns, oW<mo> aliases, bool quoted) {
	if(condition is mn) {
	mn group = (mn)condition;
	builder.vI("(");
	this.AppendCondition(group.t, builder, parameters, columns, aliases, quoted);
	builder.vI(" ");
	switch(group.x) {
	case cV.And:
	builder.vI("AND ");
	break;
	case cV.Or:
	builder.vI("OR ");
	break;
	}
	this.AppendCondition(group.g, builder, parameters, columns, aliases, quoted);
	builder.vI(")");
	} else {
	md comparison = (md)condition;
	string column = comparison.aea.d;
	oS<mo> aliasEnumerator = aliases.H();
	try {
	while(aliasEnumerator.MoveNext()) {
	mo alias = aliasEnumerator.Current;
	if(alias.S.Equals(column)) {
	column = alias.w;
	}
	}
	} finally {
	if(aliasEnumerator != null) {
	((IDisposable)aliasEnumerator).Dispose();
	}
	}
	builder.vI("(");
	if(quoted) {
	builder.vI("[" + column + "]");
	} else {
	builder.vI(column);
	}
	builder.vI(" ").vI(comparison.aeb.ToUpper()).vI(" ");
	cJ value = comparison.aec;
	string dataType = "string";
	oS<PG> columnEnumerator = columns.H();
	try {
	while(columnEnumerator.MoveNext()) {
	PG columnInfo = columnEnumerator.Current;
	// The matching column's SystemDataType, lower-cased, decides how the value is written; with no
	// match the value is treated as string.
	if(columnInfo.vu("ColumnName") != null && Ld.n(columnInfo.vu("ColumnName"), column)) {
	dataType = columnInfo.vu("SystemDataType").ToLower();
	break;
	}
	}
	} finally {
	if(columnEnumerator != null) {
	((IDisposable)columnEnumerator).Dispose();
	}
	}
	// A J()-flagged value is looked up in parameters by Qc.M. When found with a non-null X, it
	// becomes a String-kind cJ for string columns and a Number-kind one for all others.
	if(comparison.aec.J() && parameters != null) {
	Qk parameter = Qc.M(parameters, comparison.aec.d);
	if(parameter != null && parameter.X != null) {
	cn kind = cn.String;
	if(!dataType.Equals("string")) {
	kind = cn.Number;
	}
	value = new cJ(parameter.X.ToString(), kind);
	}
	}
	if(value.J()) {
	builder.vI(value.d);
	} else {
	// Datetime values are reparsed by Wc.l and rewritten in the yyyy-MM-dd'T'HH:mm:ss.S form; on a
	// parse failure the original text is kept.
	if(dataType.Equals("datetime")) {
	try {
	DateTime date = Wc.l(value.d, false, true).ek();
	value = new cJ(DateFormat.p(date), value.L);
	} catch(Exception) {
	}
	}
	builder.vI(co.J(value));
	}
	builder.vI(")");
	}
	}
	private int firstRow = -1;
	private int lastRow = -1;
	private mW condition = null;
	public QUi() {
	}
	private static of DateFormat = new of("yyyy-MM-dd'T'HH:mm:ss.S");
	private static string CellRangeName = "CellRange";
	private static string QuotedCriteriaName = "Criteriaq";
	private static string CriteriaName = "Criteria";
}
}
