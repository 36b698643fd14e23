/*
 * Transform that rewrites the integer values of columns with data type 6 through WSy.f before
 * output.
 */
using System;
using EvdeFen.Sql;
namespace rxo220k
{
	internal class IPR : ImE
	{
		private JlH<string> timestampColumns = new JlH<string>();

		/// <summary>
		/// Names are stored lowercase, using other:OutputName when WnC.mU returns false for it and
		/// the column name otherwise.
		/// </summary>
		public override void Us(IDn propertybag)
		{
			ColumnInfo[] array = Wfy.u(propertybag, propertybag.nO("query:table")).q();
			foreach (ColumnInfo columnInfo in array)
			{
				string columnName = columnInfo.GetColumnName();
				if (columnInfo.GetDataType() == 6)
				{
					timestampColumns.Add(WnC.mU(columnInfo.GetExtraInfo("other:OutputName")) ? columnName.ToLower() : columnInfo.GetExtraInfo("other:OutputName").ToLower());
				}
			}
		}

		/// <summary>
		/// Values that pass the WnC.mU check must be whole numbers, or long.Parse throws; the
		/// others are written back as read.
		/// </summary>
		public override void UA(IDt currentItem)
		{
			foreach (string item in timestampColumns)
			{
				string text = currentItem.nk(item);
				if (!WnC.mU(text))
				{
					text = WSy.f(long.Parse(text), true).ToString();
				}
				currentItem.CR(item, text);
			}
		}
	}
}
