namespace SharePointConnector
{
	/// <summary>
	/// Builds the context of a nested operation: f() is this builder's own scope, y(...) opens a child
	/// scope under it, gp(...) fills the child's input.
	/// </summary>
	internal interface IContextBuilder
	{
		IContextBuilder f();

		IContextBuilder y(IContextBuilder parent, object a, object b, object c);

		void gp(PropertyBag properties);
	}
}
