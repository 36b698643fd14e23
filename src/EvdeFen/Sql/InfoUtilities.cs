using System;
using System.Collections;

namespace EvdeFen.Sql{
	/// <summary>
	/// Helpers over ColumnInfo: its extra-info table and conversion to result-set metadata.
	/// </summary>
	public static class InfoUtilities{
		/// <summary>
		/// The extra-info table of info (shared, not copied), or null.
		/// </summary>
		public static Hashtable GetExtraInfo(ColumnInfo info){
			return info == null ? null : info.ExtraInfoTable();
		}

		/// <summary>
		/// A copy of the extra-info table of info, or null.
		/// </summary>
		public static Hashtable CloneExtraInfo(ColumnInfo info){
			Hashtable table = GetExtraInfo(info);
			return table == null ? null : (Hashtable)table.Clone();
		}

		public static ColumnInfo[] ConvertToMetaInfos(ColumnInfo[] infos){
			if (infos == null) {
				return null;
			}
			ColumnInfo[] result = new ColumnInfo[infos.Length];
			for (int i = 0; i < infos.Length; i++) {
				ColumnInfo info = infos[i];
				result[i] = info is MetaInfo ? info : MetaInfo.CreateFrom(info.GetOrdinal(), info.GetTableName(), info.GetTableAlias(), info.GetColumnName(), info.GetColumnAlias(), info);
			}
			return result;
		}

		/// <summary>
		/// An extra-info table from an IDictionary or a flat list of alternating names and values.
		/// </summary>
		internal static Hashtable ToTable(object extraInfo){
			if (extraInfo == null) {
				return null;
			}
			IDictionary dictionary = extraInfo as IDictionary;
			if (dictionary != null) {
				return new Hashtable(dictionary, StringComparer.OrdinalIgnoreCase);
			}
			Hashtable result = new Hashtable(StringComparer.OrdinalIgnoreCase);
			IEnumerable items = extraInfo as IEnumerable;
			if (items != null) {
				object key = null;
				bool haveKey = false;
				foreach (object item in items) {
					if (!haveKey) {
						key = item;
						haveKey = true;
					} else {
						if (key != null) {
							result[key] = item;
						}
						haveKey = false;
					}
				}
			}
			return result;
		}
	}
}
