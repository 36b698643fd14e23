using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.CData.Excel
{
	/// <summary>
	/// The parameters of an ExcelCommand, looked up by position or by name (names compare
	/// without case).
	/// </summary>
	public class ExcelParameterCollection : DbParameterCollection
	{
		private readonly List<ExcelParameter> items = new List<ExcelParameter>();

		public new ExcelParameter this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public new ExcelParameter this[string parameterName]
		{
			// An unknown name gives index -1, so the list throws instead of returning null. The
			// same holds for the name-based setter, RemoveAt and GetParameter/SetParameter.
			get { return items[IndexOf(parameterName)]; }
			set { items[IndexOf(parameterName)] = value; }
		}

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
		public override bool IsFixedSize { get { return false; } }
		public override bool IsReadOnly { get { return false; } }
		public override bool IsSynchronized { get { return false; } }

		public ExcelParameter Add(ExcelParameter value)
		{
			// Names are not checked for duplicates; with two equal names, lookups by name find the
			// first.
			items.Add(value);
			return value;
		}

		public ExcelParameter Add(string parameterName, object value)
		{
			return Add(new ExcelParameter(parameterName, value));
		}

		public override int Add(object value)
		{
			// Anything other than an ExcelParameter fails the cast. The return value is the new
			// item's index.
			items.Add((ExcelParameter)value);
			return items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values) Add(value);
		}

		public override void Clear() { items.Clear(); }
		/// <summary>
		/// A value that is not an ExcelParameter is looked up as null, so it is reported as absent
		/// and IndexOf gives -1.
		/// </summary>
		public override bool Contains(object value) { return items.Contains(value as ExcelParameter); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		public override int IndexOf(object value) { return items.IndexOf(value as ExcelParameter); }

		public override int IndexOf(string parameterName)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (string.Equals(items[i].ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)) return i;
			}
			return -1;
		}

		public override void Insert(int index, object value) { items.Insert(index, (ExcelParameter)value); }
		public override void Remove(object value) { items.Remove(value as ExcelParameter); }
		public override void RemoveAt(int index) { items.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }

		protected override DbParameter GetParameter(int index) { return items[index]; }
		protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { items[index] = (ExcelParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (ExcelParameter)value; }
	}
}
