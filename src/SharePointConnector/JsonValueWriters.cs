namespace SharePointConnector
{
    /// <summary>
    /// How a value is written into a JSON body: quoted as a string (imo, String), as a number (R),
    /// as a boolean literal (imp), as null (imn) or as JSON text taken as it is (g, Raw).
    /// </summary>
    internal class JsonValueWriters<T>
    {
        public const int imn = 0;
        public const int imo = 1;
        public const int String = imo;
        public const int R = 2;
        public const int imp = 3;
        public const int g = 4;
        public const int Raw = g;
    }
}
