/*
 * Declares an empty class with only a do-nothing public constructor.
 */
namespace SharePointConnector { using System;

internal class ProviderDefaults
{
	public ProviderDefaults()
	{
	}
}
}
