using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>
	/// A ConnectionContext that is also its own IContextBuilder: a child opened with y(...) takes the
	/// parent's shared objects, gp(...) gives it its input, and new ContextWrapper(child) is the context.
	/// </summary>
	internal class ContextWrapper : ConnectionContext, IContextBuilder
	{
		// The shared objects a child context inherits (ConnectionContext keeps its own map private).
		private static readonly string[] SharedObjects = { "connection", "cancellation" };

		private readonly ContextWrapper parent;

		private ContextOptions options;

		public ContextWrapper(JsonNodeBuilder input) : base(input)
		{
		}

		public ContextWrapper(IContextBuilder builder) : this(Input(builder))
		{
			ContextWrapper source = (ContextWrapper) builder;
			foreach (string name in SharedObjects)
			{
				object value = source.GetObject(name);
				if (value != null)
				{
					SetObject(name, value);
				}
			}
		}

		private ContextWrapper(ContextWrapper parent) : base(new ContextOptions())
		{
			this.parent = parent;
		}

		private static JsonNodeBuilder Input(IContextBuilder builder)
		{
			ContextWrapper source = (ContextWrapper) builder;
			return source.options ?? new ContextOptions();
		}

		public IContextBuilder m()
		{
			return this;
		}

		public IContextBuilder f()
		{
			return this;
		}

		public IContextBuilder y(IContextBuilder parent, object a, object b, object c)
		{
			ContextWrapper child = new ContextWrapper((ContextWrapper) parent);
			foreach (string name in SharedObjects)
			{
				object value = ((ContextWrapper) parent).GetObject(name);
				if (value != null)
				{
					child.SetObject(name, value);
				}
			}
			return child;
		}

		public void gp(PropertyBag properties)
		{
			ContextOptions input = new ContextOptions();
			foreach (KeyValuePair<string, string> pair in properties.Pairs())
			{
				string name = pair.Key;
				int index = 0;
				int mark = name.LastIndexOf('#');
				int number;
				if (mark > 0 && int.TryParse(name.Substring(mark + 1), out number) && number > 1)
				{
					index = number - 1;
					name = name.Substring(0, mark);
				}
				input.dS(name, pair.Value, index);
			}
			options = input;
		}
	}
}
