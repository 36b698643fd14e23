/*
 * Parses INI-style text into ordered sections and answers lookups by section and key, ignoring
 * case. H(stream) reads the stream as UTF-8 and splits it on '\n'. Each line either opens a new
 * section, when it is wrapped in square brackets, or goes to the current section; lines before any
 * header go to the unnamed section that the constructor creates at index 0. B undoes the backslash
 * escapes in the keys and values that WnX parses.
 */
namespace rxo220k {
internal class WnD {
private JIR<string, int> sectionIndexes = new JIR<string, int>();
private JlH<WnX> sections = new JlH<WnX>();
public WnD() {
// The unnamed section is stored under the key "", which is also what a null section name becomes
// in S and y.
sectionIndexes.hn("", sections.H());
sections.Add((object)new WnX(null));
}
public JlH<string> H() {
JlH<string> names = new JlH<string>();
for (int i = 0; i < sections.H(); i++) {
names.Add((object)sections.p(i).S());
}
return names;
}
public JlH<string> w(string section) {
return S(section, null);
}
public JlH<string> S(string section, string pattern) {
if (section == null) {
section = "";
}
// H(stream) stores names lowercased, so "[Main]" is found by "main" or "MAIN". An unknown section
// returns null, not an empty list.
section = section.ToLower();
if (!sectionIndexes.ContainsKey((object)section)) {
return null;
}
return sections.p(sectionIndexes.q(section)).e(pattern);
}
public string y(string section, string key) {
if (section == null) {
section = "";
}
section = section.ToLower();
if (!sectionIndexes.ContainsKey((object)section)) {
return null;
}
return sections.p(sectionIndexes.q(section)).t(key);
}
public static WnD g(string fileName) {
return w((IDn)null, fileName);
}
public static WnD w(IDn source, string fileName) {
// With no source the file is opened directly, and a missing file is reported as WSG rather than as
// FileNotFoundException.
if (WnC.mU(fileName)) {
throw new WSG("Filename must be set.");
}
JWl stream = null;
if (source == null) {
try {
stream = (JWl)(System.IO.Stream)new ICn((System.IO.Stream)(JWl)new JWa(fileName));
} catch (System.IO.FileNotFoundException ex) {
throw new WSG("Cannot open file: " + WnC.vp(ex));
}
} else {
stream = (JWl)WnC.q(source, fileName);
}
return H(stream);
}
internal static WnD H(JWl stream) {
if (stream == null) {
throw new WSG("InputStream is null.");
}
WnD result = new WnD();
string[] lines = WnC.iD(WnC.Ws(WnC.t(stream), "utf-8"), false, "\n");
WnX current = result.sections.p(0);
for (int i = 0; i < lines.Length; i++) {
string line = WnC.NY(lines[i]);
if (line.StartsWith("[") && line.EndsWith("]")) {
string name = JIt.o(line, 1, line.Length - 1);
current = new WnX(name);
result.sectionIndexes.hn(name.ToLower(), result.sections.H());
result.sections.Add((object)current);
} else {
current.V(line);
}
}
return result;
}
public static string B(string value) {
JWR result = new JWR();
if (value == null) {
return result.ToString();
}
// One pair of matching outer quotes is removed, so a value written as "a" or 'a' becomes a. A
// value of a single character keeps its quote.
if (value.Length > 1 && (value.StartsWith("\"") && value.EndsWith("\"") || value.StartsWith("'") && value.EndsWith("'"))) {
value = JIt.o(value, 1, value.Length - 1);
}
for (int i = 0; i < value.Length; i++) {
char ch = value[i];
if (ch == '\\' && i < value.Length - 1) {
char next = value[i + 1];
switch (next) {
case '"':
case '#':
case '\'':
case ':':
case ';':
case '=':
case '\\':
result.zj(next);
i++;
continue;
case 'b':
result.zj('\u0008');
i++;
continue;
case 'f':
result.zj('\u000C');
i++;
continue;
case 'n':
result.zj('\n');
i++;
continue;
case 'r':
result.zj('\r');
i++;
continue;
case 't':
result.zj('\t');
i++;
continue;
case '0':
result.zj('\0');
i++;
continue;
default:
// \x must be followed by four hex digits; for example, \x0041 gives 'A'. With fewer digits or a
// bad digit, the backslash is kept and the next character is read as plain text.
if (next == 'x' && i < value.Length - 5) {
char digit1 = value[i + 2];
char digit2 = value[i + 3];
char digit3 = value[i + 4];
char digit4 = value[i + 5];
if (IsHexDigit(digit1) && IsHexDigit(digit2) && IsHexDigit(digit3) && IsHexDigit(digit4)) {
char code = (char)((HexValue(digit1) << 12) + (HexValue(digit2) << 8) + (HexValue(digit3) << 4) + HexValue(digit4));
result.zj(code);
i += 5;
continue;
}
}
break;
}
}
result.zj(ch);
}
return result.ToString();
}
private static bool IsHexDigit(char ch) {
if (ch < '0' || ch > '9') {
if (ch < 'A' || ch > 'F') {
return ch >= 'a' && !(ch > 'f');
}
}
return true;
}
/// <summary>
/// Maps a hex digit to 0-15. For 'F': 70-48=22, and minus 7 gives 15. For 'f': 102-48=54, minus 32
/// gives 22, and minus 7 gives 15.
/// </summary>
private static int HexValue(char ch) {
int value = ch - 48;
if (ch >= 'a' && ch <= 'f') {
value -= 32;
}
if (value > 9) {
value -= 7;
}
return value;
}
}
}
