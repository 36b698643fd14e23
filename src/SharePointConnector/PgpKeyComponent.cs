namespace SharePointConnector
{
    /// <summary>
    /// Base of the value objects (MIME parts, error details, name/value pairs, key parts): a
    /// character set, none unless a part has one, and a copy of the object.
    /// </summary>
    internal class PgpKeyComponent
    {
        public virtual string GetCharset()
        {
            return "";
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
