using System;
using System.Reflection;


/// <summary>
/// An object used to map the methods of an object.
/// </summary>

namespace SharePointConnector {
    internal class MethodInvoker {
        public static System.Type StringType = typeof(string);
        public static System.Type IntType = typeof(int);

        private object target;
        private System.Reflection.MethodInfo[] methods;

        /// <summary>
        /// Construct a method mapper.
        /// </summary>
        public MethodInvoker(object target, int count) {
            this.target = target;
            this.methods = new System.Reflection.MethodInfo[count];
        }

        /// <summary>
        /// Used to initialize the index-th offset in the method array with a newly discovered method
        /// that can be called later with Invoke.
        /// </summary>
        public void BindMethod(int index, string name, params System.Type[] parameterTypes) {
            // The first letter is uppercased so that lower-camel names bind to public methods
            // named in Pascal case.
            if (name.Length > 0) {
                name = char.ToUpper(name[0]).ToString() + name.Substring(1);
            }
            // Lookup needs the exact parameter types; a mismatch finds no method and throws here
            // rather than at call time.
            System.Reflection.MethodInfo method = this.target.GetType().GetMethod(name, parameterTypes);
            if (method == null) {
                throw new System.Exception("Unable to find the method '" + name + "'.");
            }
            // An index outside the array size given to the constructor throws.
            this.methods[index] = method;
        }

        /// <summary>
        /// Call the method located at the specific index with the requested parameters.
        /// </summary>
        protected internal object InvokeMethod(int index, params object[] args) {
            try {
                return this.methods[index].Invoke(this.target, args);
            } catch (System.Reflection.TargetInvocationException e) {
                // Reflection wraps exceptions thrown by the called method; the inner exception is
                // rethrown so callers see the real error, at the cost of its original stack trace.
                System.Exception inner = e.InnerException;
                if (inner != null) {
                    throw inner;
                } else {
                    throw;
                }
            }
        }
    }
}
