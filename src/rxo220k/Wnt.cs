/*
 * Holds only fixed strings naming metadata collections, from DataSourceInformation and DataTypes
 * to tables, columns, views, procedures, indexes, foreign keys and users. These are static
 * readonly fields, so they are read at run time rather than inlined like constants.
 */
namespace rxo220k {
internal class Wnt {
public static readonly string u = "DataSourceInformation";
public static readonly string i = "Databases";
public static readonly string A = "DataTypes";
public static readonly string g = "MetaDataCollections";
public static readonly string b = "ReservedWords";
public static readonly string r = "Restrictions";
public static readonly string X = "ConnectionProperties";
public static readonly string Y = "Tables";
public static readonly string v = "Columns";
public static readonly string S = "Views";
public static readonly string O = "ViewColumns";
public static readonly string p = "Procedures";
public static readonly string w = "ProcedureParameters";
public static readonly string k = "Indexes";
public static readonly string h = "IndexColumns";
public static readonly string q = "ForeignKeys";
public static readonly string t = "Users";
public Wnt() {
}
}
}
