/*
 * A static constructor fills shared state on first use: four settings into w (UseInternalName=true
 * is what QUm checks through w.h), a QUU registered with US.p, and four upper-case operation names
 * mapped to their handler types in H.
 */
using System;

namespace rxo150M {
internal class QUc {
	public static bool G = false;
	public static string[] W = null;
	public static iV w = new iV();
	public static oJ<string, Type> H = new oJ<string, Type>();
	public static oJ<string, Type> T = null;
	static QUc() {
	w.V("CanProcessQuery=false");
	w.V("TableNameDelimiter=#");
	w.V("UseInternalName=true");
	w.V("SortTables=false");
	US.p(new QUU());
	H.W("MELMETRO.EXCEL2OPS.CREATE", typeof(QiG));
	H.W("MELMETRO.EXCELADOOPS.EXECUTEOPERATION", typeof(QUm));
	H.W("MELMETRO.EXCELADOOPS.TESTCONNECTION", typeof(QUk));
	H.W("MELMETRO.EXCELADOOPS.CLOSECONNECTION", typeof(Qiz));
	}
	public QUc() {
	}
}
}
