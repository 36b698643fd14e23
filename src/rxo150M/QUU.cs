/*
 * Supplies a fresh QUQ instance from F on every call.
 */
namespace rxo150M {
internal sealed class QUU : UW {
	public QUU() {
	}
	public override id F() {
	id operations = new QUQ();
	return operations;
	}
}
}
