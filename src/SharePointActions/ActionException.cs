using System;

namespace SharePointActions
{
    /// <summary>
    /// Wraps the error that stopped an action; the message is the wrapped error's.
    /// </summary>
    internal class ActionException : Exception
    {
        public ActionException(Exception inner) : base(inner.Message, inner)
        {
        }
    }
}
