/*
 * Passes each storage call on to a target object by reflection. Every interface method asks
 * FindTargetMethod for the public method on the target's runtime type that has its own name and
 * parameter types, then calls it through InvokeTarget. When the target's method throws, the caller
 * sees the exception it threw rather than the reflection wrapper.
 */
namespace SharePointConnector
{
	using System;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	
	internal abstract class ReflectionStorageBase : IDocumentEditor, IStorage
	{
		private readonly IDocumentEditor target;
		
		/// <summary>
		/// Returns the same instance, typed as the interface.
		/// </summary>
		public static IDocumentEditor AsStorage(ReflectionStorageBase storage)
		{
			return storage;
		}
		
		public ReflectionStorageBase(IDocumentEditor target)
		{
			this.target = target;
		}
		
		public virtual object InvokeTarget(object method, params object[] arguments)
		{
			try {
				return ((MethodInfo)method).Invoke(target, arguments);
			} catch (TargetInvocationException exception) {
				Exception innerException = exception.InnerException;
				
				// Unwrapping means callers can catch the target's own exception types; with no
				// inner exception the reflection exception is rethrown as is.
				if (innerException != null) {
					throw innerException;
				}
				
				throw;
			}
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			// GetCurrentMethod yields this wrapper method, whose name and parameter types are used
			// to find the target's method.
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { node });
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			return (FilteredFileList)InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { node });
		}
		
		public void Close()
		{
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), System.Array.Empty<object>());
		}
		
		public bool DeleteNode(RequestDescriptor node)
		{
			return (bool)InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { node });
		}
		
		public void CopyNode(RequestDescriptor source, RequestDescriptor destination)
		{
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { source, destination });
		}
		
		public void MoveNode(RequestDescriptor source, RequestDescriptor destination)
		{
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { source, destination });
		}
		
		public void UploadNode(RequestDescriptor source, ByteSource2 content)
		{
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), new object[] { source, content });
		}
		
		public void Release()
		{
			InvokeTarget(FindTargetMethod(MethodBase.GetCurrentMethod()), System.Array.Empty<object>());
		}
		
		private MethodInfo FindTargetMethod(MethodBase current)
		{
			ParameterInfo[] parameters = current.GetParameters();
			
			Type[] types = new Type[parameters.Length];
			
			for (int i = 0; i < parameters.Length; i++) {
				types[i] = parameters[i].ParameterType;
			}
			
			// Type.GetMethod returns null when the target's type has no public method with that
			// name and exact parameter types.
			return target.GetType().GetMethod(current.Name, types);
		}
		
	}
	
}
