/*
 * Static helpers for the connector pipeline. They cover values in the connection's shared state
 * table, schema rows built from column metadata, copying row items, running a SQL string into row
 * items, and two reflection helpers. Shared-state values are wrapped in Dt holders keyed by
 * string, and the bag overloads l and c reach the table through u.
 */
using System;
using System.Data;
using EvdeFen.Sql;
namespace rxo220k
{
	internal class IPB
	{
		public sealed class Dt : WzU
		{
			public object l;

			public void UL()
			{
				l = null;
			}
		}

		private static WSy converter = new WSy();

		public static bool S = false;

		public static object l(IDn propertybag, string str)
		{
			return B(u(propertybag), str);
		}

		/// <summary>
		/// Returns null both for a missing key and for a stored null, so callers cannot tell the
		/// two apart.
		/// </summary>
		public static object B(Wzz sharedstatehashtable, string str)
		{
			Dt dt = (Dt)sharedstatehashtable.EW(str);
			if (dt != null)
			{
				return dt.l;
			}
			return null;
		}

		public static void c(IDn propertybag, string str, object obj)
		{
			N(u(propertybag), str, obj);
		}

		/// <summary>
		/// An existing holder is reused, so only its value changes; it is stored again with jF
		/// either way.
		/// </summary>
		public static void N(Wzz sharedstatehashtable, string str, object obj)
		{
			Dt dt = (Dt)sharedstatehashtable.EW(str);
			if (dt == null)
			{
				dt = new Dt();
			}
			dt.l = obj;
			sharedstatehashtable.jF(str, dt);
		}

		public static Wzz u(IDn propertybag)
		{
			return ((WEK)propertybag.nj("connection")).kd();
		}

		/// <summary>
		/// Catalog and schema are written only when WnC.mU returns false for them; booleans become
		/// "true" or "false", and ordinal 3 is written as "3".
		/// </summary>
		public static void r(IDn propertybag, ColumnInfo colInfo)
		{
			IDt dt = propertybag.nW();
			dt.CR("@isschema", "true");
			if (!WnC.mU(colInfo.GetCatalogName()))
			{
				dt.CR("CatalogName", colInfo.GetCatalogName());
			}
			if (!WnC.mU(colInfo.GetSchemaName()))
			{
				dt.CR("SchemaName", colInfo.GetSchemaName());
			}
			dt.CR("TableName", colInfo.GetTableName());
			dt.CR("ColumnName", colInfo.GetColumnName());
			dt.CR("DataTypeName", colInfo.GetDataTypeName());
			dt.CR("Description", colInfo.GetDescription());
			dt.CR("IsKey", colInfo.GetIsKey() ? "true" : "false");
			dt.CR("IsNullable", colInfo.GetIsNullable() ? "true" : "false");
			dt.CR("Ordinal", "" + colInfo.GetOrdinal());
			propertybag.ns();
		}

		public static void o(IDt last, IDt current)
		{
			current.nU(null);
			current.nD(last.nF());
			string[] array = last.nn();
			foreach (string fieldName in array)
			{
				for (int j = 0; j < last.nn(fieldName); j++)
				{
					current.Xs(fieldName, last.CA(fieldName, j), j);
				}
			}
		}

		/// <summary>
		/// Each row becomes one item mapping column name to value text, with a null value stored as
		/// "". The result set is closed in finally, and any exception, including one from parsing
		/// or closing, is rethrown wrapped in WSG.
		/// </summary>
		public static IDt[] K(string str, WEK dc)
		{
			try
			{
				WPI query = new WPI(dc, new SQLQuery(SqlParser.Parse(str), 1));
				IResultSet resultSet = dc.Ij().ExecuteQuery(query, new QueryParameterCollection(), 0);
				try
				{
					JIa<IDt> jIa = new JIa<IDt>();
					while (resultSet.Next())
					{
						IDt item = aCz.i();
						foreach (ColumnInfo columnInfo in resultSet.GetMetadata())
						{
							object value = resultSet.GetValue(columnInfo.GetOrdinal());
							item.CR(columnInfo.GetColumnName(), (value == null) ? "" : value.ToString());
						}
						jIa.Add(item);
					}
					return jIa.u();
				}
				finally
				{
					resultSet.Close();
				}
			}
			catch (Exception ex)
			{
				throw new WSG(ex);
			}
		}

		/// <summary>
		/// Without a public parameterless constructor GetConstructor returns null, and that
		/// failure, like any exception from the constructor itself, becomes an IDH with code "500".
		/// </summary>
		public static object M(Type objClass)
		{
			try
			{
				return objClass.GetConstructor(new Type[0]).Invoke(new object[0]);
			}
			catch (Exception ex)
			{
				throw new IDH("500", WnC.vp(ex));
			}
		}

		/// <summary>
		/// Only an exact runtime type match counts; an instance of a subclass of type does not.
		/// </summary>
		public static bool i(object[] objs, Type type)
		{
			for (int i = 0; i < objs.Length; i++)
			{
				if (objs[i].GetType().Equals(type))
				{
					return true;
				}
			}
			return false;
		}
	}
}
