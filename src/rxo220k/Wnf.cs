/*
 * Splits text into fixed-width fields given by widths, calling handler.vF for each field and
 * handler.vT for each row; a width of 0 gives a null field. Example: with widths {2,3} and
 * "abcde\n", 'c' finds "ab" full and starts the second field, and '\n' emits "cde" and ends the
 * row. Characters past the last column are dropped.
 */
namespace rxo220k {
internal class Wnf : WyP {
public void vQ(char[] chars) {
this.Xv(chars, 0, chars.Length);
}
public void Xv(char[] chars, int offset, int count) {
for (int i = offset; i < offset + count; i++) {
Process(chars[i]);
}
}
public void vP() {
buffer.H(0);
this.column = 0;
rowEnded = false;
}
public void vQ() {
if (buffer.w() > 0) {
EndField();
}
if (!rowEnded) {
EndRow();
}
}
private void EndField() {
string value = buffer.ToString();
if (trim) {
value = value.Trim();
}
handler.vF(value);
buffer.H(0);
this.column++;
}
private void AddNullField() {
handler.vF(null);
this.column++;
}
private void EndRow() {
handler.vT();
this.column = 0;
rowEnded = true;
}
private void Process(char ch) {
if (ch == '\n' || ch == '\r') {
if (!rowEnded) {
if (this.column < widths.Length) {
EndField();
}
EndRow();
return;
}
} else if (this.column < widths.Length) {
rowEnded = false;
if (widths[this.column] == 0) {
AddNullField();
if (this.column < widths.Length) {
buffer.zj(ch);
return;
}
} else {
if (buffer.w() < widths[this.column]) {
buffer.zj(ch);
return;
}
EndField();
if (this.column < widths.Length) {
buffer.zj(ch);
}
}
}
}
private readonly Wnn handler;
private readonly int[] widths;
private int column;
private readonly JWR buffer;
private bool rowEnded;
private bool trim;
}
}
