using System;


/// <summary>
/// An Exception that wraps an underlying exception with a message.
/// </summary>
namespace SharePointConnector {
    /// <summary>
    /// Carries only a message and the wrapped inner exception; it adds no members of its own beyond
    /// the base type.
    /// </summary>
    internal class CacheException : ExceptionBase {
        /// <summary>
        /// Constructs a new exception with the specified message and inner exception.
        /// </summary>
        /// <param name="message">A description of the exception.</param>
        /// <param name="exception">The underlying exception that is being wrapped.</param>

        public CacheException(string message, System.Exception exception)
            : base(message, exception) {
        }
    }
}
