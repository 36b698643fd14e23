using System;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// Base of the provider's parameter collection; the storage lives in the derived class.
	/// </summary>
	public abstract class ParameterCollectionBase : DbParameterCollection
	{
	}
}
