/*
 * Holds one shared table from code page numbers to encoding name strings, filled by the static
 * constructor the first time the class is used. Both the table and the object used to lock it are
 * public static fields, so callers read CodePageMap directly rather than through a method. Keys
 * are exact integers, while names keep the mixed casing they were entered with, so any code
 * comparing names must choose its own case rule.
 */
namespace SharePointConnector { using System;

internal class CodePageTable
{
	/// <summary>
	/// A map of code page numbers to encoding names.
	/// </summary>
	public static ValueMap<int, string> CodePageMap;
	/// <summary>
	/// Lock object for CodePageMap. It is created before the table is filled so the fill below can
	/// run under it, and because it is public, other code that changes the map can lock the same
	/// object.
	/// </summary>
	public static object SyncRoot;

	/// <summary>
	/// The runtime runs a static constructor once, before any static field of the class is read, so
	/// the table is complete by the time CodePageMap is first seen from outside.
	/// </summary>
	static CodePageTable()
	{
		CodePageMap = new ValueMap<int, string>();
		SyncRoot = new object();
		lock (SyncRoot)
		{

			// Entries are added only while h() returns 0 on the newly created map.
			if (CodePageMap.h() == 0)
			{
				CodePageMap.MI(37, "IBM037");
				CodePageMap.MI(437, "IBM437");
				CodePageMap.MI(500, "IBM500");
				CodePageMap.MI(708, "ASMO-708");
				CodePageMap.MI(720, "DOS-720");
				CodePageMap.MI(737, "ibm737");
				CodePageMap.MI(775, "ibm775");
				CodePageMap.MI(850, "ibm850");
				CodePageMap.MI(852, "ibm852");
				CodePageMap.MI(855, "IBM855");
				CodePageMap.MI(857, "ibm857");

				CodePageMap.MI(858, "IBM00858");
				CodePageMap.MI(860, "IBM860");
				CodePageMap.MI(861, "ibm861");
				CodePageMap.MI(862, "DOS-862");
				CodePageMap.MI(863, "IBM863");
				CodePageMap.MI(864, "IBM864");
				CodePageMap.MI(865, "IBM865");
				// The name for 866 is 'cp866', while its neighbours use 'IBM' or 'ibm' prefixes;
				// every name is stored exactly as written.
				CodePageMap.MI(866, "cp866");
				CodePageMap.MI(869, "ibm869");
				CodePageMap.MI(870, "IBM870");

				CodePageMap.MI(874, "windows-874");
				CodePageMap.MI(875, "cp875");
				CodePageMap.MI(932, "shift_jis");
				CodePageMap.MI(936, "gb2312");
				CodePageMap.MI(949, "ks_c_5601-1987");
				CodePageMap.MI(950, "big5");
				CodePageMap.MI(1026, "IBM1026");
				CodePageMap.MI(1047, "IBM01047");
				CodePageMap.MI(1140, "IBM01140");
				CodePageMap.MI(1141, "IBM01141");
				CodePageMap.MI(1142, "IBM01142");
				CodePageMap.MI(1143, "IBM01143");
				CodePageMap.MI(1144, "IBM01144");
				CodePageMap.MI(1145, "IBM01145");
				CodePageMap.MI(1146, "IBM01146");
				CodePageMap.MI(1147, "IBM01147");
				CodePageMap.MI(1148, "IBM01148");
				CodePageMap.MI(1149, "IBM01149");
				CodePageMap.MI(1200, "utf-16");
				CodePageMap.MI(1201, "unicodeFFFE");
				CodePageMap.MI(1250, "windows-1250");
				CodePageMap.MI(1251, "windows-1251");

				CodePageMap.MI(1252, "windows-1252");
				CodePageMap.MI(1253, "windows-1253");
				CodePageMap.MI(1254, "windows-1254");
				CodePageMap.MI(1255, "windows-1255");
				CodePageMap.MI(1256, "windows-1256");
				CodePageMap.MI(1257, "windows-1257");
				CodePageMap.MI(1258, "windows-1258");
				CodePageMap.MI(1361, "Johab");

				CodePageMap.MI(10000, "macintosh");
				CodePageMap.MI(10001, "x-mac-japanese");
				CodePageMap.MI(10002, "x-mac-chinesetrad");
				CodePageMap.MI(10003, "x-mac-korean");
				CodePageMap.MI(10004, "x-mac-arabic");
				CodePageMap.MI(10005, "x-mac-hebrew");
				CodePageMap.MI(10006, "x-mac-greek");
				CodePageMap.MI(10007, "x-mac-cyrillic");
				CodePageMap.MI(10008, "x-mac-chinesesimp");
				CodePageMap.MI(10010, "x-mac-romanian");
				CodePageMap.MI(10017, "x-mac-ukrainian");
				CodePageMap.MI(10021, "x-mac-thai");
				CodePageMap.MI(10029, "x-mac-ce");
				CodePageMap.MI(10079, "x-mac-icelandic");
				CodePageMap.MI(10081, "x-mac-turkish");
				CodePageMap.MI(10082, "x-mac-croatian");
				CodePageMap.MI(12000, "utf-32");
				CodePageMap.MI(12001, "utf-32BE");
				CodePageMap.MI(20000, "x-Chinese_CNS");
				CodePageMap.MI(20001, "x-cp20001");
				CodePageMap.MI(20002, "x_Chinese-Eten");

				CodePageMap.MI(20003, "x-cp20003");
				CodePageMap.MI(20004, "x-cp20004");
				CodePageMap.MI(20005, "x-cp20005");
				CodePageMap.MI(20105, "x-IA5");
				CodePageMap.MI(20106, "x-IA5-German");
				CodePageMap.MI(20107, "x-IA5-Swedish");
				CodePageMap.MI(20261, "x-cp20261");
				CodePageMap.MI(20269, "x-cp20269");
				// Numbers are not strictly ascending in the table (20108 comes after 20269, and
				// 54936 comes before 52936), and no number is repeated anywhere in it.
				CodePageMap.MI(20108, "x-IA5-Norwegian");
				CodePageMap.MI(20127, "us-ascii");
				CodePageMap.MI(20273, "IBM273");
				CodePageMap.MI(20277, "IBM277");
				CodePageMap.MI(20278, "IBM278");
				CodePageMap.MI(20280, "IBM280");
				CodePageMap.MI(20284, "IBM284");
				CodePageMap.MI(20285, "IBM285");
				CodePageMap.MI(20290, "IBM290");
				CodePageMap.MI(20297, "IBM297");
				CodePageMap.MI(20420, "IBM420");
				CodePageMap.MI(20423, "IBM423");

				CodePageMap.MI(20424, "IBM424");
				CodePageMap.MI(20833, "x-EBCDIC-KoreanExtended");
				CodePageMap.MI(20838, "IBM-Thai");
				CodePageMap.MI(20866, "koi8-r");
				CodePageMap.MI(20871, "IBM871");
				CodePageMap.MI(20880, "IBM880");
				CodePageMap.MI(20905, "IBM905");
				CodePageMap.MI(20924, "IBM00924");
				// 20932 maps to 'EUC-JP' and 51932 maps to 'euc-jp', names that differ only in
				// case.
				CodePageMap.MI(20932, "EUC-JP");
				CodePageMap.MI(20936, "x-cp20936");
				CodePageMap.MI(20949, "x-cp20949");
				CodePageMap.MI(21025, "cp1025");
				CodePageMap.MI(21866, "koi8-u");
				CodePageMap.MI(28591, "iso-8859-1");
				CodePageMap.MI(28592, "iso-8859-2");
				CodePageMap.MI(28593, "iso-8859-3");
				CodePageMap.MI(28594, "iso-8859-4");
				CodePageMap.MI(28595, "iso-8859-5");
				CodePageMap.MI(28596, "iso-8859-6");
				CodePageMap.MI(28597, "iso-8859-7");
				CodePageMap.MI(28598, "iso-8859-8");

				CodePageMap.MI(28599, "iso-8859-9");
				CodePageMap.MI(28603, "iso-8859-13");
				CodePageMap.MI(28605, "iso-8859-15");
				CodePageMap.MI(29001, "x-Europa");
				CodePageMap.MI(38598, "iso-8859-8-i");
				// 50220 and 50222 share the name 'iso-2022-jp', so a name here does not always
				// identify a single number.
				CodePageMap.MI(50220, "iso-2022-jp");
				CodePageMap.MI(50221, "csISO2022JP");
				CodePageMap.MI(50222, "iso-2022-jp");
				CodePageMap.MI(50225, "iso-2022-kr");
				CodePageMap.MI(50227, "x-cp50227");
				CodePageMap.MI(51932, "euc-jp");
				CodePageMap.MI(51936, "EUC-CN");
				CodePageMap.MI(51949, "euc-kr");

				CodePageMap.MI(54936, "GB18030");
				CodePageMap.MI(52936, "hz-gb-2312");
				CodePageMap.MI(57002, "x-iscii-de");
				CodePageMap.MI(57003, "x-iscii-be");
				CodePageMap.MI(57004, "x-iscii-ta");
				CodePageMap.MI(57005, "x-iscii-te");
				CodePageMap.MI(57006, "x-iscii-as");
				CodePageMap.MI(57007, "x-iscii-or");
				CodePageMap.MI(57008, "x-iscii-ka");
				CodePageMap.MI(57009, "x-iscii-ma");
				CodePageMap.MI(57010, "x-iscii-gu");
				CodePageMap.MI(57011, "x-iscii-pa");
				CodePageMap.MI(65000, "utf-7");
				CodePageMap.MI(65001, "utf-8");
			}
		}
	}
}
}
