/*
 * Plain holder of public flags, strings, a culture and two lookup tables as fields, with no
 * methods or behaviour of its own.
 */
using System;
using System.Globalization;


using EvdeFen.Sql;
namespace rxo220k {
internal class IyP {
public bool k;
public bool h;
public bool J;
public bool L;
public int F;
public string S;
public string dtr;
public string E;
public string A;
public CultureInfo y;
public JIR<string, bool> dts;
public JIR<string, string> e;
public object dtt;
public string u;
public bool dtu;
public bool D;
public bool U;
public bool Q;
public String[] W;
}// class IyP
}// namespace
