using System;

namespace SharePointConnector
{
    /// <summary>
    /// An HTTP error reply worth retrying (429, 5xx) or mapped from a reply's error details; the
    /// code is the HTTP status or the service's error code. w() is the delay in milliseconds to
    /// wait before retrying; -1 (none named) lets the caller double its own delay.
    /// </summary>
    internal class HttpStatusException : ParseException
    {
        private readonly int retryAfter = -1;
        private Exception cause;

        public HttpStatusException(string code, string message) : base(code, message)
        {
        }

        public HttpStatusException(Exception inner) : base(inner is ParseException ? ((ParseException) inner).G() : "", inner.Message, inner)
        {
        }

        public int w()
        {
            return retryAfter;
        }

        /// <summary>
        /// Records the error this one was made from.
        /// </summary>
        public void J(Exception error)
        {
            cause = error;
        }
    }
}
