/*
 * Plain mutable holder for three strings, with no behaviour of its own.
 */
using System.Data.Common;
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;
namespace rxo220k {
	sealed internal class StringTriple {
		internal string First;
		internal string Second;
		internal string Third;
	}
}
