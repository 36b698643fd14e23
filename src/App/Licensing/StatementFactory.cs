using System;
using System.Data;

namespace App.Licensing
{
	/// <summary>
	/// Creates the statement a command runs: text commands get a prepared statement, stored
	/// procedure commands a plain one.
	/// </summary>
	internal sealed class StatementFactory
	{
		public CommandBase CreateStatement(ProviderConnection connection, int commandType, string commandText) {
			if (commandType == (int)CommandType.StoredProcedure)
				return new CommandBase(connection, commandType, commandText);
			return new PreparedQueryExecutor(connection, commandType, commandText);
		}
	}
}
