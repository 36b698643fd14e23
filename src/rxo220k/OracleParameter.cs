/*
 * Holds one parsed name and value, where the value is either a string or a List<object> of child
 * OracleParameter nodes, so nested lists form a tree.
 */
using System.Collections.Generic;
using System.Data.Common;
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;
namespace rxo220k {
	sealed internal class OracleParameter {
		private string name;
		private object value;
		public OracleParameter(string parameterName, object parameterValue) {
			name = parameterName;
			value = parameterValue;
		}
		public string GetName() {
			return name;
		}
		public bool IsString() {
			return value is string;
		}
		/// <summary>
		/// A string value has a count of 0, so callers bound GetChild indexes by this count.
		/// </summary>
		public int GetCount() {
			if (value is List<object>) {
				return ((List<object>) value).Count;
			}
			return 0;
		}
		public OracleParameter GetChild(int index) {
			return (OracleParameter) ((List<object>) value)[index];
		}
		public string GetString() {
			if (value is string) {
				return (string) value;
			}
			return null;
		}
	}
}
