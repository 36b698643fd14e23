/*
 * Pairs a sheet name with a row id and renders them through WnC.Wy with the pattern "{0},{1}".
 */
using System;

using EvdeFen.Sql;
namespace rxo220k {
internal sealed class IyU {
public readonly String W;
public readonly int Q;
public IyU(String table, int index) {
this.W = table;
this.Q = index;
}
public String S() {
return WnC.Wy("{0},{1}", new String[] { W, "" + Q });
}
}// class IyU
}// namespace
