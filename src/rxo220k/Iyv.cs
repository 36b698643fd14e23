/*
 * Describes a sheet's columns as output rows. FI opens the document, picks a type detection scheme
 * and reads up to rowScandepth rows into a buffer. It derives header names and type codes from
 * that buffer, or from the result set's column info. It then writes one row per column: a
 * read-only RowId key first, then each worksheet column inside the known index range, with
 * repeated names suffixed.
 */
using System;

using EvdeFen.Sql;
namespace rxo220k {
internal class Iyv : IyS, IXl {
public string FY() {
return "";
}
public void FI(IDn req) {
IDataConnection conn = (IDataConnection)req.nj("connection");
JRC Doc = null;
bool Header, IgnoreCalcError, UseSimpleNames, includeCustomNames;
String Dimension;
int rowScandepth;
bool doTypeDection, scanFixedType, skipFirstheader;
String rowdec;
int skipTop;
JRG rs = null;
JRy range = null;
try {
Doc = dtk.M(conn.GetConnectionProperty("_userconnection"), req);
}
catch (Exception e) {
throw new IDH("FastGetHeader", WnC.vp(e));
}
Header = WnC.Ef(conn.GetConnectionProperty("Header"), true);
IgnoreCalcError = WnC.Ef(conn.GetConnectionProperty("ignorecalcerror"), false);
UseSimpleNames = WnC.Ef(conn.GetConnectionProperty("UseSimpleNames"), false);
includeCustomNames = WnC.Ef(req.nO("includecustomnames"), true);
Dimension = conn.GetConnectionProperty("Dimension");
rowScandepth = 1;
doTypeDection = false;
scanFixedType = false;
skipFirstheader = false;
rowdec = IyS.t(req, "typedetectionscheme", "NONE");
skipTop = WnC.EC(conn.GetConnectionProperty("skipTop"), 0);
// rowscan and columnstyle scan rows for types and count one extra row for the header; columnstyle
// also sets OPT.O.e. none forces type 16 on every column but the first. Any other scheme keeps the
// types from the result set's column info.
if (WnC.Ep(rowdec, "rowscan")) {
doTypeDection = true;
rowScandepth = WnC.EC(req.nO("rowScandepth"), 1);
if (Header) {
rowScandepth++;
}
}
else if (WnC.Ep(rowdec, "none")) {
scanFixedType = true;
}
else if (WnC.Ep(rowdec, "columnstyle")) {
doTypeDection = true;
skipFirstheader = true;
rowScandepth = WnC.EC(req.nO("rowScandepth"), 1);
if (Header) {
rowScandepth++;
}
}
Iyo.q("sheet", req);
String sheetName = req.nO("sheet");
int minIndex = -1;
int maxIndex = -1;
int limit = -1;
int firstColindex = 0;
bool isEmpty = false;
try {
JRn OPT = new JRn();
OPT.W = skipTop;
OPT.O.o = false;
OPT.O.n = IgnoreCalcError;
OPT.O.e = skipFirstheader;
OPT.gco = Dimension;
if (includeCustomNames) {
var newName = Doc.zG(sheetName);
if (newName != null) {
sheetName = newName;
}
}
range = JRy.g(sheetName);
if (range != null) {
minIndex = range.J.M;
maxIndex = range.J.J;
limit = range.J.u;
}
rs = Doc.hR(sheetName, OPT);
rs.zb();
var rt = rs.zE();
// Only when no JRy range was found do the bounds come from the result set.
if (minIndex == -1 && maxIndex == -1) {
if (rt != null) {
minIndex = rt.y;
maxIndex = rt.F;
firstColindex = rt.U;
}
}
if (!JRo.q(rt)) {
isEmpty = true;
rowScandepth = WnC.EC(conn.GetConnectionProperty("rowScandepth"), 1);
if (Header) {
rowScandepth++;
}
}
}
catch (Exception e) {
throw new IDH("FastGetHeader", WnC.vp(e));
}
try {
int rowCount = 0;
int rowIdIndex = 0;
var headers = new JlH<object[]>();
bool isEmptyFlag = true;
// Buffers the first rowScandepth rows whose id is at least firstColindex. When a JRy range set a
// limit, rows with lower ids are skipped.
while (rs.zz()) {
isEmptyFlag = false;
object[] rowVals = rs.zT();
int rowId = (int)rowVals[rowIdIndex];
if (firstColindex <= rowId) {
if (limit != -1) {
if (limit > rowId) {
continue;
}
}
if (rowVals != null) {
headers.Add(rowVals);
}
rowCount++;
if (rowCount >= rowScandepth) {
break;
}
}
}
if (isEmpty) {
JRR range2 = GetUsedRange(headers);
Doc.r(sheetName, JRo.p(range2));
if (range == null) {
minIndex = range2.y;
maxIndex = range2.F;
}
}
// An empty result gets one blank row of width maxIndex - minIndex + 2, so GetHeaderNames sizes its
// array from the bounds instead of returning two slots. Example: bounds 1 and 3 give 4 slots.
if (isEmptyFlag && maxIndex != -1) {
headers.Add(new object[maxIndex - minIndex + 2]);
}
String[] headerNames = GetHeaderNames(headers, Header, maxIndex - minIndex + 2, UseSimpleNames);
int[] types = GetColumnTypes(headers, rs.zD(), Header, doTypeDection, scanFixedType);
String[] ColumnNames = new String[0];
String userHeader = req.nO("headernames");
if (!WnC.mU(userHeader)) {
ColumnNames = WnC.CH(userHeader, ",");
}
if (!isEmpty && maxIndex != -1) {
if (maxIndex >= headerNames.Length) {
throw Iym.l("ExcelException", "The selected range is out of the index.");
}
}
// Counts how often each name was used, and a repeat gets the current count appended: Name, Name,
// Name become Name, Name1, Name2. RowId is counted first, so a sheet column with that name becomes
// RowId1.
var HashList = new JIR<string, int>();
for (int i = 0; i < headerNames.Length; i++) {
int checkingType = 16;
if (types != null && i < types.Length) {
// Type 0, meaning nothing was detected, and columns beyond the type array fall back to 16.
checkingType = types[i] == 0 ? 16 : types[i];
}
if (i == 0) {
req.CO("IsKey", "true");
req.CO("IsReadOnly", "true");
req.CO("Description", "The auto generated primary key of the table");
req.CO("DataTypeName", aWI.f(checkingType));
req.CO("InternalColumnName", "RowId");
req.CO("ColumnName", "RowId");
HashList.hn(WnC.mt("RowId"), 1);
}
else {
if ((minIndex != -1 && minIndex > i) || (maxIndex != -1 && maxIndex < i)) {
continue;
}
String uniqId = JRo.t(i);
req.CO("InternalColumnName", uniqId);
req.CO("IsKey", "false");
req.CO("IsReadOnly", "false");
req.CO("Description", "The column is auto generated and mapped to a column in the worksheet");
req.CO("DataTypeName", aWI.f(checkingType));
String colName;
// User headernames are matched by column index, so entry 0 is never used, since index 0 is RowId.
if (i < ColumnNames.Length) {
colName = ColumnNames[i];
}
else {
colName = WnC.mU(headerNames[i]) ? uniqId : headerNames[i];
}
String ColHash = WnC.mt(colName);
if (HashList.ContainsKey(ColHash)) {
int Cnt = HashList.q(ColHash);
colName = colName + Cnt;
HashList.hn(ColHash, ++Cnt);
}
else {
HashList.hn(ColHash, 1);
}
req.CO("ColumnName", colName);
}
req.ns();
}
}
catch (Exception e) {
throw new IDH("FastGetHeader", WnC.vp(e));
}
finally {
if (rs != null) {
try {
rs.Pmm();
}
catch (Exception) {
}
}
}
}
/// <summary>
/// Maps a cell value's runtime type to a type code. Null gives 0, which ScanColumnTypes treats as
/// no information, and unknown types give 16.
/// </summary>
private int DetectType(object obj) {
if (obj == null) {
return 0;
}
if (obj is double) {
return 8;
}
if (obj is int) {
return 11;
}
if (obj is WSD) {
return 5;
}
if (obj is WSP) {
return 17;
}
if (obj is WSy) {
return 6;
}
if (obj is bool) {
return 3;
}
return 16;
}
/// <summary>
/// Uses only the first buffered row, and the array is at least maxSize long. Without header rows
/// every name stays null, so generated names are used. An empty buffer yields two null names.
/// </summary>
private string[] GetHeaderNames(JlH<object[]> outList, bool rowHeaders, int maxSize, bool simple) {
if (outList.H() > 0) {
var row = outList.p(0);
String[] columns = new String[maxSize > row.Length ? maxSize : row.Length];
if (rowHeaders) {
for (int i = 0; i < columns.Length && i < row.Length; i++) {
if (simple) {
String hd = Iyo.V(row[i]);
columns[i] = WnC.NJ(hd == null ? "" : hd);
}
else {
columns[i] = Iyo.V(row[i]);
}
}
}
return columns;
}
return new String[2];
}
private int[] GetColumnTypes(JlH<object[]> outList, JRS[] columnsInfos, bool rowHeaders, bool scanDateTime, bool scanFixedType) {
int[] types = null;
if (scanDateTime) {
types = ScanColumnTypes(outList, rowHeaders);
}
else if (columnsInfos != null) {
types = new int[columnsInfos.Length];
for (int i = 0; i < columnsInfos.Length; i++) {
if (scanFixedType && i != 0) {
types[i] = 16;
}
else {
types[i] = columnsInfos[i].V();
}
}
}
else {
types = new int[] { 11 };
}
return types;
}
/// <summary>
/// Skips the header row, and the first scanned row fixes the width. Each column keeps its first
/// non-null type and becomes 16 on any conflict: 1.5 then true gives 8, then 16.
/// </summary>
private int[] ScanColumnTypes(JlH<object[]> outList, bool header) {
int[] types = null;
int size = outList.H();
for (int i = header ? 1 : 0; i < size; i++) {
object[] row = outList.p(i);
if (types == null) {
types = new int[row.Length];
}
for (int j = 0; j < row.Length; j++) {
if (j < types.Length) {
int t = DetectType(row[j]);
if (t != 0) {
if (types[j] == 0) { // init
types[j] = t;
}
else if (types[j] != t) { // invalid type
types[j] = 16;
}
}
}
}
}
return types;
}
/// <summary>
/// Range[0] starts at 1 and takes only smaller values of j+1, so it stays 1. Range[1] is the
/// highest index of a non-null cell, at least 1. Range[2] grows for each row before the first row
/// with a value, since the flag is not set back. Example: rows [null,null] and [null,"a"] give 1,
/// 1, 2, 0.
/// </summary>
private JRR GetUsedRange(JlH<object[]> outList) {
int[] Range = new int[]
{
1,
1,
1,
1
};
bool isEmtyRow;
isEmtyRow = true;
for (int i = 0; i < outList.H(); i++) {
object[] row = outList.p(i);
for (int j = 0; j < row.Length; j++) {
if (row[j] != null) {
Range[0] = Range[0] <= (j + 1) ? Range[0] : (j + 1);
Range[1] = Range[1] >= j ? Range[1] : j;
isEmtyRow = false;
}
}
if (isEmtyRow) {
Range[2]++;
}
}
Range[3] = 0;
return new JRR(Range[0], Range[1], Range[2], Range[3]);
}
}// class Iyv
}// namespace
