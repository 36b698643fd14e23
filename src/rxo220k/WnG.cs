/*
 * Parses delimited text one character at a time with a state machine, reporting each field to
 * handler.vF and each row end to handler.vT. Callers feed text through M, vQ(char[]) or Xv, then
 * call vQ() to flush the last row; vP resets the parse. The states are: 0 row start, 1 field
 * start, 2 unquoted field, 5 inside quotes, 6 quote seen inside quotes, 8 after an escape, 3 after
 * a closing quote, 4 and 9 matching the field and row delimiters, and 7 comment.
 */
namespace rxo220k {
internal class WnG : WyP, Wyo {
public WnG(Wnn handler, string fieldDelimiter, bool trimWhitespace) : this(handler, fieldDelimiter, trimWhitespace, (string)null) {
}
public WnG(Wnn handler, string fieldDelimiter, bool trimWhitespace, string rowDelimiter) {
if (WnC.mU(fieldDelimiter)) {
fieldDelimiter = ",";
}
X = fieldDelimiter;
// An empty row delimiter becomes null, which lets either '\r' or '\n' end a row.
this.rowDelimiter = WnC.mU(rowDelimiter) ? null : rowDelimiter;
this.handler = handler;
this.keepWhitespace = !trimWhitespace;
quoteChar = '"';
escapeChar = '\0';
delimitersChecked = false;
this.vP();
}
public void N(bool allow) {
allowComments = allow;
}
public void f(char quote) {
quoteChar = quote;
}
public void u(char escape) {
escapeChar = escape;
}
public bool c() {
return escapeChar != 0;
}
public void H(char ch) {
// A d of -1 means no cap. Otherwise a character is kept only while buffer.w() is below d, and
// later characters of the field are dropped.
if (d == -1 || buffer.w() < d) {
buffer.zj(ch);
}
}
public void r(Wnn handler) {
this.handler = handler;
}
public void M(string text) {
if (!delimitersChecked) {
CheckDelimiters();
}
for (int i = 0; i < text.Length; i++) {
Process(text[i]);
}
}
public void vQ(char[] chars) {
if (!delimitersChecked) {
CheckDelimiters();
}
this.Xv(chars, 0, chars.Length);
}
public void Xv(char[] chars, int offset, int count) {
if (!delimitersChecked) {
CheckDelimiters();
}
for (int i = 0; i < count; i++) {
Process(chars[offset + i]);
}
}
public void vP() {
this.state = 0;
this.rowEnded = false;
ResetField();
}
public void vQ() {
// Sending the row delimiter and then '\n' ends any pending last row. If the parser is still inside
// quotes after that, the quote was never closed, so it throws.
if (this.state != 0) {
if (!WnC.mU(rowDelimiter)) {
M(rowDelimiter);
}
Process('\n');
}
if (this.state == 5) {
throw new System.Exception("The format for the csv file is not correct.");
}
this.vP();
}
private void CheckDelimiters() {
if (X != null && rowDelimiter != null) {
// Rejects cases such as field ',' with row ',;', where the field delimiter would always match
// first.
if (X.StartsWith(rowDelimiter)) {
throw new IDH("CSVParser", "Row delimiter '" + rowDelimiter + "' cannot be a prefix of field delimiter '" + X + "'");
}
if (rowDelimiter.StartsWith(X)) {
throw new IDH("CSVParser", "Field delimiter '" + X + "' cannot be a prefix of row delimiter '" + rowDelimiter + "'");
}
}
delimitersChecked = true;
}
private void SetState(int newState) {
this.state = newState;
}
private void ResetField() {
buffer.H(0);
trimmedLength = 0;
this.fieldDelimiterPos = 0;
rowDelimiterPos = 0;
quoted = false;
}
private void EndField(bool wasQuoted, bool keepSpaces) {
if (wasQuoted) {
AddField(false);
return;
}
AddField(!keepSpaces);
}
private void AddField(bool trim) {
if (handler != null) {
string value = "";
if (trim) {
int length = System.Math.Min(trimmedLength, buffer.w());
if (length > 0) {
value = JIt.i(buffer, 0, length);
}
} else {
value = buffer.ToString();
}
handler.vF(value);
}
ResetField();
}
private void EndRow(char ch) {
this.rowEnded = true;
if (handler != null) {
handler.vT();
}
lastChar = ch;
SetState(0);
}
private void Process(char ch) {
switch (this.state) {
default:
return;
case 0:
// A '\n' right after a row that ended on '\r' is skipped, so CRLF ends only one row. '\r\r' or
// '\n\n' reports a row with no fields.
if (lastChar != '\r' || ch != '\n') {
if (lastChar == '\r' && ch == '\r') {
EndRow(ch);
return;
}
if (lastChar == '\n' && ch == '\n') {
EndRow(ch);
return;
}
// Only vP clears rowEnded, so '#' starts a comment only before the first row ends.
if (allowComments && !this.rowEnded && ch == '#') {
SetState(7);
return;
}
SetState(1);
Process(ch);
return;
}
break;
case 1:
if (!skipFieldDelimiter && ch == X[0]) {
SetState(4);
this.fieldDelimiterPos = 1;
return;
}
if (!skipRowDelimiter && IsRowDelimiterStart(ch)) {
SetState(9);
Process(ch);
return;
}
if (this.keepWhitespace && IsWhitespace(ch)) {
quoted = false;
SetState(2);
Process(ch);
return;
}
if (IsWhitespace(ch)) {
return;
}
if (HasQuoteChar() && ch == quoteChar) {
quoted = true;
SetState(5);
return;
}
SetState(2);
Process(ch);
return;
case 2:
if (!skipFieldDelimiter && ch == X[0]) {
SetState(4);
this.fieldDelimiterPos = 1;
return;
}
if (!skipRowDelimiter && IsRowDelimiterStart(ch)) {
SetState(9);
Process(ch);
return;
}
H(ch);
if (!IsWhitespace(ch)) {
// trimmedLength marks the end of the last non-whitespace character, so "ab  " is cut to length 2
// when it is trimmed.
trimmedLength = buffer.w();
return;
}
break;
case 5:
if (c()) {
if (ch == escapeChar) {
SetState(8);
return;
}
if (ch == quoteChar) {
quoted = true;
SetState(3);
return;
}
H(ch);
return;
}
// Without an escape char, a quote inside quotes is either a doubled quote or the closing quote;
// state 6 decides on the next character.
if (ch == quoteChar) {
SetState(6);
return;
}
H(ch);
return;
case 6:
if (ch == quoteChar) {
H(ch);
SetState(5);
return;
}
quoted = true;
SetState(3);
Process(ch);
return;
case 8:
// An escape before the quote char yields only the quote; before any other character, both
// characters are kept.
if (ch != quoteChar) {
H(escapeChar);
}
H(ch);
SetState(5);
return;
case 3:
// After a closing quote, any character other than a delimiter is ignored.
if (ch == X[0]) {
SetState(4);
this.fieldDelimiterPos = 1;
return;
}
if (IsRowDelimiterStart(ch)) {
SetState(9);
Process(ch);
return;
}
break;
case 4:
// A delimiter is confirmed only when the next character arrives, and that character then starts
// the next field.
if (this.fieldDelimiterPos >= X.Length) {
this.EndField(quoted, this.keepWhitespace);
SetState(1);
Process(ch);
skipFieldDelimiter = false;
return;
}
// On a mismatch the matched prefix is replayed as field text, so with X set to "::" the input
// "a:b" gives a single field "a:b".
if (ch != X[this.fieldDelimiterPos]) {
int matchedField = this.fieldDelimiterPos;
this.fieldDelimiterPos = 0;
skipFieldDelimiter = true;
SetState(2);
for (int i = 0; i < matchedField; i++) {
Process(X[i]);
skipFieldDelimiter = false;
}
Process(ch);
return;
}
this.fieldDelimiterPos++;
return;
case 7:
inComment = true;
if (IsRowDelimiterStart(ch)) {
SetState(9);
Process(ch);
return;
}
break;
case 9:
lastChar = ch;
// A one-character or default row delimiter ends the row at once. With CRLF the '\r' ends the row
// and state 0 skips the '\n'.
if (WnC.mU(rowDelimiter) || rowDelimiter.Length == 1) {
FinishRow(ch);
return;
}
if (rowDelimiterPos > rowDelimiter.Length) {
FinishRow(ch);
lastChar = '\0';
Process(ch);
}
// A full match ends the row and clears lastChar, so state 0 does not treat the next '\r' or '\n'
// as part of a pair.
if (rowDelimiter[rowDelimiterPos] == ch) {
rowDelimiterPos++;
if (rowDelimiterPos == rowDelimiter.Length) {
FinishRow(ch);
lastChar = '\0';
return;
}
} else {
int matchedRow = rowDelimiterPos;
rowDelimiterPos = 0;
skipRowDelimiter = true;
skipFieldDelimiter = true;
inComment = false;
SetState(2);
for (int i = 0; i < matchedRow; i++) {
Process(rowDelimiter[i]);
skipRowDelimiter = false;
skipFieldDelimiter = false;
}
Process(ch);
}
break;
}
}
private void FinishRow(char ch) {
// A comment line is discarded without calling the handler.
if (!inComment) {
this.EndField(quoted, this.keepWhitespace);
EndRow(ch);
} else {
ResetField();
}
SetState(0);
inComment = false;
skipFieldDelimiter = false;
}
private bool HasQuoteChar() {
return quoteChar != 0;
}
private bool IsRowDelimiterStart(char ch) {
if (rowDelimiter != null) {
return ch == rowDelimiter[0];
}
return ch == '\r' || ch == '\n';
}
private bool IsWhitespace(char ch) {
return char.IsWhiteSpace(ch);
}
public void Xn(char[] chars, int offset, int count) {
this.Xv(chars, offset, count);
}
private bool allowComments = true;
private JWR buffer = new JWR();
public readonly string X;
private readonly string rowDelimiter;
private int state;
private bool inComment;
private bool keepWhitespace;
private bool delimitersChecked;
private bool skipFieldDelimiter;
private bool skipRowDelimiter;
private Wnn handler;
private int trimmedLength;
private int fieldDelimiterPos;
private int rowDelimiterPos;
private char lastChar;
private bool quoted;
private bool rowEnded;
private char quoteChar;
private char escapeChar;
public int d = -1;
}
}
