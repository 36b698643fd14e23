/*
 * Exception that carries a numeric error code next to its message and inner exception. Wrapping
 * another exception reuses that exception's code when it is an EngineException and uses 700
 * otherwise. The one-argument form also takes its message from AttributeMatcher.GetMessage.
 */
using System;

namespace SharePointConnector
{
	class EngineException : System.Exception
	{
		private static int CodeOf(System.Exception error)
		{
			if (error is EngineException)
				return ((EngineException) error).GetErrorCode();

			return 700;
		}
		private static System.String MessageOf(System.Exception error)
		{
			return AttributeMatcher.GetMessage(error);
		}

		public EngineException(System.Exception e, int code, System.String message) : base(message, e)
		{
			number = code;
		}
		public EngineException(int code, System.String message) : this(null, code, message)
		{
		}
		public EngineException(System.Exception e, System.String message) : this(e, CodeOf(e), message)
		{
		}
		public EngineException(System.Exception e) : this(e, MessageOf(e))
		{
		}

		virtual public int GetErrorCode()
		{
			return number;
		}
		
		private int number;
	}
}
