namespace SharePointConnector {
  /// <summary>
  /// One parameter of a prepared statement: its name, mode (1 input), data type, size,
  /// precision, scale and whether it takes NULL.
  /// </summary>
  internal sealed class PreparedParameterInfo {
    public readonly string Name;
    public readonly int Mode;
    public readonly int Type;
    public readonly int Size;
    public readonly int Precision;
    public readonly int Scale;
    public readonly bool IsNullable;

    public PreparedParameterInfo(string name, int mode, int type, int size, int precision, int scale, bool isNullable) {
      Name = name;
      Mode = mode;
      Type = type;
      Size = size;
      Precision = precision;
      Scale = scale;
      IsNullable = isNullable;
    }
  }
}
