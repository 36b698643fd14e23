using System;
using System.Data;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// Storage and accessors of a command parameter. While no DbType is set, the type follows the value.
	/// </summary>
	public abstract class ParameterBase : DbParameter
	{
		internal string ParamName;
		internal object ParamValue;
		internal DbType ParamType;
		internal int ParamSize;
		internal ParameterDirection ParamDirection;
		internal string SourceColumnName;
		internal bool NullMapping;
		internal DataRowVersion RowVersion;
		internal bool HasDbType;
		private bool nullable;

		/// <summary>
		/// A parameter name is '@', ':' or '?' followed by letters, digits and underscores.
		/// </summary>
		protected static bool IsValidInputString(string name) {
			if (name == null || name.Length < 2 || (name[0] != '@' && name[0] != ':' && name[0] != '?'))
				return false;
			for (int i = 1; i < name.Length; i++)
				if (!(Char.IsLetterOrDigit(name[i]) || name[i] == '_'))
					return false;
			return true;
		}

		/// <summary>
		/// The name as given, prefix included.
		/// </summary>
		internal string GetRawName() {
			return ParamName ?? "";
		}

		/// <summary>
		/// The name the SQL text uses, without its '@' or ':' prefix.
		/// </summary>
		internal string GetSqlName() {
			string name = GetRawName();
			if (name.Length > 0 && (name[0] == '@' || name[0] == ':'))
				return name.Substring(1);
			return name;
		}

		protected DbType GetDbType() {
			if (!HasDbType && ParamValue != null && ParamValue != DBNull.Value)
				return SchemaInspector.ToProviderNativeType(ParamValue.GetType());
			return ParamType;
		}

		protected void SetDbType(DbType value) {
			ParamType = value;
			HasDbType = true;
		}

		public override void ResetDbType() {
			ParamType = DbType.Object;
			HasDbType = false;
		}

		protected ParameterDirection GetDirection() { return ParamDirection; }
		protected void SetDirection(ParameterDirection value) { ParamDirection = value; }
		protected bool IsNullableInternal() { return nullable; }
		protected void SetIsNullable(bool value) { nullable = value; }
		protected string GetParameterName() { return ParamName; }
		protected void SetParameterName(string value) { ParamName = value; }
		protected int GetSize() { return ParamSize; }
		protected void SetSize(int value) { ParamSize = value; }
		protected string GetSourceColumn() { return SourceColumnName; }
		protected void SetSourceColumn(string value) { SourceColumnName = value; }
		protected bool GetSourceColumnNullMapping() { return NullMapping; }
		protected void SetSourceColumnNullMapping(bool value) { NullMapping = value; }
		protected DataRowVersion GetSourceVersion() { return RowVersion; }
		protected void SetSourceVersion(DataRowVersion value) { RowVersion = value; }
		protected object GetValue() { return ParamValue; }
		protected void SetValue(object value) { ParamValue = value; }
	}
}
