/*
 * Defines the decoder contract: SetData stores one raw change row, GetOperation classifies it by
 * an integer code, and FillValues copies its column values into a dictionary.
 */
using System.Collections.Generic;
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k {
	internal abstract class ChangeDecoder {
		protected internal string data;
		public abstract void SetData(string raw);
		public abstract int GetOperation();
		public abstract void FillValues(Dictionary<string, string> values);
	}
}
