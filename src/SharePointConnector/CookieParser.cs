namespace SharePointConnector
{
    /// <summary>
    /// One cookie given as "name=value" (T reads it): G() is its name, o() its value.
    /// </summary>
    internal class CookieParser
    {
        private string name = "";

        private string value = "";

        public static CookieParser T(string text)
        {
            CookieParser cookie = new CookieParser();
            text = (text ?? "").Trim();
            int eq = text.IndexOf('=');
            cookie.name = eq < 0 ? text : text.Substring(0, eq).Trim();
            cookie.value = eq < 0 ? "" : text.Substring(eq + 1).Trim();
            return cookie;
        }

        public string G()
        {
            return name;
        }

        public string o()
        {
            return value;
        }
    }
}
