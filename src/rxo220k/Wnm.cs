/*
 * Gives sizes for numeric type codes: Xb returns a display size, vU a precision and vv a scale.
 * Codes 5, 17 and 6 use L, E or ewy when that value is above -1. For codes 16 and 23, a size of -1
 * becomes 2000, capped at u() when limit is true.
 */
namespace rxo220k {
internal class Wnm : WoP {
static Wnm() {
WoP.U = new Wnm(null);
}
public Wnm(WEK connection) : base(connection) {
}
public override int Xb(int dataType, int size, bool limit) {
switch (dataType) {
case 2:
return 4;
case 10:
return 6;
case 11:
return 11;
case 12:
return 20;
case 15:
return 13;
case 8:
return 22;
case 7:
return 30;
case 3:
return 5;
case 5:
if (L > -1) {
return L;
}
return 10;
case 17:
if (this.E > -1) {
return this.E;
}
return 16;
case 6:
if (ewy > -1) {
return ewy;
}
return 33;
case 16:
case 23:
int length = size;
if (length == -1) {
length = 2000;
}
int maxLength = u();
if (limit && length > maxLength) {
length = maxLength;
}
return length;
default:
return size;
}
}
protected internal override int vU(int dataType) {
switch (dataType) {
case 2:
return 3;
case 10:
return 5;
case 11:
return 10;
case 12:
return 19;
case 15:
return 7;
case 8:
return 15;
case 7:
return 28;
case 3:
return 1;
case 5:
case 6:
case 17:
return 0;
case 16:
return 2000;
default:
return 255;
}
}
protected internal override int vv(int dataType) {
switch (dataType) {
case 2:
case 3:
case 5:
case 10:
case 11:
case 12:
return 0;
case 7:
return 6;
case 6:
case 17:
return 7;
default:
return 0;
}
}
}
}
