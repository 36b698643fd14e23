/*
 * Collects the fields from a parser into R and, at each row end, writes them to M as one row. x()
 * turns the first row into the column map T, and that row is also written as data only when
 * genericNames is set. IDH errors raised during a write are stored in q instead of being thrown.
 */
namespace rxo220k {
internal class WnS : Wnn {
private string prefix;
protected internal IDn M;
protected internal Jlz T;
protected internal Jlf R;
private bool addRowNumber;
private bool genericNames;
private int rowCount;
private WnH nameMapper;
public IDH q;
public WnS(IDn output) : this(output, false) {
}
public WnS(IDn output, bool addRowNumber) : this(output, addRowNumber, false, (string)null) {
}
public WnS(IDn output, bool addRowNumber, bool genericNames, string prefix) {
M = output;
this.R = new Jlf();
rowCount = 0;
this.addRowNumber = addRowNumber;
this.genericNames = genericNames;
this.prefix = prefix;
}
public void vF(string value) {
this.R.Add((object)value);
}
public virtual void vT() {
if (!x()) {
if (this.addRowNumber) {
rowCount++;
this.R.Add((object)string.Concat((object)rowCount));
}
try {
IDt row = M.nW();
row.nD(true);
row.nE(T);
row.nT(this.R);
M.ns();
} catch (IDH ex) {
q = ex;
}
}
this.R = new Jlf();
}
protected internal bool x() {
if (T == null) {
T = new Jlz();
int index = 0;
// A name is lowercased when h is set, then mapped, then replaced by Col0, Col1 and so on when
// genericNames is set, and finally prefixed.
foreach (object item in this.R) {
string name = item.ToString();
if (h) {
name = name.ToLower();
}
if (this.nameMapper != null) {
name = this.nameMapper.b(name);
}
if (genericNames) {
name = string.Concat((object)"Col", (object)index);
}
if (prefix != null) {
name = prefix + name;
}
T.M(name, (object)index++);
}
if (this.addRowNumber) {
T.M("rows@next", (object)index);
}
return !genericNames;
}
return false;
}
protected internal bool h = true;
}
}
