/*
 * Lists the tables of a workbook file. FI checks that the request names a file and opens it as a
 * JRl. It then writes one output row for each entry of Doc.B(), one for each entry of Doc.o() and,
 * if includecustomnames is true, one for each entry of Doc.r(). Each row is closed by
 * request.ns().
 */
using System;
using System.Collections.Generic;

using EvdeFen.Sql;
namespace rxo220k {
internal class ISR : IyS, IXl {
private object lockObject = new object();
private IDn request;
public string FY() {
return "";
}
/// <summary>
/// Emits one row per sheet, then every entry of Doc.o() once; custom names follow once at the end
/// when requested.
/// </summary>
public void FI(IDn req) {
this.request = req;
JRl Doc = null;
try {
Iyo.q("file", this.request);
// includecustomnames defaults to false here, so custom names are neither asked of JRl nor listed
// unless the request sets it.
bool includeCustomNames = WnC.Ef(this.request.nO("includecustomnames"), false);
Doc = new JRl(this.request.nO("file"), true, includeCustomNames);
ISH[] Sheets = Doc.B();
for (int Counter = 0; Counter < Sheets.Length; Counter++) {
this.request.CO("sheet", Sheets[Counter].Q);
this.request.CO("ishidden", WnC.mH(Sheets[Counter].j));
this.request.CO("TableType", "TABLE");
this.request.ns();
}
var tables = Doc.o();
var tableIter = tables.x();
while (tableIter.PmQ()) {
var sheet = (String)tableIter.PmP();
this.request.CO("sheet", sheet);
this.request.CO("value", tables.q(sheet));
this.request.CO("TableType", "TABLE");
this.request.ns();
}
if (includeCustomNames) {
var names = Doc.r();
var iter = names.x();
while (iter.PmQ()) {
var name = (String)iter.PmP();
this.request.CO("sheet", name);
this.request.CO("value", names.q(name));
this.request.CO("TableType", "TABLE");
this.request.ns();
}
}
}
catch (Exception e) {
// Every failure, the missing-file check included, is rethrown as an IDH wrapping the cause. The
// finally block still calls Doc.K() when the document was opened.
throw new IDH("FastListSheets", "List sheets is failed", e);
}
finally {
if (Doc != null) {
Doc.K();
}
}
}
}// class ISR
}// namespace
