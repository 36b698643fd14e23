using System;

namespace App.Licensing
{
	/// <summary>
	/// A caller's token store factory (an object with GetStore(string)), kept for the sessions of
	/// the process. JSON sessions read local documents and ask it for nothing.
	/// </summary>
	internal sealed class TokenStoreWrapper
	{
		private readonly object factory;

		public TokenStoreWrapper(object factory) {
			this.factory = factory;
		}
	}
}
