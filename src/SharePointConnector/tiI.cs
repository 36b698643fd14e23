namespace SharePointConnector
{
	/// <summary>Connection property names ConnectionConfigurator reads: Ks is the proxy authentication scheme.</summary>
	internal static class tiI
	{
		public const string Ks = "proxy_authscheme";
	}
}
