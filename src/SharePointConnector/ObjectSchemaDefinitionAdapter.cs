using System;
using System.Collections;
using System.Reflection;

namespace SharePointConnector {
  /// <summary>
  /// Lets any object with ListSchemas() and GetSchema(string) methods serve as the schema source.
  /// </summary>
  internal class ObjectSchemaDefinitionAdapter : SchemaDefinitionBase {
    private readonly object target;

    public ObjectSchemaDefinitionAdapter(object target) { this.target = target; }

    public ItemList<string> ListSchemaNames() {
      ItemList<string> names = new ItemList<string>();
      // A null or non-enumerable result gives an empty list. Null entries become "" through
      // Convert.ToString.
      IEnumerable list = Call("ListSchemas") as IEnumerable;
      if (list != null) foreach (object name in list) names.Add(Convert.ToString(name));
      return names;
    }
    public string GetSchemaByName(string name) { return Call("GetSchema", name) as string; }

    private object Call(string method, params object[] args) {
      // Only public instance methods are found. Overloads sharing the name make GetMethod throw
      // AmbiguousMatchException.
      MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
      if (m == null) throw new ProviderException("The schema definition has no " + method + " method.");
      return m.Invoke(target, args);
    }
  }
}
