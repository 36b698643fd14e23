/*
 * Builds, once per type, a static table that pairs Windows code-page numbers with encoding names,
 * such as 1252 with "windows-1252" and 65001 with "utf-8". The static constructor creates the
 * table J and the lock object v. It then adds every pair under that lock, but only when J.u()
 * returns 0, so a table that already has entries is left as it is. Both fields are public and
 * writable, so other code can read J directly and can lock on v while doing so.
 */
namespace rxo220k {
internal class WnB {
static WnB() {
// J and v are assigned before the lock, because the lock needs v and the fill needs J.
J = new JIR<int, string>();
v = new object();
lock (v) {
// Each hn call below passes the code-page number first and its name second. The numbers are not
// strictly ascending; for example, 20108 follows 20269.
if (J.u() == 0) {
J.hn(37, "IBM037");
J.hn(437, "IBM437");
J.hn(500, "IBM500");
J.hn(708, "ASMO-708");
J.hn(720, "DOS-720");
J.hn(737, "ibm737");
J.hn(775, "ibm775");
J.hn(850, "ibm850");
J.hn(852, "ibm852");
J.hn(855, "IBM855");
J.hn(857, "ibm857");
J.hn(858, "IBM00858");
J.hn(860, "IBM860");
J.hn(861, "ibm861");
J.hn(862, "DOS-862");
J.hn(863, "IBM863");
J.hn(864, "IBM864");
J.hn(865, "IBM865");
J.hn(866, "cp866");
J.hn(869, "ibm869");
J.hn(870, "IBM870");
J.hn(874, "windows-874");
J.hn(875, "cp875");
J.hn(932, "shift_jis");
J.hn(936, "gb2312");
J.hn(949, "ks_c_5601-1987");
J.hn(950, "big5");
J.hn(1026, "IBM1026");
J.hn(1047, "IBM01047");
J.hn(1140, "IBM01140");
J.hn(1141, "IBM01141");
J.hn(1142, "IBM01142");
J.hn(1143, "IBM01143");
J.hn(1144, "IBM01144");
J.hn(1145, "IBM01145");
J.hn(1146, "IBM01146");
J.hn(1147, "IBM01147");
J.hn(1148, "IBM01148");
J.hn(1149, "IBM01149");
J.hn(1200, "utf-16");
J.hn(1201, "unicodeFFFE");
J.hn(1250, "windows-1250");
J.hn(1251, "windows-1251");
J.hn(1252, "windows-1252");
J.hn(1253, "windows-1253");
J.hn(1254, "windows-1254");
J.hn(1255, "windows-1255");
J.hn(1256, "windows-1256");
J.hn(1257, "windows-1257");
J.hn(1258, "windows-1258");
J.hn(1361, "Johab");
J.hn(10000, "macintosh");
J.hn(10001, "x-mac-japanese");
J.hn(10002, "x-mac-chinesetrad");
J.hn(10003, "x-mac-korean");
J.hn(10004, "x-mac-arabic");
J.hn(10005, "x-mac-hebrew");
J.hn(10006, "x-mac-greek");
J.hn(10007, "x-mac-cyrillic");
J.hn(10008, "x-mac-chinesesimp");
J.hn(10010, "x-mac-romanian");
J.hn(10017, "x-mac-ukrainian");
J.hn(10021, "x-mac-thai");
J.hn(10029, "x-mac-ce");
J.hn(10079, "x-mac-icelandic");
J.hn(10081, "x-mac-turkish");
J.hn(10082, "x-mac-croatian");
J.hn(12000, "utf-32");
J.hn(12001, "utf-32BE");
J.hn(20000, "x-Chinese_CNS");
J.hn(20001, "x-cp20001");
J.hn(20002, "x_Chinese-Eten");
J.hn(20003, "x-cp20003");
J.hn(20004, "x-cp20004");
J.hn(20005, "x-cp20005");
J.hn(20105, "x-IA5");
J.hn(20106, "x-IA5-German");
J.hn(20107, "x-IA5-Swedish");
J.hn(20261, "x-cp20261");
J.hn(20269, "x-cp20269");
J.hn(20108, "x-IA5-Norwegian");
J.hn(20127, "us-ascii");
J.hn(20273, "IBM273");
J.hn(20277, "IBM277");
J.hn(20278, "IBM278");
J.hn(20280, "IBM280");
J.hn(20284, "IBM284");
J.hn(20285, "IBM285");
J.hn(20290, "IBM290");
J.hn(20297, "IBM297");
J.hn(20420, "IBM420");
J.hn(20423, "IBM423");
J.hn(20424, "IBM424");
J.hn(20833, "x-EBCDIC-KoreanExtended");
J.hn(20838, "IBM-Thai");
J.hn(20866, "koi8-r");
J.hn(20871, "IBM871");
J.hn(20880, "IBM880");
J.hn(20905, "IBM905");
J.hn(20924, "IBM00924");
J.hn(20932, "EUC-JP");
J.hn(20936, "x-cp20936");
J.hn(20949, "x-cp20949");
J.hn(21025, "cp1025");
J.hn(21866, "koi8-u");
J.hn(28591, "iso-8859-1");
J.hn(28592, "iso-8859-2");
J.hn(28593, "iso-8859-3");
J.hn(28594, "iso-8859-4");
J.hn(28595, "iso-8859-5");
J.hn(28596, "iso-8859-6");
J.hn(28597, "iso-8859-7");
J.hn(28598, "iso-8859-8");
J.hn(28599, "iso-8859-9");
J.hn(28603, "iso-8859-13");
J.hn(28605, "iso-8859-15");
J.hn(29001, "x-Europa");
J.hn(38598, "iso-8859-8-i");
// 50220 and 50222 both map to "iso-2022-jp", so the name alone does not tell these two numbers
// apart.
J.hn(50220, "iso-2022-jp");
J.hn(50221, "csISO2022JP");
J.hn(50222, "iso-2022-jp");
J.hn(50225, "iso-2022-kr");
J.hn(50227, "x-cp50227");
// Some names differ only in case, such as "EUC-JP" for 20932 and "euc-jp" for 51932; lookups by
// number are not affected.
J.hn(51932, "euc-jp");
J.hn(51936, "EUC-CN");
J.hn(51949, "euc-kr");
J.hn(54936, "GB18030");
J.hn(52936, "hz-gb-2312");
J.hn(57002, "x-iscii-de");
J.hn(57003, "x-iscii-be");
J.hn(57004, "x-iscii-ta");
J.hn(57005, "x-iscii-te");
J.hn(57006, "x-iscii-as");
J.hn(57007, "x-iscii-or");
J.hn(57008, "x-iscii-ka");
J.hn(57009, "x-iscii-ma");
J.hn(57010, "x-iscii-gu");
J.hn(57011, "x-iscii-pa");
J.hn(65000, "utf-7");
J.hn(65001, "utf-8");
}
}
}
/// <summary>
/// This field is public and not readonly, so other code can replace the table or add to it after
/// the static constructor has run.
/// </summary>
public static JIR<int, string> J;
public static object v;
}
}
