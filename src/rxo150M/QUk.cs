/*
 * Tests an Excel connection by running a GetTables operation (imB) on the current _connection
 * object. Success sets the success output to true. Any exception, including one from a.vB(), is
 * rethrown through QiH.Q as an ExecuteOperationException carrying the error text.
 */
using System;

namespace rxo150M {
internal class QUk : Ui {
	public void h(Hm a) {
	PG parameters = Uz.G(a.vN());
	parameters.vh("operation", "GetTables");
	aT service = (aT)a.uK("language.service");
	PG connection = service.uN("_connection");
	parameters.vh("connectionobject", connection.vu("connectionobject"));
	try {
	((Hc)(object)a).m(new imB(), parameters, null);
	a.uc("success", "true");
	a.vB();
	} catch(Exception ex) {
	string errorCode = "ExecuteOperationException";
	string message = "Test connection failed: {0}";
	object[] arguments = new object[1];
	arguments[0] = Lz.U(ex);
	throw QiH.Q(errorCode, message, arguments);
	}
	}
	public string o() {
	rV builder = new rV();
	builder.vI("<mirorel:info                     desc='Test the connection to Excel.'>");
	builder.vI("<output name='success'        desc='Whether the test was successful or not.' />");
	builder.vI("</mirorel:info>");
	string info = builder.ToString();
	return info;
	}
	public QUk() {
	}
}
}
