using System;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// Base of the provider's command: tracks the reader the command last handed out.
	/// </summary>
	public abstract class ProviderCommandBase : DbCommand
	{
		internal DbDataReader ActiveReader;

		internal abstract SqlParser GetSqlParser(string commandText);

		internal abstract QueryParameterCollection DeriveParameters();
	}
}
