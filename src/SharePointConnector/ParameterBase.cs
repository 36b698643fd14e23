using System;
using System.Data;
using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// The state of a command parameter: name, value, type (N: set explicitly), direction, size,
  /// source column and version; the ADO.NET properties of the subclass read and write it here.
  /// </summary>
  public abstract class ParameterBase : DbParameter {
    internal string ari;
    internal object arn;
    internal DbType arh = DbType.Object;
    internal bool N;
    internal int arj = -1;
    internal string ark;
    internal DataRowVersion arm = DataRowVersion.Current;
    internal ParameterDirection J = ParameterDirection.Input;
    internal bool A = true;
    private bool sourceColumnNullMapping;

    /// <summary>True for a name a statement can bind: a marker (@ : ?) and then letters, digits or _.</summary>
    internal static bool x(string name) {
      if (name == null || name.Length < 2 || (name[0] != '@' && name[0] != ':' && name[0] != '?')) return false;
      for (int i = 1; i < name.Length; i++) if (!(char.IsLetterOrDigit(name[i]) || name[i] == '_')) return false;
      return true;
    }

    /// <summary>The type: the one set, else the one of the value.</summary>
    internal DbType Fk() {
      if (N || arn == null || arn == DBNull.Value) return arh;
      switch (Type.GetTypeCode(arn.GetType())) {
        case TypeCode.Boolean: return DbType.Boolean;
        case TypeCode.Byte: return DbType.Byte;
        case TypeCode.Int16: return DbType.Int16;
        case TypeCode.Int32: return DbType.Int32;
        case TypeCode.Int64: return DbType.Int64;
        case TypeCode.Single: return DbType.Single;
        case TypeCode.Double: return DbType.Double;
        case TypeCode.Decimal: return DbType.Decimal;
        case TypeCode.DateTime: return DbType.DateTime;
        case TypeCode.String: return DbType.String;
        default: return arn is byte[] ? DbType.Binary : (arn is TimeSpan ? DbType.Time : DbType.Object);
      }
    }
    internal void C(DbType value) { arh = value; N = true; }
    internal ParameterDirection FE() { return J; }
    internal void n(ParameterDirection value) { J = value; }
    internal bool FF() { return A; }
    internal void b(bool value) { A = value; }
    internal string Fd() { return ari; }
    internal string FQ() { return ari; }
    /// <summary>True when the type was set explicitly.</summary>
    internal bool Ft() { return N; }
    internal void a(string value) { ari = value; }
    internal int FO() { return arj; }
    internal void o(int value) { arj = value; }
    internal string FA() { return ark; }
    internal void r(string value) { ark = value; }
    internal bool FN() { return sourceColumnNullMapping; }
    internal void D(bool value) { sourceColumnNullMapping = value; }
    internal DataRowVersion FX() { return arm; }
    internal void w(DataRowVersion value) { arm = value; }
    internal object Fc() { return arn; }
    internal void i(object value) { arn = value; }

    public override void ResetDbType() { arh = DbType.Object; N = false; }
  }
}
