namespace SharePointConnector
{
	/// <summary>
	/// The input record of a context opened through IContextBuilder; f(true) marks it as complete
	/// (no further values are taken from the builder).
	/// </summary>
	internal class ContextOptions : JsonNodeBuilder
	{
		private bool sealedInput;

		public void f(bool value)
		{
			sealedInput = value;
		}
	}
}
