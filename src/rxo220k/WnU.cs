/*
 * Holds only string fields whose values name data-source information properties, from identifier
 * and parameter patterns to flags for what a source supports. The constructor does nothing.
 */
namespace rxo220k {
internal sealed class WnU {
internal static readonly string J = "CompositeIdentifierSeparatorPattern";
internal static readonly string V = "DataSourceProductName";
internal static readonly string O = "DataSourceProductVersion";
internal static readonly string Y = "DataSourceProductVersionNormalized";
internal static readonly string l = "GroupByBehavior";
internal static readonly string X = "IdentifierPattern";
internal static readonly string M = "IdentifierCase";
internal static readonly string A = "OrderByColumnsInSelect";
internal static readonly string p = "ParameterMarkerFormat";
internal static readonly string g = "ParameterMarkerPattern";
internal static readonly string F = "ParameterNameMaxLength";
internal static readonly string b = "ParameterNamePattern";
internal static readonly string w = "QuotedIdentifierPattern";
internal static readonly string U = "QuotedIdentifierCase";
internal static readonly string E = "StatementSeparatorPattern";
internal static readonly string k = "StringLiteralPattern";
internal static readonly string I = "SupportedJoinOperators";
/// <summary>
/// T and r hold the names for the closing and opening identifier quotes, in that order.
/// </summary>
internal static readonly string T = "IdentifierCloseQuote";
internal static readonly string r = "IdentifierOpenQuote";
internal static readonly string Q = "SupportsQuotedIdentifierParts";
internal static readonly string d = "SupportsAnsi92Sql";
/// <summary>
/// n and s name the parameter prefix and whether that prefix is part of a parameter name.
/// </summary>
internal static readonly string n = "ParameterPrefix";
internal static readonly string s = "ParameterPrefixInName";
internal static readonly string C = "SupportsVerifySQL";
/// <summary>
/// From h to VA, the strings name support flags for tables, views, users, schemas and catalogs, and
/// case rules for identifier parts.
/// </summary>
internal static readonly string h = "TableSupported";
internal static readonly string z = "ViewSupported";
internal static readonly string VJ = "UserSupported";
internal static readonly string VV = "SchemaSupported";
internal static readonly string VO = "CatalogSupported";
internal static readonly string VY = "QuotedIdentifierPartsStorageCase";
internal static readonly string Vl = "CatalogSupportedInDml";
internal static readonly string VX = "IdentifierPartsCaseSensitive";
internal static readonly string VM = "QuotedIdentifierPartsCaseSensitive";
internal static readonly string VA = "SchemaSupportedInDml";
/// <summary>
/// Vp and Vg are shorter product and version names, kept separate from DataSourceProductName and
/// DataSourceProductVersion above.
/// </summary>
internal static readonly string Vp = "DataSourceProduct";
internal static readonly string Vg = "DataSourceVersion";
public WnU() {
}
}
}
