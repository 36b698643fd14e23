/*
 * Singleton message source used when building IDH errors through WSS.M; the instance u is created
 * once in the static constructor and passed as the first argument. k returns the key unchanged
 * unless the category equals WSS.i and an override exists that WnC.mU does not reject.
 */
using System;
namespace rxo220k
{
	internal class IPC : WyU
	{
		public static IPC u;

		private JIR<string, string> messageOverrides;

		static IPC()
		{
			u = new IPC();
		}

		protected internal IPC()
		{
			messageOverrides = new JIR<string, string>();
		}

		public static IDH c(string code, string message)
		{
			return o(code, message, new object[0]);
		}

		public static IDH o(string code, string message, object[] args)
		{
			return WSS.M(u, code, message, args);
		}

		public static IDH N(string message, params object[] args)
		{
			return WSS.M(u, "500", message, args);
		}

		public string k(string category, string key)
		{
			string result = key;
			if (category.Equals(WSS.i))
			{
				string text = messageOverrides.q(key);
				if (!WnC.mU(text))
				{
					result = text;
				}
			}
			return result;
		}
	}
}
