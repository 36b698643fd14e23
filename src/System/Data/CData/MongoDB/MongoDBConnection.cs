using System;
using System.Collections.Generic;
using System.Data.Common;
using App.Licensing;

namespace System.Data.CData.MongoDB
{
	/// <summary>
	/// Connection to a MongoDB server: Server, Port and Database name it; the session runs
	/// statements through the engine in dgp220t. Opening checks the licence as the JSON
	/// connection does.
	/// </summary>
	public sealed class MongoDBConnection : DataConnectionBase
	{
		private int daysLeft;

		private bool licensed;

		public MongoDBConnection() : this("")
		{
		}

		public MongoDBConnection(string connectionString)
		{
			ConnectionStr = connectionString ?? "";
		}

		public override string ConnectionString
		{
			get { return ConnectionStr; }
			set
			{
				AssertClosed();
				ConnectionStr = value ?? "";
				dataConnectionObject = null;
			}
		}

		internal override DbConnectionStringBuilder ConnString
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = ConnectionStr;
				return builder;
			}
		}

		internal override ProviderConnection DataConnection
		{
			get
			{
				if (dataConnectionObject == null)
				{
					Initialize();
				}
				return dataConnectionObject;
			}
		}

		/// <summary>
		/// Gives the session the settings of the connection string.
		/// </summary>
		internal override void Initialize()
		{
			DbConnectionStringBuilder builder = ConnString;
			foreach (string key in builder.Keys)
			{
				Connection_Props.put(PlatformFilter.Capitalize(key), builder[key]);
			}
			dataConnectionObject = new MongoDBSession();
			dataConnectionObject.LoadProperties(Connection_Props);
		}

		/// <summary>
		/// Opens the session once the licence is accepted: an OEM key from the settings, else the
		/// runtime key (RTK) through activation, which throws when it fails.
		/// </summary>
		public override void Open()
		{
			if (dataConnectionObject == null)
			{
				Initialize();
			}
			if (!licensed)
			{
				string oemKey = dataConnectionObject.GetConnectionProperty("OEMKey");
				if (!PlatformFilter.IsNullOrEmpty(oemKey) && LicenseValidator.IsValidOEMKey(oemKey))
				{
					licensed = true;
				}
				else
				{
					LicenseValidator.ValidateActivation(17, typeof(MongoDBConnection), dataConnectionObject.GetConnectionProperty("RTK"), ref daysLeft);
					licensed = true;
				}
			}
			base.Open();
		}

		public override string Database
		{
			get { return DataConnection.GetConnectionProperty("Database"); }
		}

		public override string DataSource
		{
			get { return DataConnection.GetConnectionProperty("Server"); }
		}

		public override string ServerVersion
		{
			get
			{
				dgp220t.pR data = dataConnectionObject == null ? null : dataConnectionObject.getDataAccess() as dgp220t.pR;
				return data == null ? "" : data.Session().Y().ServerVersion.Major + "." + data.Session().Y().ServerVersion.Minor;
			}
		}

		public override ConnectionState State
		{
			get { return dataConnectionObject != null && dataConnectionObject.isConnected() ? ConnectionState.Open : ConnectionState.Closed; }
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException("Set Database in the connection string.");
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			throw new NotSupportedException("MongoDB statements are not run in transactions.");
		}

		protected override DbCommand CreateDbCommand()
		{
			return new MongoDBCommand("", this);
		}
	}
}
