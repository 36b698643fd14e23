using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// SQL functions registered by callers for all connections, by name (case ignored); the
	/// sessions hand it to the SQL engine as their function resolver.
	/// </summary>
	internal sealed class FunctionRegistry : IFunctionResolver
	{
		private static readonly Dictionary<string, IFunction> functions = new Dictionary<string, IFunction>(StringComparer.OrdinalIgnoreCase);

		public static void Register(IFunction function) {
			lock (functions) {
				functions[function.GetName()] = function;
			}
		}

		public IFunction Lookup(string name, int searchOption, string resolvesFunctionBehavior) {
			IFunction function;
			lock (functions) {
				return name != null && functions.TryGetValue(name, out function) ? function : null;
			}
		}

		public IFunction ResolveFunction(SqlFormulaColumn formula) {
			return Lookup(formula.GetColumnName(), 0, null);
		}

		void IFunctionResolver.Register(IFunction function) {
			Register(function);
		}

		public bool IsServerSideFunction(SqlTable table, SqlFormulaColumn formula) {
			return false;
		}
	}
}
