/*
 * Abstract base that keeps the settings of one HTTP-style request in protected fields and leaves
 * the work to subclasses. Callers fill the fields through the paired getter and setter methods,
 * then call a verb method such as vw, vE or NX. Each verb writes the method name into S, stores
 * the given argument in y when there is one, calls the abstract jo and returns whatever NB() gives
 * afterwards. Query pairs collected in bfq become a string through b when jy finds no text in p.
 * Nv clears the per-request collections and keeps the other settings.
 */
using System;
using System.IO;

namespace rxo150M {
internal abstract class QUY : QUG
{
	protected internal Hm B;
	/// <summary>
	/// Subclasses do the actual work here; the verb methods call it only after S (and, in the
	/// one-argument forms, y) has been set, and read the result through NB() right after.
	/// </summary>
	protected internal abstract void jo();
	public abstract void vF(string p0, string p1);
	public abstract string NN();
	public abstract string Nh();
	public abstract int Nj();
	public abstract string NX();
	public abstract string NB();
	public abstract byte[] NR();
	public abstract Stream NL();
	protected internal string y = null; protected internal oP bfj = new oP(); protected internal string[] A = null; protected internal string[] t = null; protected internal string[] s = null; protected internal string Q = null; protected internal string v = null; protected internal string R = ""; protected internal string H = ""; protected internal string K = ""; protected internal string T = ""; protected internal string n = null; protected internal string o = "false"; protected internal int V = -1; protected internal string F = null; protected internal string J = null; protected internal string l = null; protected internal string a = null; protected internal string g = "auto"; protected internal string M = null; protected internal int d = -1; protected internal string bfk = null; protected internal string W = null; protected internal string X = null; protected internal oP bfl = new oP(); protected internal int bfm = 60; protected internal string bfn = null; protected internal string p = null; protected internal string c = null; protected internal string S = null; protected internal string u = null; protected internal byte[] bfo = null; protected internal bool O = true; protected internal oP h = new oP(); protected internal oP bfp = new oP(); protected internal byte[] r = new byte[0]; protected internal byte[] G = new byte[0]; protected internal oP bfq = new oP(); protected internal string E = null; protected internal byte[] bfr = null; protected internal string i = "1.1"; protected internal string z = "URL"; protected internal string Qy = null; protected internal bool I = true; protected internal string QQ = "utf-8"; protected internal string Qv = null; protected internal string QR = ""; protected internal string QH = ""; protected internal string QK = null; protected internal QUa x = null; protected internal string QT = null; protected internal int bfs = 1; protected internal string Qn = null; protected internal string Qo = null; protected internal bool bft = false;
	public QUY() {
	}
	/// <summary>
	/// Joins every key of j with its value as key=value pairs separated by &amp;, each value passed
	/// through Wo.st. The separator is written only once the builder already holds text, so keys a
	/// and b with values 1 and 2 give a=1&amp;b=2 when Wo.st leaves them as they are, and an empty
	/// map gives an empty string.
	/// </summary>
	protected internal string b(oP j) {
	rV builder = new rV();
	ox keys = j.O();
	while(keys.vt()) {
	string key = (string)keys.vs();
	if(builder.W() > 0) {
	builder.vI("&");
	}
	builder.vI(key);
	builder.vI("=");
	builder.vI(Wo.st((string)j.p(key)));
	}
	string result = builder.ToString();
	return result;
	}
	/// <summary>
	/// Adds a pair to bfq, which jy encodes with b only when p holds no text.
	/// </summary>
	public void vo(string j, string k) {
	bfq.i(j, k);
	}
	public void Ng(QUa j) {
	x = j;
	}
	public void vq(string j, string k) {
	bfj.i(j, k);
	}
	public string vw() {
	this.S = "get";
	jo();
	string j = NB();
	return j;
	}
	/// <summary>
	/// One-argument verb forms store the argument in y before running, so it replaces any value set
	/// earlier through NR.
	/// </summary>
	public string Nu(string j) {
	y = j;
	this.S = "get";
	jo();
	string k = NB();
	return k;
	}
	public string vE() {
	this.S = "post";
	jo();
	string j = NB();
	return j;
	}
	public string Nv(string j) {
	y = j;
	this.S = "post";
	jo();
	string k = NB();
	return k;
	}
	public string vZ() {
	this.S = "put";
	jo();
	string j = NB();
	return j;
	}
	public string NN(string j) {
	y = j;
	this.S = "put";
	jo();
	string k = NB();
	return k;
	}
	public string Ng() {
	this.S = "delete";
	jo();
	string j = NB();
	return j;
	}
	public string Nj(string j) {
	y = j;
	this.S = "delete";
	jo();
	string k = NB();
	return k;
	}
	public string Nu() {
	this.S = "head";
	jo();
	string j = NB();
	return j;
	}
	public string Nh(string j) {
	y = j;
	this.S = "head";
	jo();
	string k = NB();
	return k;
	}
	/// <summary>
	/// Upload has only this one-argument form, so y is always replaced.
	/// </summary>
	public string NX(string j) {
	y = j;
	this.S = "upload";
	jo();
	string k = NB();
	return k;
	}
	/// <summary>
	/// Resets bfj, bfl and bfq to new empty maps and A, t and p to null; y, S, the protocol version
	/// and the other settings are kept.
	/// </summary>
	public void Nv() {
	bfj = new oP();
	A = null;
	t = null;
	bfl = new oP();
	p = null;
	bfq = new oP();
	}
	public oP Ny() {
	oP j = h;
	return j;
	}
	public oP Nc() {
	oP j = bfp;
	return j;
	}
	public string NI() {
	string j = QR;
	return j;
	}
	public string Nm() {
	string j = this.QH;
	return j;
	}
	public string No() {
	string j = i;
	return j;
	}
	/// <summary>
	/// Accepts null (back to 1.1), "1" or "1.0" (stored as 1.0) and "1.1"; matching is exact, so
	/// "1.1 " or "HTTP/1.1" throws WV.
	/// </summary>
	public void NB(string j) {
	if(j == null) {
	i = "1.1";
	} else if(j.Equals("1.0") || j.Equals("1")) {
	i = "1.0";
	} else if(j.Equals("1.1")) {
	i = "1.1";
	} else {
	throw new WV("Unknown HTTP Protocol version: " + j);
	}
	}
	public string NF() {
	string j = y;
	return j;
	}
	public void NR(string j) {
	y = j;
	}
	public void NL(oP j) {
	bfj = j;
	}
	public oP Nq() {
	oP j = bfj;
	return j;
	}
	public string Ns() {
	string j = this.Q;
	return j;
	}
	public void Ny(string j) {
	this.Q = j;
	}
	public string Nt() {
	string j = v;
	return j;
	}
	public void Nc(string j) {
	v = j;
	}
	public string Nd() {
	string j = R;
	return j;
	}
	public void NI(string j) {
	R = j;
	}
	public string NK() {
	string j = this.n;
	return j;
	}
	public void Nm(string j) {
	this.n = j;
	}
	public void No(int j) {
	this.V = j;
	}
	public int NP() {
	int j = this.V;
	return j;
	}
	public void NF(string j) {
	F = j;
	}
	public string Na() {
	string j = F;
	return j;
	}
	public void Nq(string j) {
	J = j;
	}
	public string Nw() {
	string j = J;
	return j;
	}
	public void Ns(string j) {
	l = j;
	}
	public string NE() {
	string j = l;
	return j;
	}
	public void Nt(string j) {
	a = j;
	}
	public string NZ() {
	string j = a;
	return j;
	}
	public void Nd(string j) {
	g = j;
	}
	public string jg() {
	string j = g;
	return j;
	}
	public void NK(string j) {
	M = j;
	}
	public string ju() {
	string j = M;
	return j;
	}
	public void NP(int j) {
	this.d = j;
	}
	public int jv() {
	int j = this.d;
	return j;
	}
	public void Na(string j) {
	bfk = j;
	}
	public string jN() {
	string j = bfk;
	return j;
	}
	public void Nw(string j) {
	W = j;
	}
	public string jj() {
	string j = W;
	return j;
	}
	public string jh() {
	string j = X;
	return j;
	}
	public void NE(string j) {
	X = j;
	}
	public oP jX() {
	oP j = bfl;
	return j;
	}
	public void NZ(oP j) {
	bfl = j;
	}
	public void vs(string j, string k) {
	bfl.i(j, k);
	}
	public int jB() {
	int j = bfm;
	return j;
	}
	public void jg(int j) {
	bfm = j;
	}
	public string jR() {
	string j = bfn;
	return j;
	}
	public string jL() {
	string j = p;
	return j;
	}
	public void ju(string j) {
	jv(j);
	}
	/// <summary>
	/// Because &amp;&amp; binds before ||, p is returned when it holds text and also whenever bfq
	/// is empty; only a null or empty p with pairs in bfq builds the string with b. For example, p
	/// null with bfq {a=1} goes through b, while p null with an empty bfq returns null.
	/// </summary>
	public string jy() {
	string j;
	bool k = p != null && !p.Equals("") || !(bfq.l() > 0);
	if(!k) {
	j = b(bfq);
	} else {
	j = p;
	}
	return j;
	}
	public void jv(string j) {
	if(!Wo.sE(j)) {
	if(j.StartsWith("file://")) {
	p = Wo.ss(rU.M(j, "file://".Length));
	} else {
	p = j;
	}
	}
	}
	public void jN(string j) {
	c = j;
	}
	public string jc() {
	string j = c;
	return j;
	}
	public bool jI() {
	bool j = O;
	return j;
	}
	public void jj(bool j) {
	O = j;
	}
	public string jm() {
	string j = Qv;
	return j;
	}
	public void jh(string j) {
	Qv = j;
	}
}
}
