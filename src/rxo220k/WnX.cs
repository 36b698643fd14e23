/*
 * Holds one INI section as an ordered list of Wny lines plus an index of lowercased keys. V
 * classifies each line (y is 0 for key/value, 1 for a comment, 2 for blank) and splits the key
 * from the value; e lists keys and t returns a value.
 */
namespace rxo220k {
internal sealed class WnX {
private string name;
private JIR<string, int> keyIndexes = new JIR<string, int>();
private JlH<Wny> entries = new JlH<Wny>();
public WnX(string sectionName) {
name = sectionName;
}
public string S() {
return name;
}
public JlH<string> e(string pattern) {
JlH<string> keys = new JlH<string>();
for (int i = 0; i < entries.H(); i++) {
Wny entry = entries.p(i);
if (entry.y == 0) {
if (WnC.mU(pattern) || pattern.Equals("*") || Wnl.M(entry.j.ToLower(), pattern.ToLower())) {
keys.Add((object)entry.j);
}
}
}
return keys;
}
public string t(string key) {
if (key == null) {
key = "";
}
key = key.ToLower();
if (!this.keyIndexes.ContainsKey((object)key)) {
return null;
}
return entries.p(this.keyIndexes.q(key)).n;
}
public void V(string line) {
line = WnC.NY(line);
Wny entry = new Wny();
if (WnC.mU(line)) {
entry.y = 2;
entry.n = line;
} else if (line.StartsWith(";") || line.StartsWith("#")) {
entry.y = 1;
entry.n = line;
} else {
entry.y = 0;
// The line splits at the first unescaped '=' or ':' outside a leading quote, so a\=b=c gives the
// key a=b after WnD.B. With no separator, the value stays null.
bool inQuotes = line.StartsWith("\"") || line.StartsWith("'");
char quote = line[0];
int pos = inQuotes ? 1 : 0;
for (; pos < line.Length; pos++) {
char ch = line[pos];
if (ch == '\\' && pos < line.Length - 1) {
pos++;
} else if (inQuotes && ch == quote) {
inQuotes = false;
} else if (!inQuotes && (ch == '=' || ch == ':')) {
break;
}
}
entry.j = WnD.B(WnC.NY(JIt.o(line, 0, pos)));
if (pos < line.Length) {
entry.n = WnD.B(WnC.NY(JIt.K(line, pos + 1)));
}
this.keyIndexes.hn(entry.j.ToLower(), entries.H());
}
entries.Add((object)entry);
}
}
}
