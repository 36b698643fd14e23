using System;

namespace SharePointConnector
{
	/// <summary>
	/// Marks an authorizer whose requests are logged.
	/// </summary>
	internal interface IRequestLogger
	{
	}
}
