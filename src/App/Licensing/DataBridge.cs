using System;

namespace App.Licensing
{
	/// <summary>
	/// Brings the provider's message helpers into files that import it with "using static".
	/// </summary>
	internal static class DataBridge
	{
		internal sealed class MessageFormatter : App.Licensing.MessageFormatter
		{
		}
	}
}
