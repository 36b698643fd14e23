using System;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
namespace System.Data.CData.Excel
{
	/// <summary>
	/// A converter for the ExcelConnectionStringBuilder class.
	/// </summary>
	public class ExcelConnectionStringBuilderConverter : TypeConverter
	{
		/// <summary>
		/// See <see cref="TypeConverter.CanConvertTo(ITypeDescriptorContext, Type)" />.
		/// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
            // This reports true for every destination type, but ConvertTo only passes strings
            // through.
            return true;
        }
		
		/// <summary>
		/// See <see cref="TypeConverter.CanConvertFrom(ITypeDescriptorContext, Type)" />.
		/// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType) {
            return true;
        }

		/// <summary>
		/// See <see cref="TypeConverter.ConvertTo(ITypeDescriptorContext, CultureInfo, object, Type)" />.
		/// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
            // Whatever destType is requested, the result is the value when it is a string and null
            // for anything else.
            return value as string;
        }

		/// <summary>
		/// See <see cref="TypeConverter.ConvertFrom(ITypeDescriptorContext, CultureInfo, object)" />.
		/// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // A non-string source gives null rather than an exception.
            return value as string;
        }

		/// <summary>
		/// See <see cref="TypeConverter.GetStandardValuesSupported(ITypeDescriptorContext)" />.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}

		/// <summary>
		/// Provides a set of default values for the control.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetStandardValues (ITypeDescriptorContext context) {
			// Requires a context whose PropertyDescriptor is set. The attribute value is a
			// comma-separated list.
			CandidateValueAttribute a = (CandidateValueAttribute) context.PropertyDescriptor.Attributes[typeof(CandidateValueAttribute)];
			// The list is split on commas without trimming, so "a, b" yields "a" and " b".
			// Properties without the attribute fall back to the base converter.
			if (a != null)
				return new TypeConverter.StandardValuesCollection(a.Value.Split(','));
			return base.GetStandardValues(context); 
		}
	}
	
	/// <summary>
	/// A class used to sort the properties of the ExcelConnectionStringBuilderConverter class.
	/// </summary>
	public class ExcelConnectionStringBuilderPropertySorter : ExpandableObjectConverter {
		
		/// <summary>
		/// See <see cref="TypeConverter.GetPropertiesSupported(ITypeDescriptorContext)" />.
		/// </summary>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
			return true;
		}

		/// <summary>
		/// See <see cref="TypeConverter.GetProperties(ITypeDescriptorContext, Object, Attribute[])" />.
		/// Returns a sorted collection of properties.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
			PropertyDescriptorCollection vals = TypeDescriptor.GetProperties(value, attributes);
			// PropertyDescriptorCollection.Sort places the named properties first in the listed
			// order and sorts any remaining properties alphabetically after them.
			return vals.Sort(GetStoredProperties());
		}
		
		private static String[] PROPERTIES = null;
		private static String[] GetStoredProperties() {
			// The name list is built on first use and reused afterwards. Its order follows the
			// array returned by ConnectionContext2.e(null).
			if (PROPERTIES == null) {
				SharePointConnector.PropertyDefinition[] arr = SharePointConnector.ConnectionContext2.e((string)null);
				String[] ret = new String[arr.Length];
				for (int i = 0; i < ret.Length; i++)
					ret[i] = arr[i].l;
				PROPERTIES = ret;
			}
			return PROPERTIES;
		}
	}

	/// <summary>
	/// Specifies a list of possible values for a property in the connection string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
	public sealed class CandidateValueAttribute : Attribute {
		private string _value;

		/// <summary>
		/// Returns the possible values of the property.
		/// </summary>
		public string Value {
			get { return _value; }
		}

		/// <summary>
		/// Sets the list of possible values of the property to value.
		/// </summary>
		public CandidateValueAttribute(string value)
		{
			_value = value;
		}
	}

	/// <summary>
	/// Specifies whether a property is browsable in the Visual Studio IDE.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
	public sealed class MyBrowsableAttribute : Attribute {
		private int namedInt;

		/// <summary>
		/// Sets whether the property is browsable.
		/// </summary>
		public MyBrowsableAttribute() {}

		/// <summary>
		/// The index of the property in the list of browsable properties.
		/// </summary>
		public int NamedInt {
			get { return namedInt; }
			set { namedInt = value; }
		}
	}

	/// <summary>
	/// A transaction against a Excel data source.
	/// </summary>
	public class ExcelTransaction : DbTransaction {
		private ExcelConnection connection;
		private bool open;
		private IsolationLevel isolationLevel;

		/// <summary>
		/// Initializes a new instance of the ExcelTransaction class.
		/// Transactions are started on a ExcelConnection by calling the BeginTransaction method.
		/// </summary>
		public ExcelTransaction(ExcelConnection connection) : this(connection, IsolationLevel.ReadCommitted) {}

		/// <summary>
		/// Initializes a new instance of the ExcelTransaction class.
		/// </summary>
		public ExcelTransaction(ExcelConnection connection, IsolationLevel isolationLevel) {
			// With the single-argument constructor the isolation level is ReadCommitted.
			this.connection = connection;
			this.open = true;
			this.isolationLevel = isolationLevel;
		}

		/// <summary>
		/// Gets the IsolationLevel for the ExcelConnection.
		/// </summary>
		public override IsolationLevel IsolationLevel {
				get { return this.isolationLevel; }
		}

		/// <summary>
		/// Commits the database transaction. 
		/// </summary>
		public override void Commit() {
			// Commit and Rollback are each allowed once. After either one, both throw.
			if (!open)
				throw new InvalidOperationException(SharePointConnector.MessageFormatter.J("Transaction has already been committed or is not pending", Array.Empty<object>()));
			
			if (connection != null)
				connection.y();
			// open is cleared only after the connection call returns. If y throws, the transaction
			// stays pending and can still be rolled back. With a null connection the call is
			// skipped and the transaction is simply marked finished.
			open = false;			
		}

		/// <summary>
		/// Rolls back a transaction from a pending state. 
		/// </summary>
		public override void Rollback() {
			if (!open) 
				throw new InvalidOperationException(SharePointConnector.MessageFormatter.J("Transaction has already been committed or is not pending", Array.Empty<object>()));
			
			if (connection != null)
				connection.f();
			// As in Commit, the transaction stays pending if f throws.
			open = false;
		}

		/// <summary>
		/// Specifies the ExcelConnection object associated with the transaction. 
		/// </summary>
		protected override DbConnection DbConnection {
			get { return this.connection; }
		}

		/// <summary>
		/// Specifies the ExcelConnection object associated with the transaction. 
		/// </summary>
		public ExcelConnection Connection {
			get { return this.connection; }
		}
		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only a transaction that is still pending and has a connection is rolled back.
			// Disposing after Commit or Rollback does nothing, and so does the finalizer path
			// where disposing is false.
			if (disposing && open && Connection != null)
			{
				Rollback();
			}
		}
	}

	/// <summary>
	/// A set of SQL commands and a database connection that are used 
	/// to fill the DataSet and update the data source.
	/// </summary>
    [System.ComponentModel.Designer("System.Data.CData.Excel.ExcelDataAdapterDesigner, System.Data.CData.Excel.Designer, Version=23.0.0.0, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
	[System.ComponentModel.ToolboxItem("System.Data.CData.Excel.ExcelDataAdapterToolboxItem, System.Data.CData.Excel.Designer, Version=23.0.0.0, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
	public class ExcelDataAdapter : SharePointConnector.DataAdapterBase, IDbDataAdapter, IDataAdapter
	{
		private ExcelCommand selectCommand;
		private ExcelCommand insertCommand;
		private ExcelCommand updateCommand;
		private ExcelCommand deleteCommand;

		/// <summary>
		/// Gets information about the version of the driver.
		/// </summary>
		public string About {
			get { return "CData CoreCLR Provider for Microsoft Excel 2023 [Build 8839]"; }
			// Assigned values are discarded, and the getter always returns the fixed text.
			set {}
		}

        /// <summary>
        /// Initializes a new instance of the ExcelDataAdapter class.
        /// </summary>
        public ExcelDataAdapter() : base() {
        }

        /// <summary>
        /// Initializes a new instance of the ExcelDataAdapter class.
        /// </summary>
        public ExcelDataAdapter(ExcelCommand command) : base() {
            this.selectCommand = command;
        }

        /// <summary>
        /// Initializes a new instance of the ExcelDataAdapter class.
        /// </summary>
        public ExcelDataAdapter(string commandText, ExcelConnection connection) : base() {
            this.selectCommand = new ExcelCommand(commandText, connection);
        }

        /// <summary>
        /// Initializes a new instance of the ExcelDataAdapter class.
        /// </summary>
        public ExcelDataAdapter(string commandText, string connectionString) : base() {
            // The connection created here is reachable only through SelectCommand.Connection.
            this.selectCommand = new ExcelCommand(commandText, new ExcelConnection(connectionString));
        }

        /// <summary>
        /// Gets or sets the number of rows that are processed in a batch.
        /// </summary>
        public override int UpdateBatchSize {
            get { return this.y(); }
            set { this.D(value); }
        }

		/// <summary>
		/// Gets or sets a command for retrieving records from the data source.
		/// </summary>
		new public ExcelCommand SelectCommand {
			get { return this.selectCommand; }
			set { this.selectCommand = value; }
		}

		/// <summary> 
		/// See <see cref="IDbDataAdapter.SelectCommand" />.
		/// </summary>
		IDbCommand IDbDataAdapter.SelectCommand {
			get { return this.selectCommand; }
			// The cast accepts null, but any command that is not an ExcelCommand throws
			// InvalidCastException. The same applies to the other three interface setters.
			set { this.selectCommand = (ExcelCommand) value; }
		}

		/// <summary>
		/// Gets or sets a command for inserting records to the data source.
		/// </summary>
		new public ExcelCommand InsertCommand {
			get { return this.insertCommand; }
			set { this.insertCommand = value; }
		}

		/// <summary> 
		/// See <see cref="IDbDataAdapter.InsertCommand" />.
		/// </summary>
		IDbCommand IDbDataAdapter.InsertCommand {
			get { return this.insertCommand; }
			set { this.insertCommand = (ExcelCommand) value; }
		}

		/// <summary>
		/// Gets or sets a command for update records in the data source.
		/// </summary>
		new public ExcelCommand UpdateCommand {
			get { return this.updateCommand; }
			set { this.updateCommand = value; }
		}

		/// <summary> 
		/// See <see cref="IDbDataAdapter.UpdateCommand" />.
		/// </summary>
		IDbCommand IDbDataAdapter.UpdateCommand {
			get { return this.updateCommand; }
			set { this.updateCommand = (ExcelCommand) value; }
		}

		/// <summary>
		/// Gets or sets a command for deleting records from the data source.
		/// </summary>
		new public ExcelCommand DeleteCommand {
			get { return this.deleteCommand; }
			set { this.deleteCommand = value; }
		}

		/// <summary> 
		/// See <see cref="IDbDataAdapter.DeleteCommand" />.
		/// </summary>
		IDbCommand IDbDataAdapter.DeleteCommand {
			get { return this.deleteCommand; }
			set { this.deleteCommand = (ExcelCommand) value; }
		}

		/// <summary>
		/// Updates the data source with the values from the specified System.Data.DataTable object.
		/// </summary>
		public int Update(DataTable dataTable) {
			return base.Update(dataTable);
		}
		
		/// <summary>
		/// Handlers are stored in the component's Events list under these keys. Adding, removing
		/// and raising must all use the same object, or handlers are never found.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();
	
		/// <summary>
		/// Returns a new instance of the RowUpdatedEventArgs class.
		/// </summary>
		override protected RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow,
																    IDbCommand command,
																    StatementType statementType,
																    DataTableMapping tableMapping){
			return new TemplateRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>
		/// Returns a new instance of the RowUpdatingEventArgs class.
		/// </summary>
		override protected RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow,
																     IDbCommand command,
																     StatementType statementType,
																     DataTableMapping tableMapping){
			return new TemplateRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>
		/// Raises the OnRowUpdating event.
		/// </summary>
        override protected void OnRowUpdating(RowUpdatingEventArgs value) {
			// The event is raised only when a handler is registered and the arguments are not
			// null. With no handler this does nothing.
			if (this.Events[ExcelDataAdapter.EventRowUpdating] is RowUpdatingEventHandler eh && (value != null)) {
				eh(this, value);
			}
		}

		/// <summary>
		/// Raises the OnRowUpdated event.
		/// </summary>
		override protected void OnRowUpdated(RowUpdatedEventArgs value) {
			if (this.Events[EventRowUpdated] is RowUpdatedEventHandler eh && (value != null)) {
				eh(this, value);
			}
		}
		
		/// <summary>
		/// Event that is raised before a command is executed against the data source during an update.
		/// </summary>
		public event RowUpdatingEventHandler RowUpdating {
			add { this.Events.AddHandler(EventRowUpdating, value); }
			remove { this.Events.RemoveHandler(EventRowUpdating, value); }
		}

		/// <summary>
		/// Event that is raised after a command has been executed against the data source during an update.
		/// </summary>
		public event RowUpdatedEventHandler RowUpdated {
			add { this.Events.AddHandler(EventRowUpdated, value); }
			remove { this.Events.RemoveHandler(EventRowUpdated, value); }
		}
		/// <summary>
		/// Creates a database specific DbException.
		/// </summary>
		override protected DbException CreateDbException(string message, Exception innerException) {
			// Every adapter error is built with code 500, whatever the failing statement.
			return SharePointConnector.ErrorMessages4.BuildException(500, message, innerException);
		}

		/// <summary>
		/// Gets the connection in use by the adapter.
		/// </summary>
		override protected SharePointConnector.ConnectionBase GetConnection() {
			// The first command with a connection is used, checked in the order select, insert,
			// update, delete. This returns null when none of them has a connection.
			if (this.selectCommand != null && this.selectCommand.Connection != null) return this.selectCommand.Connection;
			if (this.insertCommand != null && this.insertCommand.Connection != null) return this.insertCommand.Connection;
			if (this.updateCommand != null && this.updateCommand.Connection != null) return this.updateCommand.Connection;
			if (this.deleteCommand != null && this.deleteCommand.Connection != null) return this.deleteCommand.Connection;
			return null;
		}


	}

	/// <summary>
	/// Represents a big decimal value.
	/// </summary>
	public class CDataBigDecimal
	{
		private SharePointConnector.BigDecimalValue _bigDecimal;

		internal CDataBigDecimal(SharePointConnector.BigDecimalValue bigDecimal)
		{
			_bigDecimal = bigDecimal;
		}

		/// <summary>
		/// Returns the number of digits after the decimal point.
		/// </summary>
		/// <returns>The scale of the big decimal.</returns>
		public int GetScale()
		{
			return _bigDecimal.L();
		}

		/// <summary>
		/// Returns the precision.
		/// </summary>
		/// <returns>The precision of the big decimal.</returns>
		public int GetPrecision()
		{
			return _bigDecimal.K();
		}

		/// <summary>
		/// Checks if value is positive.
		/// </summary>
		/// <returns>
		/// <c>true</c>, if the big decimal is positive, <c>false</c> otherwise.
		/// </returns>
		public bool IsPositive()
		{
			return _bigDecimal.q();
		}

		/// <summary>
		/// Returns the big decimal value as a string.
		/// </summary>
		/// <returns>The bigdecimal value as a string.</returns>
		public override string ToString()
		{
			return _bigDecimal.ToString();
		}
	}

	/// <summary>
	/// A parameter to a ExcelCommand and optionally, its mapping to DataSet columns.
	/// </summary>
	public class ExcelParameter : SharePointConnector.ParameterBase , ICloneable {
		/// <summary>
		/// Initializes a new instance of the ExcelParameter class.
		/// </summary>
		public ExcelParameter() : this((string)null) {}

		/// <summary> 
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, and the data type.
		/// </summary>
		public ExcelParameter(string name, DbType dbType) : this(name) {
			// This constructor sets N to true along with the type. A constant 0 passed as the
			// second argument would resolve to the DbType constructor, because zero converts
			// implicitly to any enum. The Int32 overload takes that case instead, since an exact
			// int match is the better conversion.
			this.arh = dbType;
			this.N = true;
		}

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, and the value of the new System.Data.CData.Excel.ExcelParameter.
		/// </summary>
		public ExcelParameter(string name, object value) : this(name) { Value = value; }

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, and the value of the new System.Data.CData.Excel.ExcelParameter.
		/// </summary>
		public ExcelParameter(string name, Int32 value) : this(name) { Value = value; }

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, the parameter, and the value of the new ExcelParameter.
		/// </summary>
		public ExcelParameter(string name, object value, DbType dbType) : this(name) {
			this.arh = dbType;
			this.N = true;
			Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, the data type and the size.
		/// </summary>
		public ExcelParameter(string name, DbType dbType, int size) : this(name) {
			this.arh = dbType;
			this.N = true;
			this.arj = size;
		}

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, the parameter, the size, and the source column name.
		/// </summary>
		public ExcelParameter(string name, DbType dbType, int size, string sourceColumn) : this(name) {
			this.arh = dbType;
			this.N = true;
			this.arj = size;
			this.ark = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name, the parameter and the source column name.
		/// </summary>
		public ExcelParameter(string name, DbType dbType, string sourceColumn) : this(name) {
			this.arh = dbType;
			this.N = true;
			this.ark = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the ExcelParameter class that uses the parameter name.
		/// </summary>
		private ExcelParameter(string name) {
			// These are the defaults every public constructor starts from. The constructors that
			// take a DbType then set arh and N, and some also set arj and ark.
			this.ari = name;
			this.arm = DataRowVersion.Current;
			this.ark = null;
			this.arn = null;
			this.J = ParameterDirection.Input;
			this.arh =  DbType.Object;
			this.N = false;
			this.A = true;
			// A size of -1 is kept until a constructor or Size supplies one.
			this.arj = -1;
		}

		/// <summary>
		/// Tests whether a name is a valid SQL parameter name.
		/// </summary>
		public static bool IsParam(string name)
		{
			return SharePointConnector.ParameterBase.x(name);
		}

		/// <summary>
		/// Generates an independent copy of the ExcelParameter.
		/// </summary>
		/// <returns>An independent copy of the ExcelParameter.</returns>
		public virtual ExcelParameter Clone() {
			// Each field is copied one by one after the defaults are applied. A field added to the
			// private constructor but not copied here would keep its default in the clone.
			ExcelParameter p = new ExcelParameter(this.ari);
			p.arn = this.arn;
			p.ark = this.ark;
			p.A = this.A;
			p.arm = this.arm;
			p.J = this.J;
			p.arh = this.arh;
			p.N = this.N;
			p.arj = this.arj;
			return p;
		}

		object ICloneable.Clone() {
			return this.Clone();
		}
		
		/// <summary>
		/// Gets or sets the DbType of the parameter.
		/// </summary>
		public override DbType DbType { 
			get { return this.Fk(); }
			set { this.C(value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
		/// </summary>
		public override ParameterDirection Direction { 
			get { return this.FE(); }
			set { this.n(value); }
		}		
		
		/// <summary>
		/// Gets or sets a value that indicates whether the parameter accepts null values.
		/// </summary>
		public override bool IsNullable {
			get { return this.FF();}
			set { this.b(value);}
		}
		
		/// <summary>
		/// Gets or sets the name of the ExcelParameter.
		/// </summary>
		public override string ParameterName { 
			get { return this.Fd();}
			set { this.a(value);}
		}

		/// <summary>
		/// Gets or sets the maximum size, in bytes, of the data within the column.
		/// </summary>
		public override int Size { 
			get { return this.FO();}
			set { this.o(value);}
		}

		/// <summary>
		/// Gets or sets the name of the source column mapped to the DataSet and used for loading or returning the Value.
		/// </summary>
		public override string SourceColumn {
			get { return this.FA();}
			set { this.r(value);}
		}

		/// <summary>
		/// Gets or sets a Boolean value that indicates whether the source column is nullable.
		/// </summary>
		public override bool SourceColumnNullMapping {
			get { return this.FN();}
			set { this.D(value);}
		}
		
		/// <summary>
		/// Gets or sets the DataRowVersion to use when loading Value.
		/// </summary>
		public override DataRowVersion SourceVersion {
			get { return this.FX();}
			set { this.w(value);}
		}		
		
		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		public override Object Value {
		    get { return this.Fc();}
            set { this.i(value);}
		}
		
	}

	/// <summary>
	/// Represents a set of methods for creating instances of the data source implementation's set of classes.
	/// </summary>
	public class ExcelProviderFactory : SharePointConnector.ProviderFactoryBase, IServiceProvider {
	    /// <summary>Returns the type of the generic provider services.</summary>
		private static Type dbProviderServicesType;
	    /// <summary>A reference to an instance of the ExcelProviderFactory class.</summary>
		public static ExcelProviderFactory Instance;

		static ExcelProviderFactory() {
			// Instance is created once when the type is first used, so every caller of Instance
			// shares one factory.
			Instance = new ExcelProviderFactory();
			// Passing false means a missing assembly yields null instead of throwing, so
			// dbProviderServicesType may be null.
			dbProviderServicesType = Type.GetType("System.Data.Common.DbProviderServices, System.Data.Entity, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false);
		}

		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbConnection class.
		/// </summary>
		/// <returns>A new instance of ExcelConnection.</returns>
		public override System.Data.Common.DbConnection CreateConnection() {
			return new ExcelConnection();
		}

		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbCommand class.
		/// </summary>
		/// <returns>A new instance of ExcelCommand.</returns>
		public override DbCommand CreateCommand() {
			return new ExcelCommand();
		}

		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbConnectionStringBuilder class.
		/// </summary>
		/// <returns>A new instance of ExcelConnectionStringBuilder.</returns>
		public override DbConnectionStringBuilder CreateConnectionStringBuilder() {
			return new ExcelConnectionStringBuilder();
		}

		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbParameter class.
		/// </summary>
		/// <returns>A new instance of ExcelParameter.</returns>
		public override DbParameter CreateParameter() {
			return new ExcelParameter();
		}
		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbDataAdapter class.
		/// </summary>
		/// <returns>A new instance of ExcelDataAdapter.</returns>
		public override DbDataAdapter CreateDataAdapter() { 
			return new ExcelDataAdapter();
		}

		/// <summary>
		/// Returns a new instance of the provider's class that implements the System.Data.Common.DbCommandBuilder class.
		/// </summary>
		/// <returns>A new instance of ExcelCommandBuilder.</returns>
		public override DbCommandBuilder CreateCommandBuilder() { 
			return new ExcelCommandBuilder();
		}

		/// <summary>
		/// Data source enumeration is not supported by this provider.
		/// </summary>
		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public override DbDataSourceEnumerator CreateDataSourceEnumerator() {
			// This is thrown on every call.
			throw new NotSupportedException();
		}

        /// <summary>
        /// Returns the driver's implementation specific information.
        /// </summary>
        /// <returns>A dictionary of key/value pairs containing the driver's version, build number, etc.</returns>
        public static global::System.Collections.Generic.Dictionary<string, string> GetInformation(string platform)
        {
			// Dictionary.Add throws ArgumentException on a duplicate key. The key from
			// PreferredCacheOptions.ToString() must therefore differ from every other key added
			// here.
			global::System.Collections.Generic.Dictionary<string, string> temp0 = new global::System.Collections.Generic.Dictionary<string, string>();
			temp0.Add("Product", SharePointConnector.ProviderInfo.GetProperty("Product"));
			temp0.Add("Version", SharePointConnector.ProviderInfo.GetProperty("Version"));
			temp0.Add("Datasource", SharePointConnector.ProviderInfo.GetProperty("Datasource"));
			temp0.Add("NodeId", SharePointConnector.ProviderInfo.GetProperty("NodeId"));
			temp0.Add("HelpURL", SharePointConnector.ProviderInfo.GetProperty("HelpURL"));
			temp0.Add("SKU", SharePointConnector.ProviderInfo.GetProperty("SKU"));
			temp0.Add("Location", SharePointConnector.ProviderInfo.GetProperty("Location"));
			temp0.Add("Environment", SharePointConnector.ProviderInfo.GetProperty("Environment"));
			temp0.Add("AppCfg", SharePointConnector.ProviderInfo.GetProperty("AppCfg"));
			temp0.Add("MarketingCategory", SharePointConnector.ProviderInfo.GetProperty("MarketingCategory"));
			temp0.Add("RealDB", SharePointConnector.ProviderInfo.GetProperty("RealDB"));
			// The cache options and the two DataSync keys are added only when gh returns true for
			// "sync".
			if (SharePointConnector.AttributeMatcher.EqualsIgnoreCase("sync", platform)) {
				temp0.Add(global::EvdeFen.Sql.DbOptions.PreferredCacheOptions.ToString(), SharePointConnector.ProviderSetup.OptionBuilder.GetConfigAsString(global::EvdeFen.Sql.DbOptions.PreferredCacheOptions));
				temp0.Add("DataSyncVersion", SharePointConnector.ProviderInfo.GetProperty("DataSyncVersion"));
				temp0.Add("DataSyncCategory", SharePointConnector.ProviderInfo.GetProperty("DataSyncCategory"));
			}
			// License is added only when gh returns false for all of "cloudhub", "enterprisehub"
			// and "sync".
			if ((!(SharePointConnector.AttributeMatcher.EqualsIgnoreCase("cloudhub", platform) || SharePointConnector.AttributeMatcher.EqualsIgnoreCase("enterprisehub", platform))) && !SharePointConnector.AttributeMatcher.EqualsIgnoreCase("sync", platform)) {
				temp0.Add("License", SharePointConnector.ProviderInfo.GetProperty("License"));
			}
			return temp0;
		}

		/// <summary>
		/// See <see cref="IServiceProvider.GetService(Type)" />. No services are provided.
		/// </summary>
		/// <returns>Always null.</returns>
		object IServiceProvider.GetService(Type serviceType) {
			// Every service type gives null.
			return null;
		}
	}
}

namespace SharePointConnector
{
	/// <summary>
	/// only constants.
	/// </summary>
	internal sealed class StatusCodes
	{
		/// <summary>
		/// Constructor for <see cref="StatusCodes"/>.
		/// </summary>
		public StatusCodes() { this.Initialize(); }

		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public void Initialize() { }

		public static int Status101 = 101;
		public static int Status102 = 102;
		public static int Status103 = 103;
		public static int Status104 = 104;
		public static int Status106 = 106;
		public static int Status107 = 107;
		public static int Status109 = 109;
		public static int Status111 = 111;
		public static int Status112 = 112;
		public static int Status113 = 113;
		public static int Status117 = 117;
		public static int Status118 = 118;
	}
}
