/*
 * Reads one page of worksheet rows into the output. FI opens the document from the connection and
 * works out the rows to skip and the row limit from the query, header and paging settings. It then
 * walks the result set, turning each row into a rowid plus the requested internal columns. After
 * PageSize rows it stores a rows@next value built by IyU and returns.
 */
using System;

using EvdeFen.Sql;
namespace rxo220k {
internal class Iyt : IyS, IXl {
internal static char[] ie;
public string FY() {
return "";
}
public void FI(IDn rr) {
IDataConnection conn = (IDataConnection)rr.nj("connection");
JRC Doc = null;
String sheetName;
String[] NullValues;
JRG rs;
bool UseHeaderRows, EmptyValueFlag, NullValueFlag, ShowEmptyRows, IgnoreCalcError, includeCustomNames;
String Dimension;
String nextId;
int skipTop;
String qid;
EvdeFen.Sql.SqlParser parser;
int limit;
int BufferSize;
JRR rt;
String[] InternalColumns;
int[] ColumnIndex;
IDt outRow;
Jlz fsch;
int rowIdIndex;
int firstColIndex;
try {
Doc = dtk.M(conn.GetConnectionProperty("_userconnection"), rr);
}
catch (Exception e) {
throw new IDH("FastGet", WnC.vp(e));
}
Iyo.q("sheet", rr);
sheetName = rr.nO("sheet");
NullValues = WnC.Cx(rr.nO("nullvalues"), ',');
UseHeaderRows = WnC.Ef(conn.GetConnectionProperty("Header"), true);
EmptyValueFlag = WnC.Ep(conn.GetConnectionProperty("emptyvaluemode"), "readasnull");
NullValueFlag = WnC.Ep(conn.GetConnectionProperty("nullvaluemode"), "readasempty");
ShowEmptyRows = WnC.Ef(conn.GetConnectionProperty("showemptyrows"), false);
IgnoreCalcError = WnC.Ef(conn.GetConnectionProperty("ignorecalcerror"), false);
includeCustomNames = WnC.Ef(rr.nO("includecustomnames"), true);
Dimension = WnC.Es(conn.GetConnectionProperty("Dimension"), Doc.N(sheetName));
nextId = rr.nO("rows@next");
skipTop = WnC.EC(conn.GetConnectionProperty("skipTop"), 0);
qid = (String)rr.nj("queryid");
parser = (EvdeFen.Sql.SqlParser)rr.nj("query");
limit = -1;
try {
// The query limit applies only when there are no criteria and no ORDER BY; otherwise limit stays
// -1 and every row is read.
if (parser.GetSelect().GetCriteria() == null && parser.GetSelect().GetOrderBy().Size() == 0) {
limit = parser.GetSelect().GetLimit();
}
if (parser.GetSelect().GetOffset() != -1) {
skipTop += parser.GetSelect().GetOffset();
}
// Example: with skipTop 0, an offset of 10 and a header row give skipTop 11.
if (UseHeaderRows) {
skipTop++;
}
if (includeCustomNames) {
var newName = Doc.zG(sheetName);
if (newName != null) {
sheetName = newName;
}
}
JRm rfo = new JRm();
rfo.n = IgnoreCalcError;
// With ShowEmptyRows the skip and limit go to Doc.T and are reset here so they are not applied
// twice. Otherwise the loop below applies them, and a continuation call with rows@next set skips
// nothing.
if (ShowEmptyRows) {
rs = Doc.T(qid, sheetName, limit, skipTop, Dimension, rfo);
skipTop = 0;
limit = -1;
}
else {
rs = Doc.T(qid, sheetName, -1, 0, Dimension, rfo);
if (!WnC.mU(nextId)) {
skipTop = 0;
}
}
}
catch (Exception e) {
throw new IDH("FastGet", WnC.vp(e));
}
BufferSize = WnC.EC(rr.nO("PageSize"), 2048);
if (WnC.mU(rr.nO("rows@next"))) {
try {
rs.zb();
}
catch (Exception e) {
throw new IDH("FastGet", WnC.vp(e));
}
}
firstColIndex = 0;
rt = rs.zE();
if (rt != null) {
firstColIndex = rt.U;
}
InternalColumns = WnC.CH(rr.nO("internalcolumns"), ";");
ColumnIndex = new int[InternalColumns.Length];
for (int i = 0; i < ColumnIndex.Length; i++) {
String col = InternalColumns[i];
ColumnIndex[i] = JRo.u(col);
}
outRow = rr.nW();
outRow.nD(true);
fsch = new Jlz();
// The row id sits at position 0 of the schema and of each result row; internal column j goes to
// position j+1.
rowIdIndex = 0;
for (int j = 0; j < InternalColumns.Length; j++) {
String col = InternalColumns[j];
fsch.M(col, j + 1);
}
fsch.M("rowid", rowIdIndex);
outRow.nE(fsch);
int rowCount = 0;
try {
while (rs.zz()) {
object[] rowVals = rs.zT();
int rowId = (int)rowVals[rowIdIndex];
// Rows with ids below the first index from rs.zE() are ignored and do not use up skipTop.
if (firstColIndex <= rowId) {
// skip
if (skipTop > 0) {
skipTop--;
continue;
}
rowCount++;
// for rowid
Jlf nrow = new Jlf(fsch.w());
nrow.K(fsch.w());
nrow.H(rowIdIndex, "" + rowId);
bool isEmpty = true;
for (int i = 0; i < InternalColumns.Length && i < rowVals.Length - 1; i++) {
object cell = rowVals[ColumnIndex[i]];
// A null cell becomes "" only with nullvaluemode readasempty, and an empty string is left unset
// only with emptyvaluemode readasnull. Values listed in nullvalues are treated like null but still
// mark the row non-empty.
if (cell == null) {
if (NullValueFlag) {
nrow.H(i + 1, "");
}
}
else if ("".Equals(cell)) {
isEmpty = false;
// case empty
if (!EmptyValueFlag) {
nrow.H(i + 1, "");
}
}
else {
String vals = "" + cell;
isEmpty = false;
if (WnC.Ex(NullValues, vals)) {
if (NullValueFlag) {
nrow.H(i + 1, "");
}
}
else {
nrow.H(i + 1, vals);
}
}
}
if (isEmpty && !ShowEmptyRows) {
rowCount--;
continue;
}
outRow.nT(nrow);
// Reaching PageSize stores IyU(sheet, row id).S() as rows@next, emits this row and returns.
if (rowCount == BufferSize) {
IyU rid = new IyU(sheetName, rowId);
rr.CO("rows@next", rid.S());
rr.ns();
return;
}
rr.ns();
if (limit != -1) {
if (rowCount >= limit) {
break;
}
}
}
}
rs.Pmm();
}
catch (Exception e) {
throw new IDH("FastGet", WnC.vp(e));
}
}
}
}// namespace
