namespace SharePointConnector { using System.Collections.Generic;

/// <summary>Consists of all the constant strings for metadata collection.
/// These strings represent the names of the collections and the columns for
/// each of these collections.</summary>
internal class MetaDataCollectionNames
{
	public static readonly string DataSourceInformation = "DataSourceInformation";
	public static readonly string Databases = "Databases";
	public static readonly string DataTypes = "DataTypes";
	public static readonly string MetaDataCollections = "MetaDataCollections";
	public static readonly string ReservedWords = "ReservedWords";
	public static readonly string Restrictions = "Restrictions";
	public static readonly string ConnectionProperties = "ConnectionProperties";
	public static readonly string Tables = "Tables";
	public static readonly string Columns = "Columns";
	public static readonly string Views = "Views";
	public static readonly string ViewColumns = "ViewColumns";
	public static readonly string Procedures = "Procedures";
	public static readonly string ProcedureParameters = "ProcedureParameters";
	public static readonly string Indexes = "Indexes";
	public static readonly string IndexColumns = "IndexColumns";
	public static readonly string ForeignKeys = "ForeignKeys";
	public static readonly string Users = "Users";
}
}
