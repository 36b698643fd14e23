/*
 * Static helpers for spreadsheet work. They convert column letters and cell references to
 * zero-based indexes and back, and turn serial day numbers into DateTime values or formatted
 * strings. They also map type codes to type names, decode _xHHHH_ escapes and reject requests that
 * lack an attribute.
 */
using System;
using System.Globalization;


using EvdeFen.Sql;
namespace rxo220k {
/// <summary>
/// This class provides functions for the related process of Excel which contains Generic utilities
/// </summary>
internal class Iyo {
private static long epochTicks = 621355968000000000;
private static long ticksPerMillisecond = 10000;
private static Jlv dateFormatter = new Jlv("yyyy-MM-dd'T'HH:mm:ss.S");
/// <summary>
/// Convert base Excel string to the index value of SpreadSheet 
/// </summary>
public static int t(String columnText) {
int columnNumber = 0;
int charCount = columnText.Length;
for (int i = 0; i < charCount; i++) {
columnNumber = columnNumber * 26 + columnText[i] - 'A' + 1;
}
columnNumber--;
return columnNumber;
}
/// <summary>
/// Inverse of t. It adds one, then takes remainders from 1 to 26, with 0 mapped to 26 so Z has no
/// zero digit, and prepends each letter. Example: 27 becomes 28; remainder 2 gives B, (28-2)/26=1
/// gives A, so the result is AB.
/// </summary>
public static String H(int columnNumber) {
var columnName = new JWR();
columnNumber++;
while (columnNumber > 0) {
var modulo = columnNumber % 26;
modulo = modulo == 0 ? 26 : modulo;
columnNumber = (columnNumber - modulo) / 26;
columnName.hF(0, ((char)('A' + modulo - 1)).ToString());
}
return columnName.ToString();
}
/// <summary>
/// Convert base Excel string to the index value of SpreadSheet 
/// </summary>
public static long f(String columnText) {
int columnNumber = 0;
int rowNumber = 0;
var charCount = columnText.Length;
int i;
int ch;
for (i = 0; i < charCount; i++) {
ch = columnText[i];
if (ch >= 'a' && ch <= 'z') {
columnNumber = columnNumber * 26 + ch - 'a' + 1;
}
else if (ch >= 'A' && ch <= 'Z') {
columnNumber = columnNumber * 26 + ch - 'A' + 1;
}
else {
break;
}
}
columnNumber--;
while (i < charCount) {
ch = columnText[i++];
if (ch >= '0' && ch <= '9') {
rowNumber = rowNumber * 10 + ch - '0';
}
}
rowNumber--;
return ((rowNumber & 0xFFFFFFFFL) << 32) | (columnNumber & 0xFFFFFFFFL);
}
/// <summary>
/// Values above the cutoff return DateTime.MaxValue. DateFlag adds 1462 days, and serials below 60
/// move forward one day before c runs.
/// </summary>
public static DateTime p(double number, bool DateFlag) {
if (number > 2958465.99) {
return DateTime.MaxValue;
}
if (DateFlag) {
number += 1462;
}
if (number < 60) {
number++;
}
return c(number);
}
public static bool u(String value, double[] rTmpValue) {
return Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out rTmpValue[0]);
}
public static DateTime c(double value) {
int MilliSeconds = 86400000;
var ScaleFactor = 10000;
var TicksOneDay = TimeSpan.TicksPerDay;
var BaseTicksOffset = TicksOneDay * 693593;
var TotalTimeOffset = (long)(value * MilliSeconds + (value >= 0 ? 0.5 : -0.5));
// For negative values this flips the sign of the part within a day, so whole days count back while
// the time of day counts forward. Example: -1.25 days is -108000000 ms with remainder -21600000,
// which becomes -64800000, or -0.75 days.
if (TotalTimeOffset < 0) { TotalTimeOffset -= (TotalTimeOffset % MilliSeconds) * 2; }
TotalTimeOffset += BaseTicksOffset / ScaleFactor;
TotalTimeOffset *= ScaleFactor;
return new DateTime(TotalTimeOffset);
}
public static String B(String type) {
if (WnC.mU(type)) {
return "string";
}
if (type.Equals("date")) {
return "datetime";
} else if (type.Equals("n")) {
return "double";
} else if (type.Equals("b")) {
return "bool";
} else if (type.Equals("e")) {
return "string";
} else {
return "string";
}
}
public static String M(int LogicalType, bool DateFlag) {
switch (LogicalType) {
case 0:
return "string";
case 1:
if (DateFlag) {
return "datetime";
}
return "double";
case 2:
return "bool";
case 3:
return "string";
case 4:
return "string";
case 6:
return "datetime";
default:
return "string";
}
}
public static int r(String type) {
if (WnC.mU(type)) {
return 0;
}
if (WnC.Ep(type, "double") || WnC.Ep(type, "datetime")) {
return 1;
}
if (WnC.Ep(type, "bool")) {
return 2;
}
return 0;
}
public static String f(String v, CultureInfo culture) {
var rTmpValue = new double[1];
if (u(v, rTmpValue)) {
IFormatProvider Formatter = culture.NumberFormat;
return rTmpValue[0].ToString(null, Formatter);
}
return v;
}
/// <summary>
/// Formats a raw cell string by type name. A double is re-printed in the culture's number format.
/// For bool, "0" becomes FALSE and anything else TRUE. A datetime serial goes through p and
/// dateFormatter. Other types go through DecodeEscapedChars. Doubles and dates that fail to parse
/// come back unchanged.
/// </summary>
public static String u(String v, String type, bool DateFlag, CultureInfo culture) {
var rTmpValue = new double[1];
if (WnC.Ep(type, "double")) {
if (u(v, rTmpValue)) {
IFormatProvider Formatter = culture.NumberFormat;
return rTmpValue[0].ToString(null, Formatter);
}
return v;
}
if (WnC.Ep(type, "bool")) {
if (v.Equals("0")) {
return "FALSE";
}
return "TRUE";
}
if (WnC.Ep(type, "datetime")) {
if (u(v, rTmpValue)) {
var DateValue = p(rTmpValue[0], DateFlag);
return dateFormatter.l(DateValue);
}
return v;
}
return DecodeEscapedChars(v);
}
/// <summary>
/// Fills each negative field of a from b, or returns b outright when a.M() is true; a is changed in
/// place.
/// </summary>
public static IyX S(IyX a, IyX b) {
if (a.M()) {
a = b;
}
else {
if (a.v < 0) {
a.v = b.v;
}
if (a.T < 0) {
a.T = b.T;
}
if (a.H < 0) {
a.H = b.H;
}
if (a.D < 0) {
a.D = b.D;
}
}
return a;
}
public static String V(Object obj) {
if (obj == null) {
return null;
}
return obj.ToString().Trim();
}
/// <summary>
/// Replaces each _xHHHH_ with the character of that hex code, so "a_x0041_b" becomes "aAb".
/// Underscore pairs around anything else are written back as they were, and an unmatched trailing
/// underscore keeps the rest of the string.
/// </summary>
private static String DecodeEscapedChars(String value) {
if (value == null) {
return value;
}
bool started = false;
int start = -1;
JWR sbuf = new JWR();
for (int i = 0; i < value.Length; i++) {
char c = value[i];
if (c == '_') {
if (started) {
if ((i - start) == 5 && value[start] == 'x' && (i - (start + 1)) == 4) {
try {
long n = int.Parse(value.Substring(start + 1, i - (start + 1)), NumberStyles.HexNumber);
sbuf.zj((char)n);
started = false;
continue;
}
catch (Exception) { }
}
started = false;
sbuf.zj("_");
sbuf.zj(value.Substring(start, i - start));
sbuf.zj("_");
}
else {
started = true;
start = i + 1;
}
}
else if (!started) {
sbuf.zj(c);
}
}
if (started) {
sbuf.zj("_");
sbuf.zj(value.Substring(start, value.Length - start));
}
return sbuf.ToString();
}
public static void q(String rName, IDn req) {
if (WnC.mU(req.nO(rName))) {
throw new IDH("CoreException", "A value must be specified for [" + rName + "]");
}
}
public static void o(String rName, IDt req) {
if (WnC.mU(req.nk(rName))) {
throw new IDH("CoreException", "A value must be specified for [" + rName + "]");
}
}
public static void t(String rName, IDt req) {
if (req.nn(rName) == 0) {
throw new IDH("CoreException", "A value must be specified for [" + rName + "]");
}
}
}
}
