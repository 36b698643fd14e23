/*
 * Handles one Excel operation request. h stores the operation name and the request, then
 * GetTables, GetColumns or ExecuteRowOperation builds a parameter set and runs a matching
 * operation object through Hc.m, with this instance as the QL callback. Every path starts with
 * AddConnectionProperties, which turns the language service's _connection and _query settings into
 * operation parameters, and results come back through u, which calls request.vB(). request must be
 * set by h before any helper runs, and LoadWritableColumns must fill columnIndexes and columnInfos
 * before AddCellValues reads them.
 */
using System;

namespace rxo150M {
internal class QUm : Ui, QL
{
	private string operation;
	public void h(Hm a) {
		operation = a.us("operation");
		// A null or empty operation is rejected before request is stored.
		bool specified = operation != null && operation.Length > 0;
		if(!specified) {
		throw QiH.Q("ExecuteOperationException", "The operation to execute was not specified.", new object[0]);
		}
		request = a;
		// Names are compared with rU.i; anything other than GetColumns and GetTables goes to
		// ExecuteRowOperation, which throws for unknown names.
		if(rU.i(operation, "GetColumns")) {
		this.GetColumns();
		} else if(rU.i(operation, "GetTables")) {
		this.GetTables();
		} else {
		this.ExecuteRowOperation(operation);
		}
	}
	private void GetTables() {
	PG parameters = Uz.q();
	this.AddConnectionProperties(parameters);
	string tableName = request.us("TableName");
	if(!Wo.sE(tableName)) {
	parameters.vh("TableName", tableName);
	}
	parameters.vh("includecustomnames", "true");
	((Hc)(object)request).m(new QiJ(), parameters, this);
	}
	private void GetColumns() {
	PG parameters = Uz.q();
	this.AddConnectionProperties(parameters);
	string tableName = request.us("TableName");
	parameters.vh("sheet", tableName);
	parameters.vh("HeaderOnly", "true");
	parameters.vh("limit", "1");
	((Hc)(object)request).m(new QiP(), parameters, this);
	}
	private void ExecuteRowOperation(string name) {
	PG parameters = Uz.q();
	this.AddConnectionProperties(parameters);
	// Row parameters are written after the connection ones, so a RowId key from the request input
	// is set after the one AddConnectionProperties wrote.
	CopyRowParameters(parameters);
	if(rU.i(name, "QueryData")) {
	parameters.vh("query", "");
	((Hc)(object)request).m(new QiB(), parameters, this);
	} else if(rU.i(name, "UpdateRow")) {
	// Update and append first collect the writable columns, then add a cell#, dataType#, value#
	// triple for each one the request supplies.
	LoadWritableColumns();
	AddCellValues(parameters);
	((Hc)(object)request).m(new QiT(), parameters, this);
	} else if(rU.i(name, "AppendRow")) {
	LoadWritableColumns();
	AddCellValues(parameters);
	((Hc)(object)request).m(new Qic(), parameters, this);
	} else if(rU.i(name, "DeleteRow")) {
	parameters.vh("count", "1");
	((Hc)(object)request).m(new QiY(), parameters, this);
	} else {
	string errorCode = "ExcecuteOperationException";
	string message = "The operation [{0}] is not supported.";
	object[] arguments = new object[1];
	arguments[0] = name;
	throw QiH.Q(errorCode, message, arguments);
	}
	}
	private void CopyRowParameters(PG parameters) {
	PG input = request.vN();
	string[] keys = input.vc();
	for(int index = 0; index < keys.Length; index++) {
	string key = keys[index];
	if(rU.i(key, "table") || rU.i(key, "@x-http-method") || rU.i(key, "operation")) {
	continue;
	}
	if(rU.i(key, "RowId")) {
	parameters.vh("RowId", input.vu(key));
	} else if(rU.i(key, "rows@next")) {
	parameters.vh("rows@next", input.vu(key));
	}
	}
	}
	private void AddConnectionProperties(PG parameters) {
	az service = (az)request.uK("language.service");
	PG connection = service.uN("_connection");
	string excelFile = connection.vu("ExcelFile");
	// ExcelFile must be set or the request fails; it is sent under both file and ExcelFile.
	if(Wo.sE(excelFile)) {
	throw QiH.Q("ExecuteOperationException", "You must specify an Excel file: Set the ExcelFile property to an .xlsx file.", new object[0]);
	}
	parameters.vh("file", excelFile);
	parameters.vh("ExcelFile", excelFile);
	string allowFormula = connection.vu("AllowFormula");
	if(!Wo.sE(allowFormula)) {
	parameters.vh("AllowFormula", allowFormula);
	}
	string crossSheetReferences = connection.vu("HasCrossSheetReferences");
	if(!Wo.sE(crossSheetReferences)) {
	parameters.vh("HasCrossSheetReferences", crossSheetReferences);
	}
	// Header, Orientation, Recalculate and IgnoreCalcError always get a value, falling back to
	// true, Vertical, true and false respectively.
	string header = connection.vu("Header");
	if(!Wo.sE(header)) {
	parameters.vh("Header", header);
	} else {
	parameters.vh("Header", "true");
	}
	string orientation = connection.vu("Orientation");
	if(!Wo.sE(orientation)) {
	parameters.vh("Orientation", orientation);
	} else {
	parameters.vh("Orientation", "Vertical");
	}
	string logFile = connection.vu("LogFile");
	if(!Wo.sE(logFile)) {
	parameters.vh("LogFile", logFile);
	}
	bool readOnly = Wo.b(connection.vu("ReadOnly"), false);
	if(readOnly) {
	parameters.vh("ReadOnly", "true");
	}
	bool bufferChanges = Wo.b(connection.vu("BufferChanges"), false);
	if(bufferChanges) {
	parameters.vh("BufferChanges", "true");
	}
	string hashCode = connection.vu("_hashcode");
	if(!Wo.sE(hashCode)) {
	parameters.vh("ConnectionId", hashCode);
	}
	string pageSize = connection.vu("PageSize");
	if(!Wo.sE(pageSize)) {
	parameters.vh("PageSize", pageSize);
	}
	string tempDb = connection.vu("TempDb");
	if(!Wo.sE(tempDb)) {
	parameters.vh("TempDb", tempDb);
	}
	string emptyValueReadMode = connection.vu("EmptyValueReadMode");
	if(!Wo.sE(emptyValueReadMode)) {
	parameters.vh("EmptyValueReadMode", emptyValueReadMode);
	}
	string nullValueReadMode = connection.vu("NullValueReadMode");
	if(!Wo.sE(nullValueReadMode)) {
	parameters.vh("NullValueReadMode", nullValueReadMode);
	}
	string table = request.us("Table");
	if(!Wo.sE(table)) {
	parameters.vh("sheet", table);
	}
	// RowId is always present: empty unless the request gives one.
	parameters.vh("RowId", "");
	string rowId = request.us("RowId");
	if(!Wo.sE(rowId)) {
	parameters.vh("RowId", rowId);
	}
	string enhancedSql = connection.vu("SupportEnhancedSQL");
	if(!Wo.sE(enhancedSql)) {
	parameters.vh("SupportEnhancedSQL", enhancedSql);
	}
	PG query = service.uN("_query");
	if(query != null) {
	// Criteriaq is the name QUi resolves with bracketed column names; ordering likewise comes from
	// OrderByq.
	string criteria = query.vu("Criteriaq");
	if(!Wo.sE(criteria)) {
	parameters.vh("criteria", criteria);
	}
	string cellRange = query.vu("CellRange");
	if(!Wo.sE(cellRange)) {
	parameters.vh("cellrange", cellRange);
	// The range is appended to the sheet only when a Table was given and the sheet has no # yet.
	// Table Sheet1 with CellRange #A5:*9 gives sheet Sheet1#A5:*9. With no Table, the short
	// circuit skips reading sheet.
	bool keepSheet = Wo.sE(table) || parameters.vu("sheet").IndexOf("#") >= 0;
	if(!keepSheet) {
	parameters.vh("sheet", parameters.vu("sheet") + cellRange);
	}
	}
	string orderBy = query.vu("OrderByq");
	if(!Wo.sE(orderBy)) {
	parameters.vh("OrderBy", orderBy);
	}
	string limit = query.vu("limit");
	if(!Wo.sE(limit)) {
	parameters.vh("limit", limit);
	}
	}
	string scheme = connection.vu("TypeDetectionScheme");
	int rowScanDepth = Wo.A(connection.vu("RowScanDepth"), 0);
	// TypeDetectionScheme is matched case-insensitively. Empty or none sends RowScanDepth 0,
	// rowscan sends the RowScanDepth setting read by Wo.A with fallback 0, columnformat sends -1,
	// and any other value throws HG.
	bool noDetection = Wo.sE(scheme) || scheme.ToLower().Equals("none");
	if(!noDetection) {
	if(scheme.ToLower().Equals("rowscan")) {
	parameters.vh("RowScanDepth", string.Concat(rowScanDepth));
	} else if(scheme.ToLower().Equals("columnformat")) {
	parameters.vh("RowScanDepth", "-1");
	} else {
	throw new HG("Excel Exception", "Unknown TypeDetectionScheme [" + scheme + "]");
	}
	} else {
	parameters.vh("RowScanDepth", "0");
	}
	string emptyTextMode = connection.vu("EmptyTextMode");
	if(!Wo.sE(emptyTextMode)) {
	parameters.vh("EmptyTextMode", emptyTextMode);
	}
	string recalculate = connection.vu("Recalculate");
	if(!Wo.sE(recalculate)) {
	parameters.vh("Recalculate", recalculate);
	} else {
	parameters.vh("Recalculate", "true");
	}
	string ignoreCalcError = connection.vu("IgnoreCalcError");
	if(!Wo.sE(ignoreCalcError)) {
	parameters.vh("IgnoreCalcError", ignoreCalcError);
	} else {
	parameters.vh("IgnoreCalcError", "false");
	}
	string formulaExtension = connection.vu("FormulaExtension");
	if(!Wo.sE(formulaExtension)) {
	parameters.vh("FormulaExtension", formulaExtension);
	}
	// The header location follows the Header and Orientation sent above, their defaults included,
	// so unset ones give TOP.
	bool hasHeader = icm.x(parameters.vu("Header"));
	// Header true gives TOP for vertical and LEFT otherwise; header false gives NONE for vertical
	// and NONEVERTICAL otherwise.
	if(hasHeader) {
	if(rU.i(parameters.vu("Orientation"), "vertical")) {
	parameters.vh("HeaderLocation", "TOP");
	} else {
	parameters.vh("HeaderLocation", "LEFT");
	}
	} else {
	if(rU.i(parameters.vu("Orientation"), "vertical")) {
	parameters.vh("HeaderLocation", "NONE");
	} else {
	parameters.vh("HeaderLocation", "NONEVERTICAL");
	}
	}
	// The raw TypeDetectionScheme and, when set, the raw RowScanDepth text are written again after
	// the computed depth.
	string schemeValue = connection.vu("TypeDetectionScheme");
	if(!Wo.sE(schemeValue)) {
	parameters.vh("TypeDetectionScheme", schemeValue);
	}
	string depthValue = connection.vu("RowScanDepth");
	if(!Wo.sE(depthValue)) {
	parameters.vh("RowScanDepth", depthValue);
	}
	}
	/// <summary>
	/// Fetches column metadata for the query's table through imL and keeps the writable ones,
	/// skipping read-only columns and any named target or id in any letter case.
	/// </summary>
	private void LoadWritableColumns() {
	aT service = (aT)request.uK("language.service");
	PG query = service.uN("_query");
	PG connection = service.uN("_connection");
	PG input = request.vX();
	input.vh("connectionobject", connection.vu("connectionobject"));
	input.vh("query:table", query.vu("table"));
	PG[] columns = ((Hc)(object)request).uo(new imL(), input);
	if(columns != null) {
	for(int index = 0; index < columns.Length; index++) {
	PG column = columns[index];
	bool isReadOnly = Wo.b(column.vu("isreadonly"), false);
	bool skip = isReadOnly || column.vu("columnname").ToLower().Equals("target") || column.vu("columnname").ToLower().Equals("id");
	if(!skip) {
	string columnName = null;
	// With UseInternalName (set to true in QUc) the internal column name is preferred; an empty
	// one falls back to columnname.
	if(QUc.w.h("UseInternalName")) {
	columnName = column.vu("internalcolumnname");
	}
	if(Wo.sE(columnName)) {
	columnName = column.vu("columnname");
	}
	// The index is columnInfos.Q() read before the Add, and AddCellValues later passes it to
	// columnInfos.G to get this column back.
	columnIndexes.i(columnName, (object)columnInfos.Q());
	columnInfos.Add((object)column);
	}
	}
	}
	}
	private void AddCellValues(PG parameters) {
	PG input = request.vN();
	ox names = columnIndexes.O();
	while(names.vt()) {
	string name = (string)names.vs();
	string value = input.vu(name);
	// Columns with no value in the request input are left out, so only the cells the request gives
	// are sent.
	if(!Wo.sE(value)) {
	int index = (int)columnIndexes.p(name);
	PG column = (PG)columnInfos.G(index);
	parameters.vh("cell#", name);
	string dataType = column.vu("systemdatatype");
	parameters.vh("dataType#", dataType);
	parameters.vh("value#", value);
	}
	}
	}
	public string o() {
	string info = "";
	return info;
	}
	/// <summary>
	/// Callback from the operations started with this as QL: for GetTables, the sheet value is
	/// copied into tablename before request.vB().
	/// </summary>
	public void u(PG a) {
	if(operation.Equals("GetTables")) {
	string sheet = a.vu("sheet");
	a.vh("tablename", sheet);
	}
	request.vB();
	}
	private Hm request = null; private oP columnIndexes = new oP(); private oV columnInfos = new oV();
	public QUm() {
	}
}
}
