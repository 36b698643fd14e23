/*
 * Holds the property names used as keys for data source information, one static readonly string
 * per property, each equal to its field's name. Because the fields are readonly rather than const,
 * their values are read at run time instead of being copied into the code of other assemblies that
 * use them.
 */
namespace SharePointConnector { using System;

/// <summary>Consist of all the constant strings for different properties in
/// the data source information.</summary>
internal sealed class DataSourceInformationKeys
{
	/// <summary>
	/// Several keys end in 'Pattern': this one, IdentifierPattern, ParameterMarkerPattern,
	/// ParameterNamePattern, QuotedIdentifierPattern, StatementSeparatorPattern and
	/// StringLiteralPattern. The suffix is part of the key text.
	/// </summary>
	internal static readonly string CompositeIdentifierSeparatorPattern = "CompositeIdentifierSeparatorPattern";
	internal static readonly string DataSourceProductName = "DataSourceProductName";
	internal static readonly string DataSourceProductVersion = "DataSourceProductVersion";
	internal static readonly string DataSourceProductVersionNormalized = "DataSourceProductVersionNormalized";
	internal static readonly string GroupByBehavior = "GroupByBehavior";
	internal static readonly string IdentifierPattern = "IdentifierPattern";
	internal static readonly string IdentifierCase = "IdentifierCase";
	internal static readonly string OrderByColumnsInSelect = "OrderByColumnsInSelect";
	internal static readonly string ParameterMarkerFormat = "ParameterMarkerFormat";
	internal static readonly string ParameterMarkerPattern = "ParameterMarkerPattern";
	internal static readonly string ParameterNameMaxLength = "ParameterNameMaxLength";
	internal static readonly string ParameterNamePattern = "ParameterNamePattern";
	internal static readonly string QuotedIdentifierPattern = "QuotedIdentifierPattern";
	internal static readonly string QuotedIdentifierCase = "QuotedIdentifierCase";
	internal static readonly string StatementSeparatorPattern = "StatementSeparatorPattern";
	internal static readonly string StringLiteralPattern = "StringLiteralPattern";
	internal static readonly string SupportedJoinOperators = "SupportedJoinOperators";
	internal static readonly string IdentifierCloseQuote = "IdentifierCloseQuote";
	internal static readonly string IdentifierOpenQuote = "IdentifierOpenQuote";
	internal static readonly string SupportsQuotedIdentifierParts = "SupportsQuotedIdentifierParts";
	internal static readonly string SupportsAnsi92Sql = "SupportsAnsi92Sql";
	/// <summary>
	/// ParameterPrefix and ParameterPrefixInName are separate keys whose text differs only by the
	/// trailing 'InName'.
	/// </summary>
	internal static readonly string ParameterPrefix = "ParameterPrefix";
	internal static readonly string ParameterPrefixInName = "ParameterPrefixInName";
	/// <summary>
	/// This key spells 'SQL' in capitals while SupportsAnsi92Sql uses 'Sql'; each key must be
	/// copied with its exact casing.
	/// </summary>
	internal static readonly string SupportsVerifySQL = "SupportsVerifySQL";
	internal static readonly string TableSupported = "TableSupported";
	internal static readonly string ViewSupported = "ViewSupported";
	internal static readonly string UserSupported = "UserSupported";
	internal static readonly string SchemaSupported = "SchemaSupported";
	internal static readonly string CatalogSupported = "CatalogSupported";
	internal static readonly string QuotedIdentifierPartsStorageCase = "QuotedIdentifierPartsStorageCase";
	internal static readonly string CatalogSupportedInDml = "CatalogSupportedInDml";
	internal static readonly string IdentifierPartsCaseSensitive = "IdentifierPartsCaseSensitive";
	internal static readonly string QuotedIdentifierPartsCaseSensitive = "QuotedIdentifierPartsCaseSensitive";
	internal static readonly string SchemaSupportedInDml = "SchemaSupportedInDml";
	/// <summary>
	/// DataSourceProduct and DataSourceVersion are keys distinct from DataSourceProductName and
	/// DataSourceProductVersion above.
	/// </summary>
	internal static readonly string DataSourceProduct = "DataSourceProduct";
	internal static readonly string DataSourceVersion = "DataSourceVersion";
}
}
