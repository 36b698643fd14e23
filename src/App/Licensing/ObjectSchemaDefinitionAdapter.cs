using System;
using System.Collections;
using System.Reflection;

namespace App.Licensing
{
	/// <summary>
	/// Adapts any object with ListSchemas() and GetSchema(string) methods, found by reflection, to a
	/// schema source.
	/// </summary>
	internal sealed class ObjectSchemaDefinitionAdapter : ISchemaSource
	{
		private readonly object definition;

		public ObjectSchemaDefinitionAdapter(object definition) {
			this.definition = definition;
		}

		/// <summary>
		/// A null result from ListSchemas gives an empty list. Null entries become empty strings.
		/// </summary>
		public ObjectList<string> GetSchemaList() {
			ObjectList<string> list = new ObjectList<string>();
			IEnumerable names = (IEnumerable)Call("ListSchemas");
			if (names != null)
				foreach (object name in names)
					list.Add(Convert.ToString(name));
			return list;
		}

		public string GetSchemaText(string schemaName) {
			// A result that is not a string throws InvalidCastException.
			return (string)Call("GetSchema", schemaName);
		}

		private object Call(string method, params object[] args) {
			// Only public instance methods are found. An overloaded name makes GetMethod throw
			// AmbiguousMatchException.
			MethodInfo m = definition.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
			if (m == null)
				throw new MissingMethodException(definition.GetType().FullName, method);
			// Exceptions thrown by the target arrive wrapped in TargetInvocationException.
			return m.Invoke(definition, args);
		}
	}
}
