/*
 * Describes a command that closes alive HTTP connections, and hands the required connectionid
 * input to QUH.C.
 */
namespace rxo150M {
internal class QUV : Ui {
	public string o() {
	string info = "<mirorel:info desc='Close the alive http connections.'><input name='connectionid' desc='The connection id.' required='true' /></mirorel:info>";
	return info;
	}
	public void h(Hm a) {
	QUH.C(a.us("connectionid"));
	}
	public QUV() {
	}
}
}
