namespace System.Data.CData.HubSpot
{
    using System;
    using System.Data;
    using System.Data.Common;
    using App.Licensing;
    using HubSpotConnector;

    /// <summary>
    /// A connection to the CRM: the connection string's properties go to a HubSpotSession, which
    /// opens the connector's data access. Opening passes the licence check first: an OEM key, else
    /// the runtime key (RTK) or the installed licence.
    /// </summary>
    public class HubSpotConnection : DataConnectionBase, IDbConnection, IDisposable
    {
        /// <summary>The product number the licence check is asked about.</summary>
        private const int LicenseProduct = 17;
        private readonly DbConnectionStringBuilder connString = new DbConnectionStringBuilder();
        private string rtk;
        /// <summary>
        /// Once set, later Opens on this object skip the licence check.
        /// </summary>
        private bool rtk_pass;
        /// <summary>
        /// Passed by reference to the activation check; stays -1 until that check sets it.
        /// </summary>
        private int daysLeft = -1;

        public HubSpotConnection() : this("")
        {
        }

        public HubSpotConnection(string connectionString) : this(connectionString, null)
        {
        }

        public HubSpotConnection(string connectionString, string rtk)
        {
            ConnectionString = connectionString;
            this.rtk = rtk;
        }

        public override string ConnectionString
        {
            get { return ConnectionStr; }
            set
            {
                AssertClosed();
                // A null string is stored as empty.
                ConnectionStr = value ?? "";
                connString.ConnectionString = ConnectionStr;
                // Drops the session so the next Open builds a new one from the new properties.
                // Until then, State reads Closed.
                dataConnectionObject = null;
            }
        }

        public override string Database => "CData";

        public override string DataSource => ProviderSettings.DataSourceName;

        public override string ServerVersion => ProviderSettings.VersionString;

        public override ConnectionState State => dataConnectionObject != null && dataConnectionObject.IsOpen() ? ConnectionState.Open : ConnectionState.Closed;

        internal override DbConnectionStringBuilder ConnString => connString;

        internal override ProviderConnection DataConnection => dataConnectionObject;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException("The CRM has one database.");

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException("Transactions are not supported.");

        protected override DbCommand CreateDbCommand() => new HubSpotCommand("", this);

        public HubSpotCommand CreateCommand() => new HubSpotCommand("", this);

        internal override void Initialize()
        {
            Connection_Props = new ConnProps();
            foreach (string key in connString.Keys) Connection_Props.put(key, connString[key]);
            dataConnectionObject = new HubSpotSession();
            dataConnectionObject.LoadProperties(Connection_Props);
        }

        public override void Open()
        {
            // Opening an open connection returns without raising StateChange again.
            if (State == ConnectionState.Open) return;
            // The session is reused across Opens unless the connection string has changed since.
            if (dataConnectionObject == null) Initialize();
            // The licence check runs before the base open.
            ValidateLicense();
            base.Open();
            // Reports the move from Closed to whatever State the base open left.
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, State));
        }

        /// <summary>Lets the connection proceed on a valid OEM key or a valid runtime key; otherwise raises the licence error.</summary>
        internal void ValidateLicense()
        {
            if (rtk_pass) return;
            string oemKey = dataConnectionObject.GetConnectionProperty("OEMKey");
            // A valid OEM key skips the runtime-key check entirely.
            if (!string.IsNullOrEmpty(oemKey) && LicenseValidator.IsValidOEMKey(oemKey))
            {
                rtk_pass = true;
                return;
            }
            // A key given to the constructor takes precedence over the RTK connection property.
            if (string.IsNullOrEmpty(rtk)) rtk = dataConnectionObject.GetConnectionProperty("RTK");
            LicenseValidator.ValidateActivation(LicenseProduct, typeof(HubSpotConnection), rtk, ref daysLeft);
            // Reached only when ValidateActivation returns, and the pass is then cached.
            rtk_pass = true;
        }
    }
}
