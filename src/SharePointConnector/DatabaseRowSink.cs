using System;

namespace SharePointConnector
{
	/// <summary>
	/// Collects field values for one row and, when the row ends, hands them to the connection. The
	/// first row is used to build the column map.
	/// </summary>
	internal class DatabaseRowSink : RowSinkBase
	{
		/// <summary>Contains values of the current row</summary>
		protected internal MessageList Fields;
		/// <summary>
		/// provides the map for adding values to process on commit
		/// </summary>
		protected internal PropertyDictionary ColumnMap;

		/// <summary>Currently provided connection context.</summary>
		protected internal ConnectionContext Connection;

		private string columnPrefix;

		/// <summary>Whether column names are converted to lower case.</summary>
		protected internal bool LowerCaseNames = true;

		private bool autoRowNum;

		private bool flattenNames;

		private int rowNumber = 0;

		private INameTransform nameTransform;

		/// <summary>last exception is null if no error occurred. </summary>
		public ParseException LastError;

		/// <summary>Creates the row sink.</summary>
		///
		/// <param name="dataset"> - object to commit changes to.
		/// </param>
		public DatabaseRowSink(ConnectionContext dataset) : this(dataset, false)
		{ // no rownum
		}

		/// <summary>Creates the row sink.</summary>
		///
		/// <param name="dataset"> - object to commit changes to.
		/// </param>
		/// <param name="autoRowNum"> - should an auto row num be provided. </param>
		public DatabaseRowSink(ConnectionContext dataset, bool autoRowNum) : this(dataset, autoRowNum, false, null)
		{
		}


		/// <summary>Creates the row sink.</summary>
		///
		/// <param name="dataset"> - object to commit changes to.
		/// </param>
		/// <param name="autoRowNum"> - should an auto row num be provided. </param>
		/// <param name="flatenizeColumnNames"> - should all column names be replaced by positional names. </param>
		/// <param name="colnamePrefix"> - prefix for added column names. </param>
		public DatabaseRowSink(ConnectionContext dataset, bool autoRowNum, bool flatenizeColumnNames, string colnamePrefix)
		{
			Connection = dataset;
			Fields = new MessageList();
			this.autoRowNum = autoRowNum;
			flattenNames = flatenizeColumnNames;
			columnPrefix = colnamePrefix;
		}

		/// <summary>adds columnName to the map
		/// 
		/// </summary>
		/// <param name="columnName"> - the column name to add to values
		///  </param>
		public virtual void AddField(string columnName)
		{
			Fields.Add(columnName);
		}

		/// <summary>
		/// commits values to the dataset this also clears out values 
		/// </summary>
		public virtual void EndRow()
		{
			// The first row that EnsureColumnMap uses as a header is not stored as data. With
			// flattened names that row is stored as data as well.
			if (!this.EnsureColumnMap())
			{
				if (autoRowNum)
				{
					// The row number is appended after the real fields, so it matches the
					// "rows@next" column added last by EnsureColumnMap.
					Fields.Add("" + ++rowNumber);
				}
				try
				{
					JsonNodeBuilder adapter = Connection.GetOutput();
					adapter.SetTabular(true);
					adapter.SetColumns(ColumnMap);
					adapter.AddRow(Fields);
					Connection.PushRecord();
				}
				catch (ParseException e)
				{
					// A failed row is recorded rather than thrown, so later rows are still
					// processed; only the latest error is kept.
					LastError = e;
				}
			}
			Fields = new MessageList();
		}

		/// <summary>
		/// Returns true only on the call that built the map and only when names are not flattened,
		/// which tells EndRow to skip storing that row.
		/// </summary>
		protected internal bool EnsureColumnMap()
		{
			if (ColumnMap == null)
			{
				ColumnMap = new PropertyDictionary();
				int columnCount = 0;
				foreach (object s in Fields)
				{
					string columnName = s.ToString();
					if (LowerCaseNames)
					{
						// Names change in a set order: lower case, then the transform, then
						// flattening, which replaces the name entirely, then the prefix. For
						// example, with prefix "x" and flattening, the third column becomes
						// "xCol2".
						columnName = columnName.ToLower();
					}
					if (nameTransform != null)
					{
						columnName = nameTransform.C(columnName);
					}
					if (flattenNames)
					{
						columnName = "Col" + columnCount;
					}
					if (columnPrefix != null)
					{
						columnName = columnPrefix + columnName;
					}
					ColumnMap.J(columnName, columnCount++);
				}
				if (autoRowNum)
				{
					ColumnMap.J("rows@next", columnCount);
				}
				return flattenNames == false;
			}
			return false;
		}
	}

}
