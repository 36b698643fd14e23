using System;

namespace SharePointActions
{
    /// <summary>
    /// An error SharePoint reported, or one the SharePoint clients raise, with its numeric code
    /// (908: a required name is missing; 909: the server answered with a fault; 910: the answer
    /// was not XML; otherwise the HTTP status).
    /// </summary>
    internal class EvdeFenSharePointException : Exception
    {
        private readonly int code;

        public EvdeFenSharePointException(int code, string message) : base(message)
        {
            this.code = code;
        }

        public int GetCode()
        {
            return code;
        }
    }
}
