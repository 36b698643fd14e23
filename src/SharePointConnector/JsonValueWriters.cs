namespace SharePointConnector
{
    /// <summary>
    /// How a value is written into a JSON body: quoted as a string (String), as a number (R),
    /// as a boolean literal (Boolean), as null (Null) or as JSON text taken as it is (Raw).
    /// </summary>
    internal class JsonValueWriters<T>
    {
        public const int Null = 0;
        public const int String = 1;
        public const int R = 2;
        public const int Boolean = 3;
        public const int Raw = 4;
    }
}
