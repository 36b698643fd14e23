using System;
using System.Net;

namespace SharePointConnector
{
    /// <summary>
    /// The cookies this process holds for a site: s(url) gives them as a Cookie header value.
    /// </summary>
    internal static class CookieHelper
    {
        private static readonly CookieContainer Cookies = new CookieContainer();

        public static string s(string url)
        {
            return Cookies.GetCookieHeader(new Uri(url));
        }
    }
}
