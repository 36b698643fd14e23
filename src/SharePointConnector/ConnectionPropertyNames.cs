namespace SharePointConnector
{
	/// <summary>Connection property names ConnectionConfigurator reads: ProxyAuthScheme is the proxy authentication scheme.</summary>
	internal static class ConnectionPropertyNames
	{
		public const string ProxyAuthScheme = "proxy_authscheme";
	}
}
