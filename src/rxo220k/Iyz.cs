/*
 * Inserts rows into a sheet of a workbook file. FI strips any range suffix from the sheet name,
 * opens a JRK and reads the cell, dataType and value attributes into lists. It then calls Doc.K,
 * Doc.e, one Doc.S per row and Doc.t, and reports the new row id back on the request.
 */
using System;

using EvdeFen.Sql;
namespace rxo220k {
internal class Iyz : IyS, IXl {
private JlH<String> values = new JlH<String>();
private JlH<String> dataTypes = new JlH<String>();
private JlH<String> cells = new JlH<String>();
private IDn request;
private int lastRowId;
public string FY() {
return "";
}
public void FI(IDn req) {
JRK Doc = null;
request = req;
try {
Iyo.q("sheet", request);
String sheet = request.nO("sheet");
sheet = StripRange(sheet);
Iyo.q("file", request);
Doc = new JRK(request.nO("file"));
// Batch mode reads one value attribute per RowValueAttr entry and checks only that each has as
// many values as dataTypes. It reports RowId# per row as Doc.p() + Counter + 1.
if (WnC.Ef(request.nO("batchInsert"), false)) {
int NumRowValues = request.nQ("RowValueAttr");
ReadAttribute("dataType", dataTypes);
ReadAttribute("cell", cells);
Doc.K(sheet, cells, NumRowValues);
Doc.e();
for (int Counter = 0; Counter < NumRowValues; Counter++) {
ReadAttribute(request.CQ("RowValueAttr", Counter), values);
if (values.H() == dataTypes.H()) // check datatype size == value size
{
Doc.S(values, dataTypes);
}
else {
throw new IDH("FastInsert", "The cells and values must match.");
}
lastRowId = Doc.p() + Counter + 1;
request.CO("RowId#", WnC.mB(lastRowId));
}
}
else {
ReadAttribute("value", values);
ReadAttribute("dataType", dataTypes);
ReadAttribute("cell", cells);
Doc.K(sheet, cells, 1);
Doc.e();
if ((values.H() == dataTypes.H() && cells.H() != 0 && values.H() == cells.H())) {
Doc.S(values, dataTypes);
}
else {
throw new IDH("FastInsert", "The cells and values must match.");
}
lastRowId = Doc.p() + 1;
request.CO("RowId", WnC.mB(lastRowId));
}
Doc.t();
request.ns();
}
catch (Exception e) {
throw new IDH("FastInsert", WnC.vp(e), e);
}
finally {
if (Doc != null) {
try {
Doc.V();
}
catch (Exception) {
}
}
}
}
private void ReadAttribute(String name, JlH<String> target) {
int NumValues = request.nQ(name);
// Clearing first lets values be reused for each batch row.
target.Clear();
for (int Counter = 0; Counter < NumValues; Counter++) {
target.y(Counter, WnC.Es(request.CQ(name, Counter), ""));
}
}
/// <summary>
/// Cuts the sheet name at the first '#', or else the first '!', through JIt.o; for "Sheet1!A1" the
/// index is 6.
/// </summary>
private String StripRange(String in1) {
int index = in1.IndexOf("#");
if (index == -1) {
index = in1.IndexOf("!");
}
if (index != -1) {
in1 = JIt.o(in1, 0, index);
}
return in1;
}
}// class Iyz
}// namespace
