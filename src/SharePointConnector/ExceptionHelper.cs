using System;

namespace SharePointConnector
{
    /// <summary>
    /// The texts the commands put into the errors they raise from a caught exception.
    /// </summary>
    internal static class ExceptionHelper
    {
        /// <summary>The message of an exception ("" for none).</summary>
        public static string L(Exception e)
        {
            return e == null ? "" : e.Message;
        }

        /// <summary>The message of the innermost exception, the one that started the failure.</summary>
        public static string GetRootCauseMessage(Exception e)
        {
            if (e == null) return "";
            while (e.InnerException != null) e = e.InnerException;
            return e.Message;
        }
    }
}
