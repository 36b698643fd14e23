using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The SQL functions the provider adds to the engine's own, by name (without regard to case).
  /// </summary>
  internal static class FunctionRegistry2 {
    private static readonly Dictionary<string, IFunction> functions = new Dictionary<string, IFunction>(StringComparer.OrdinalIgnoreCase);

    public static void Register(IFunction function) { lock (functions) functions[function.GetName()] = function; }
    public static void o(IFunction function) { Register(function); }
    public static IFunction Lookup(string name) { lock (functions) { IFunction f; return functions.TryGetValue(name, out f) ? f : null; } }
  }
}
