using System;

namespace rxo220k
{
	internal class avI : Exception
	{
	public static string o(Exception a)
	{
	return a.Message;
	}

	private int errorCode;

	/// <summary>
	/// Constructor that accepts an exception object, along with a status code and error message.
	/// <param name="e">Exception object to be passed.</param>
	/// <param name="code">Error code that identifies the type of error.</param>
	/// <param name="errorMessage">Message associated to the error.</param>
	/// </summary>
	public avI(Exception e, int code, string errorMessage) : base(errorMessage, e)
	{
	errorCode = code;
	}

	/// <summary>
	/// Constructor that accepts a status code and the error message.
	/// <param name="code">Error code that identifies the type of error.</param>
	/// <param name="errorMessage">Message associated to the error.</param>
	/// </summary>
	public avI(int code, string errorMessage) : this(null, code, errorMessage)
	{
	}

	/// <summary>
	/// Constructor that accepts the error message.
	/// <param name="e">Message associated to the error.</param>
	/// </summary>
	public avI(string e) : this(0, e)
	{
	}
	public virtual int e()
	{
	return errorCode;
	}
	public virtual string t()
	{
	return Message;
	}
	}
}
