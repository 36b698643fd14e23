using System;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// Base of the provider factory; the JSON factory overrides every Create method it offers.
	/// </summary>
	public abstract class ProviderFactoryBase : DbProviderFactory
	{
		public override bool CanCreateDataSourceEnumerator {
			get { return false; }
		}
	}
}
