using System;

namespace App.Licensing
{
	/// <summary>
	/// A text statement prepared once: it knows the parameters its SQL expects.
	/// </summary>
	internal sealed class PreparedQueryExecutor : CommandBase
	{
		private PreparedStatement prepared;

		internal PreparedQueryExecutor(ProviderConnection connection, int commandType, string commandText) : base(connection, commandType, commandText) {
		}

		public override void Prepare() {
			base.Prepare();
			prepared = new PreparedStatement(GetParsedQuery());
		}

		public PreparedStatement GetPreparedStatement() {
			if (prepared == null)
				Prepare();
			return prepared;
		}
	}
}
