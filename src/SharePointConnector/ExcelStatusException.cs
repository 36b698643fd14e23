/*
 * Exception that carries an integer status code beside its message and optional inner cause. The
 * two-argument constructor passes a null cause, and GetMessageText returns the plain Message.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class ExcelStatusException : System.Exception
    {
        private int statusCode;

        public ExcelStatusException(System.Exception cause, int errorType, string message) :
            base(message, cause)
        {
            this.statusCode = errorType;
        }

        public ExcelStatusException(int errorType, string message) : this(null, errorType, message)
        {
        }

        public virtual int GetStatusCode()
        {
            return statusCode;
        }

        public virtual string GetMessageText()
        {
            return Message;
        }
    }
}
