using System;

namespace App.Licensing
{
	/// <summary>
	/// Base of the schema procedures: the call's parameters, its provider context and the
	/// separator of multiple URIs.
	/// </summary>
	internal abstract class SchemaWriterBase
	{
		protected RequestContext Context;
		protected ConnectionParameters Parameters;
		protected SchemaProviderContext ProviderContext;
		protected string UriSeparator = ",";

		protected void Initialize(RequestContext context) {
			Context = context;
			Parameters = context.Inputs;
			ProviderContext = new SchemaProviderContext(context);
			UriSeparator = PlatformFilter.ValueOrDefault(Parameters.Get("URISeparator"), ",");
		}

		/// <summary>
		/// The work of a procedure that has no entry method of its own; the base has none.
		/// </summary>
		protected virtual void Run() {
		}
	}
}
