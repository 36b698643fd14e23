/*
 * Wraps a source IDataAccess and answers catalog, schema, table, column, index, procedure and
 * procedure-parameter requests from a metadata cache (Wzl) when the per-kind switch built by q
 * allows it; otherwise the source answers directly. Each Get method follows the same path: a quick
 * read when the cache's EW flags include alv.T (handing over to a Refresh helper on an alz
 * exception), then a read under the kind's lock from OY, then a re-read under the ROOT lock before
 * fetching from the source and storing the result under the lock from OG. Connect must run before
 * any cached read, because it creates the cache and resolves the optional table-type extension;
 * Close releases the cache again. M and K read the QueryFullMetadata option and classify table
 * types, and their answers decide when a whole-database fetch replaces a filtered one.
 */
using System;
using EvdeFen.Sql;
using JRt;

namespace rxo220k
{
	internal class alU : ProxyIDataAccess
	{
		/// <summary>
		/// Connection context that supplies the DbOptions, connection properties, logger and
		/// services this wrapper reads.
		/// </summary>
		private WvG context;

		/// <summary>
		/// Metadata cache; it stays null until Connect creates it, so every cached Get path and
		/// every Refresh helper needs Connect to have run first.
		/// </summary>
		private Wzl cache;

		/// <summary>
		/// Underlying data access that answers every cache miss and every kind whose caching is
		/// switched off.
		/// </summary>
		private EvdeFen.Sql.IDataAccess source;

		/// <summary>
		/// Optional service resolved in Connect; when it is null, K classifies table types only by
		/// comparing them with TABLE.
		/// </summary>
		private EvdeFen.Sql.ITableTypeExtension tableTypeExtension;

		/// <summary>
		/// Per-kind on/off switches computed once in the constructor by q, so they stay fixed for
		/// the life of this instance.
		/// </summary>
		private aIR cacheSettings;

		/// <summary>
		/// True only when the QueryFullMetadata option is a non-empty string array and WnC.Eu
		/// returns more than -1 for name; a null or empty option gives false. It is asked about
		/// Tables, Views and Columns to decide when a fetch drops its filters and loads everything.
		/// </summary>
		protected internal bool M(string name)
		{
			string[] text = (string[])this.context.GetDbOption(EvdeFen.Sql.DbOptions.QueryFullMetadata);
			return text != null && text.Length != 0 && WnC.Eu(text, name) > -1;
		}

		/// <summary>
		/// Classifies a table type as T or V. With the extension, T means the type is in its
		/// GetTableTypes list; without it, only types that WnC.Ep matches with TABLE give T, and
		/// every other type gives V. ShouldFetchAllTables compares against these letters.
		/// </summary>
		protected internal string K(string tableType)
		{
			if (this.tableTypeExtension != null)
			{
				if (WnC.Eu(this.tableTypeExtension.GetTableTypes(), tableType) > -1)
				{
					return "T";
				}
				return "V";
			}
			else
			{
				if (WnC.Ep("TABLE", tableType))
				{
					return "T";
				}
				return "V";
			}
		}

		/// <summary>
		/// Only stores its arguments and computes cacheSettings; the cache and the table-type
		/// extension are set later by Connect.
		/// </summary>
		public alU(WvG context, EvdeFen.Sql.IDataAccess source) : base(context, source)
		{
			this.context = context;
			this.source = source;
			this.cacheSettings = alU.q(context);
		}

		/// <summary>
		/// Catalogs use the cacheSettings.m switch, which q copies from the Schemas setting.
		/// </summary>
		public override EvdeFen.Sql.CatalogInfo[] GetCatalogs()
		{
			if (!this.cacheSettings.m)
			{
				return this.source.GetCatalogs();
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.CatalogInfo[] array = null;
			// Fast path: when EW() shares a bit with alv.T, the cache is read without a lock. An
			// alz exception hands the work to RefreshCatalogs, and a null result falls through to
			// the locked reads below.
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.Ej();
				}
				catch (alz)
				{
					array = this.RefreshCatalogs();
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved catalog from MetaCache Success: {0} results", (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			// Second read under the catalog lock. An alz is ignored here because the ROOT step
			// below repeats the read and records that failure.
			object lockObject = metaCache.OY("CATALOG", null, null, null);
			lock (lockObject)
			{
				try
				{
					array = metaCache.Ej();
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				this.context.PX(WPX.u("Retrieved catalog from MetaCache Success: {0} results", (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			// The cache is read once more under the ROOT lock, so a caller that waited on this
			// lock can return what another caller has just inserted instead of fetching again. An
			// alz here sets flag, and the insert then calls PD with parent ROOT and child CATALOG
			// before storing.
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array = metaCache.Ej();
				}
				catch (alz)
				{
					flag = true;
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved catalog from MetaCache Success: {0} results", (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				// Cache miss: the source result is passed to DD as it comes, even when it is null
				// or empty, and then returned.
				array = this.source.GetCatalogs();
				this.context.PX(WPX.u("Retrieved catalog from LiveServer Success: {0} results", (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("CATALOG", null, null, null))
				{
					if (flag)
					{
						metaCache.PD(null, null, null, "ROOT", "CATALOG");
					}
					metaCache.DD(array);
					this.context.PX(WPX.u("Inserted catalog into MetaCache Success: {0} results", (array == null) ? 0 : array.Length), 2, "META", "Schema");
				}
			}
			return array;
		}

		/// <summary>
		/// Same three-step lookup as GetCatalogs, keyed by catalog. A null catalog is logged as
		/// &lt;NULL&gt; and passed unchanged to both the cache and the source.
		/// </summary>
		public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog)
		{
			if (!this.cacheSettings.P)
			{
				return this.source.GetSchemas(catalog);
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.SchemaInfo[] array = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.Dv(catalog);
				}
				catch (alz)
				{
					array = this.RefreshSchemas(catalog);
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved schema from MetaCache: [{0}] Success: {1} results", (catalog == null) ? "<NULL>" : catalog, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			object lockObject = metaCache.OY("SCHEMA", catalog, null, null);
			lock (lockObject)
			{
				try
				{
					array = metaCache.Dv(catalog);
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				this.context.PX(WPX.u("Retrieved schema from MetaCache: [{0}] Success: {1} results", (catalog == null) ? "<NULL>" : catalog, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array = metaCache.Dv(catalog);
				}
				catch (alz)
				{
					flag = true;
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved schema from MetaCache: [{0}] Success: {1} results", (catalog == null) ? "<NULL>" : catalog, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				array = this.source.GetSchemas(catalog);
				this.context.PX(WPX.u("Retrieved schema from LiveServer: [{0}] Success: {1} results", (catalog == null) ? "<NULL>" : catalog, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("SCHEMA", catalog, null, null))
				{
					if (flag)
					{
						metaCache.PD(catalog, null, null, "CATALOG", "SCHEMA");
					}
					metaCache.jY(catalog, array);
					this.context.PX(WPX.u("Inserted schema into MetaCache: [{0}] Success: {1} results", (catalog == null) ? "<NULL>" : catalog, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				}
			}
			return array;
		}

		/// <summary>
		/// Tables use cacheSettings.Q. The cache key holds at most one table type, so a request for
		/// several types reads the all-types entry and is narrowed afterwards by FilterByTableType.
		/// </summary>
		public override EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, string table, string[] tableTypes)
		{
			if (!this.cacheSettings.Q)
			{
				return this.source.GetTables(catalog, schema, table, tableTypes);
			}
			// array is the type key used for the cache. It is null when types are given and full
			// metadata covers both Tables and Views. It is the caller's own array when that array
			// holds exactly one type, and null in all other cases. Example without full metadata:
			// {VIEW} keys on VIEW, while {TABLE, VIEW} keys on null.
			string[] array;
			if (tableTypes != null && this.M("Tables") && this.M("Views"))
			{
				array = null;
			}
			else if (tableTypes != null && tableTypes.Length == 1)
			{
				array = tableTypes;
			}
			else
			{
				array = null;
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.TableInfo[] array2 = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array2 = metaCache.Qb(catalog, schema, table, array);
				}
				catch (alz)
				{
					array2 = this.RefreshTables(catalog, schema, table, array);
				}
				if (array2 != null)
				{
					this.context.PX(WPX.u("Retrieved table schema from MetaCache: Table: [{0}] TableType: [{1}] Success: {2} results", (table == null) ? "<NULL>" : table, (array == null) ? "<NULL>" : array[0], (array2 == null) ? 0 : array2.Length), 2, "META", "Schema");
					// array differs from tableTypes only when the caller passed types but the key
					// is null, for example two types or an empty array; the rows are then narrowed
					// to the requested types. A null tableTypes keeps every row.
					if (array != tableTypes)
					{
						array2 = this.FilterByTableType(array2, tableTypes);
					}
					return array2;
				}
			}
			object lockObject = metaCache.OY("TABLE", catalog, schema, table);
			lock (lockObject)
			{
				try
				{
					array2 = metaCache.Qb(catalog, schema, table, array);
				}
				catch (alz)
				{
				}
			}
			if (array2 != null)
			{
				this.context.PX(WPX.u("Retrieved table schema from MetaCache: Table: [{0}] TableType: [{1}] Success: {2} results", (table == null) ? "<NULL>" : table, (array == null) ? "<NULL>" : array[0], (array2 == null) ? 0 : array2.Length), 2, "META", "Schema");
				if (array != tableTypes)
				{
					array2 = this.FilterByTableType(array2, tableTypes);
				}
				return array2;
			}
			// flag3 records that the source was asked for everything, so the result has to be read
			// back from the cache by the caller's keys afterwards.
			bool flag3 = false;
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array2 = metaCache.Qb(catalog, schema, table, array);
				}
				catch (alz)
				{
					flag = true;
				}
				if (array2 != null)
				{
					this.context.PX(WPX.u("Retrieved table schema from MetaCache: Table: [{0}] TableType: [{1}] Success: {2} results", (table == null) ? "<NULL>" : table, (array == null) ? "<NULL>" : array[0], (array2 == null) ? 0 : array2.Length), 2, "META", "Schema");
					if (array != tableTypes)
					{
						array2 = this.FilterByTableType(array2, tableTypes);
					}
					return array2;
				}
				string text = catalog;
				string text2 = schema;
				string text3 = null;
				// The source gets the table name only when SupportsMetadataTableExactFilter is on
				// or a PseudoTableProvider is configured. Otherwise it lists every table in the
				// catalog and schema, and that list is cached under a null table key.
				bool configAsBoolean = JRt.v.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMetadataTableExactFilter, false);
				bool flag2 = JRt.v.GetConfigAsObject(EvdeFen.Sql.DbOptions.PseudoTableProvider) != null;
				if (configAsBoolean || flag2)
				{
					text3 = table;
				}
				// When full metadata covers the requested kinds, catalog, schema and table are all
				// dropped, and the whole database is fetched and cached in one call.
				if (this.ShouldFetchAllTables(tableTypes))
				{
					text = null;
					text2 = null;
					text3 = null;
					flag3 = true;
				}
				array2 = this.source.GetTables(text, text2, text3, array);
				lock (metaCache.OG("TABLE", catalog, schema, table))
				{
					this.context.PX(WPX.u("Retrieved table schema from LiveServer: Table: [{0}] TableType: [{1}] Success: {2} results", (table == null) ? "<NULL>" : table, (array == null) ? "<NULL>" : array[0], (array2 == null) ? 0 : array2.Length), 2, "META", "Schema");
					if (flag)
					{
						metaCache.PD(text, text2, text3, "SCHEMA", "TABLE");
					}
					// PD and PE receive the fetch keys, which may be wider than the caller's,
					// while the lock above is taken with the caller's names.
					metaCache.PE(text, text2, text3, array, array2);
					this.context.PX(WPX.u("Inserted table schema into MetaCache: Table: [{0}] TableType: [{1}] Success: {2} results", (table == null) ? "<NULL>" : table, (array == null) ? "<NULL>" : array[0], (array2 == null) ? 0 : array2.Length), 2, "META", "Schema");
				}
			}
			// After a full-metadata fetch, the array holds every table. It is re-read from the
			// cache by the caller's keys.
			if (flag3)
			{
				array2 = metaCache.Qb(catalog, schema, table, array);
			}
			if (array != tableTypes)
			{
				array2 = this.FilterByTableType(array2, tableTypes);
			}
			return array2;
		}

		/// <summary>
		/// Columns use cacheSettings.Y. A cached list holds every column of a table, so on each
		/// return path a given column name is applied afterwards with FilterByColumnName.
		/// </summary>
		public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table, string column)
		{
			if (!this.cacheSettings.Y)
			{
				return this.source.GetColumns(catalog, schema, table, column);
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.ColumnInfo[] array = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.YG(catalog, schema, table);
				}
				catch (alz)
				{
					array = this.RefreshColumns(catalog, schema, table, column);
				}
				if (array != null)
				{
					if (!WnC.mU(column))
					{
						array = this.FilterByColumnName(array, column);
					}
					this.context.PX(WPX.u("Retrieved column schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			object lockObject = metaCache.OY("COLUMNS", catalog, schema, table);
			// flag is true when full metadata includes Columns. The source is then asked for every
			// column in the database, and the caller's table is read back from the cache at the
			// end.
			bool flag = this.M("Columns");
			lock (lockObject)
			{
				try
				{
					array = metaCache.YG(catalog, schema, table);
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				if (!WnC.mU(column))
				{
					array = this.FilterByColumnName(array, column);
				}
				this.context.PX(WPX.u("Retrieved column schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag2 = false;
				try
				{
					array = metaCache.YG(catalog, schema, table);
				}
				catch (alz)
				{
					flag2 = true;
				}
				if (array != null)
				{
					if (!WnC.mU(column))
					{
						array = this.FilterByColumnName(array, column);
					}
					this.context.PX(WPX.u("Retrieved column schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				string text = catalog;
				string text2 = schema;
				string text3 = table;
				if (flag)
				{
					text = null;
					text2 = null;
					text3 = null;
				}
				array = this.source.GetColumns(text, text2, text3, column);
				// Without full metadata, a source result filtered by column is returned without
				// being cached, so a one-column list is never stored as a table's whole column
				// set.
				if (!flag && !WnC.mU(column))
				{
					return array;
				}
				this.context.PX(WPX.u("Retrieved column schema from LiveServer: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("COLUMNS", catalog, schema, table))
				{
					if (flag2)
					{
						metaCache.PD(text, text2, text3, "TABLE", "COLUMNS");
					}
					// The list is stored under the fetch keys, which are all null after a full
					// fetch.
					metaCache.OP(text, text2, text3, array);
					this.context.PX(WPX.u("Inserted column schema into MetaCache: [{0}] Success: {1} results", (text == null) ? "<NULL>" : text, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				}
			}
			// After a full fetch the array holds every column of every table, so the caller's
			// table is read back from the cache and narrowed to the column if one was named.
			if (flag)
			{
				array = metaCache.YG(catalog, schema, table);
				if (!WnC.mU(column))
				{
					array = this.FilterByColumnName(array, column);
				}
			}
			return array;
		}

		/// <summary>
		/// Indexes use cacheSettings.G and the same three-step lookup, keyed by catalog, schema and
		/// table. No filter is applied to the result afterwards.
		/// </summary>
		public override EvdeFen.Sql.IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			if (!this.cacheSettings.G)
			{
				return this.source.GetIndexes(catalog, schema, table);
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.IndexInfo[] array = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.YI(catalog, schema, table);
				}
				catch (alz)
				{
					array = this.RefreshIndexes(catalog, schema, table);
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved indexes schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			object lockObject = metaCache.OY("INDEXES", catalog, schema, table);
			lock (lockObject)
			{
				try
				{
					array = metaCache.YI(catalog, schema, table);
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				this.context.PX(WPX.u("Retrieved indexes schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array = metaCache.YI(catalog, schema, table);
				}
				catch (alz)
				{
					flag = true;
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved indexes schema from MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				array = this.source.GetIndexes(catalog, schema, table);
				this.context.PX(WPX.u("Retrieved indexes schema from LiveServer: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("INDEXES", catalog, schema, table))
				{
					if (flag)
					{
						metaCache.PD(catalog, schema, table, "TABLE", "INDEXES");
					}
					metaCache.OO(catalog, schema, table, array);
					this.context.PX(WPX.u("Inserted indexes schema into MetaCache: [{0}] Success: {1} results", (table == null) ? "<NULL>" : table, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				}
			}
			return array;
		}

		/// <summary>
		/// Procedures use cacheSettings.X and are keyed by catalog, schema and procedure name.
		/// After an alz, PD gets parent SCHEMA and child PROCEDURE.
		/// </summary>
		public override EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			if (!this.cacheSettings.X)
			{
				return this.source.GetProcedures(catalog, schema, procedure);
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.SpInfo[] array = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.YY(catalog, schema, procedure);
				}
				catch (alz)
				{
					array = this.RefreshProcedures(catalog, schema, procedure);
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved procedure schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			object lockObject = metaCache.OY("PROCEDURE", catalog, schema, procedure);
			lock (lockObject)
			{
				try
				{
					array = metaCache.YY(catalog, schema, procedure);
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				this.context.PX(WPX.u("Retrieved procedure schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array = metaCache.YY(catalog, schema, procedure);
				}
				catch (alz)
				{
					flag = true;
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved procedure schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				array = this.source.GetProcedures(catalog, schema, procedure);
				this.context.PX(WPX.u("Retrieved procedure schema from LiveServer: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("PROCEDURE", catalog, schema, procedure))
				{
					if (flag)
					{
						metaCache.PD(catalog, schema, procedure, "SCHEMA", "PROCEDURE");
					}
					metaCache.Om(catalog, schema, procedure, array);
					this.context.PX(WPX.u("Inserted procedure schema into MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				}
			}
			return array;
		}

		/// <summary>
		/// Parameters use cacheSettings.C and the same lookup, keyed by the procedure. The insert
		/// is logged at level 1, while the other messages use level 2.
		/// </summary>
		public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			if (!this.cacheSettings.C)
			{
				return this.source.GetProcedureParameters(catalog, schema, procedure);
			}
			Wzl metaCache = this.cache;
			EvdeFen.Sql.SpParameterInfo[] array = null;
			if (alU.HasCacheFlag(metaCache, alv.T))
			{
				try
				{
					array = metaCache.YC(catalog, schema, procedure);
				}
				catch (alz)
				{
					array = this.RefreshProcedureParameters(catalog, schema, procedure);
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved procedure parameters schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
			}
			object lockObject = metaCache.OY("PARAMETERS", catalog, schema, procedure);
			lock (lockObject)
			{
				try
				{
					array = metaCache.YC(catalog, schema, procedure);
				}
				catch (alz)
				{
				}
			}
			if (array != null)
			{
				this.context.PX(WPX.u("Retrieved procedure parameters schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				return array;
			}
			lockObject = metaCache.OY("ROOT", null, null, null);
			lock (lockObject)
			{
				bool flag = false;
				try
				{
					array = metaCache.YC(catalog, schema, procedure);
				}
				catch (alz)
				{
					flag = true;
				}
				if (array != null)
				{
					this.context.PX(WPX.u("Retrieved procedure parameters schema from MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
					return array;
				}
				array = this.source.GetProcedureParameters(catalog, schema, procedure);
				this.context.PX(WPX.u("Retrieved procedure parameters schema from LiveServer: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 2, "META", "Schema");
				lock (metaCache.OG("PARAMETERS", catalog, schema, procedure))
				{
					if (flag)
					{
						metaCache.PD(catalog, schema, procedure, "PROCEDURE", "PARAMETERS");
					}
					metaCache.OQ(catalog, schema, procedure, array);
					this.context.PX(WPX.u("Inserted procedure parameters schema into MetaCache: [{0}] Success: {1} results", (procedure == null) ? "<NULL>" : procedure, (array == null) ? 0 : array.Length), 1, "META", "Schema");
				}
			}
			return array;
		}

		/// <summary>
		/// Must run before any cached Get call. A null source fails at once with IDH. Any failure
		/// while resolving the extension, building the cache with WzI.i or calling EG is logged at
		/// level 1 when a logger exists, then rethrown wrapped in a plain Exception that carries
		/// the text from WnC.vp.
		/// </summary>
		public override void Connect()
		{
			if (this.source == null)
			{
				throw new IDH("MetadataCacheContext", "There is no source DataContext!");
			}
			try
			{
				// The cast throws if Ck returns an object of another type, and that exception
				// lands in the catch below. A null result leaves K on its TABLE fallback.
				this.tableTypeExtension = (EvdeFen.Sql.ITableTypeExtension)this.context.Ck(typeof(EvdeFen.Sql.ITableTypeExtension));
				this.cache = new WzI().i(this.context);
				this.cache.EG();
			}
			catch (Exception ex)
			{
				ILogger logger = this.context.GetLogger();
				if (logger != null)
				{
					logger.Log(1, "MetadataCacheContext", WnC.vp(ex));
				}
				throw new Exception(WnC.vp(ex), ex);
			}
		}

		/// <summary>
		/// Calls EC on the cache only when Connect has created it; before Connect this does
		/// nothing.
		/// </summary>
		public override void Close()
		{
			if (this.cache != null)
			{
				this.cache.EC();
			}
		}

		/// <summary>
		/// Builds the switches that the Get methods read: m and P from the Schemas setting, Q and O
		/// from Tables, and one switch each for columns, procedures, parameters and indexes.
		/// Catalogs are never queried separately, so catalog caching follows the Schemas setting.
		/// </summary>
		public static aIR q(WvG context)
		{
			aIR settings = new aIR();
			bool schemasEnabled = alU.IsCacheEnabled(alK.Schemas, context);
			settings.P = schemasEnabled;
			settings.m = schemasEnabled;
			bool tablesEnabled = alU.IsCacheEnabled(alK.Tables, context);
			settings.Q = tablesEnabled;
			settings.O = tablesEnabled;
			settings.Y = alU.IsCacheEnabled(alK.TableColumns, context);
			settings.X = alU.IsCacheEnabled(alK.Procedures, context);
			settings.C = alU.IsCacheEnabled(alK.ProcedureParameters, context);
			settings.G = alU.IsCacheEnabled(alK.Indexes, context);
			return settings;
		}

		/// <summary>
		/// Exposes the cache, which is null until Connect has run.
		/// </summary>
		internal Wzl J()
		{
			return this.cache;
		}

		/// <summary>
		/// For catalogs and schemas, tables and indexes, the singular connection property wins over
		/// the plural one, and both fall back to the DbOption read through Oh with true as default.
		/// Example: cachemetadatatable=false together with cachemetadatatables=true gives false.
		/// Any exception from WnC.Ef falls back to the option value, and a kind without a case
		/// gives false.
		/// </summary>
		private static bool IsCacheEnabled(alK kind, WvG context)
		{
			switch (kind)
			{
				case alK.Catalogs:
				case alK.Schemas:
				{
					string text = context.GetConnectionProperty("cachemetadataschema");
					string text2 = context.GetConnectionProperty("cachemetadataschemas");
					bool flag = context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataSchemas, true);
					bool result;
					try
					{
						if (!WnC.mU(text))
						{
							result = WnC.Ef(text, flag);
						}
						else if (!WnC.mU(text2))
						{
							result = WnC.Ef(text2, flag);
						}
						else
						{
							result = flag;
						}
					}
					catch (Exception)
					{
						result = flag;
					}
					return result;
				}
				case alK.Tables:
				{
					string text3 = context.GetConnectionProperty("cachemetadatatable");
					string text4 = context.GetConnectionProperty("cachemetadatatables");
					bool flag2 = context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataTables, true);
					bool result2;
					try
					{
						if (!WnC.mU(text3))
						{
							result2 = WnC.Ef(text3, flag2);
						}
						else if (!WnC.mU(text4))
						{
							result2 = WnC.Ef(text4, flag2);
						}
						else
						{
							result2 = flag2;
						}
					}
					catch (Exception)
					{
						result2 = flag2;
					}
					return result2;
				}
				// Columns, procedures and parameters each have a single property, read through OC
				// with the DbOption value as the default.
				case alK.TableColumns:
					return context.OC("cachemetadatatablecolumns", context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataTableColumns, true));
				case alK.Procedures:
					return context.OC("cachemetadataprocedures", context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataProcedures, true));
				case alK.ProcedureParameters:
					return context.OC("cachemetadataprocedureparameters", context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataProcedureParameters, true));
				case alK.Indexes:
				{
					string text5 = context.GetConnectionProperty("cachemetadataindex");
					string text6 = context.GetConnectionProperty("cachemetadataindexes");
					bool flag3 = context.Oh(EvdeFen.Sql.DbOptions.CacheMetadataIndex, true);
					bool result3;
					try
					{
						if (!WnC.mU(text5))
						{
							result3 = WnC.Ef(text5, flag3);
						}
						else if (!WnC.mU(text6))
						{
							result3 = WnC.Ef(text6, flag3);
						}
						else
						{
							result3 = flag3;
						}
					}
					catch (Exception)
					{
						result3 = flag3;
					}
					return result3;
				}
				default:
					return false;
			}
		}

		/// <summary>
		/// True when EW() and flag share at least one set bit.
		/// </summary>
		private static bool HasCacheFlag(Wzl metaCache, long flag)
		{
			return (metaCache.EW() & flag) != 0L;
		}

		/// <summary>
		/// Called by the fast path after an alz. It re-reads under the catalog lock and returns a
		/// non-null hit; a null hit returns null, so GetCatalogs goes on with its locked reads. A
		/// second alz fetches from the source under the ROOT lock and always calls PD before DD,
		/// since reaching the catch means the cache read failed.
		/// </summary>
		private EvdeFen.Sql.CatalogInfo[] RefreshCatalogs()
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("CATALOG", null, null, null);
				lock (lockObject)
				{
					EvdeFen.Sql.CatalogInfo[] array = metaCache.Ej();
					if (array != null)
					{
						return array;
					}
				}
			}
			catch (alz)
			{
				object rootLock = metaCache.OY("ROOT", null, null, null);
				lock (rootLock)
				{
					EvdeFen.Sql.CatalogInfo[] array2 = this.source.GetCatalogs();
					lock (metaCache.OG("CATALOG", null, null, null))
					{
						metaCache.PD(null, null, null, "ROOT", "CATALOG");
						metaCache.DD(array2);
					}
					return array2;
				}
			}
			return null;
		}

		/// <summary>
		/// Same pattern as RefreshCatalogs, keyed by catalog, with PD given parent CATALOG and
		/// child SCHEMA.
		/// </summary>
		private EvdeFen.Sql.SchemaInfo[] RefreshSchemas(string catalog)
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("SCHEMA", catalog, null, null);
				lock (lockObject)
				{
					EvdeFen.Sql.SchemaInfo[] array = metaCache.Dv(catalog);
					if (array != null)
					{
						return array;
					}
				}
			}
			catch (alz)
			{
				object rootLock = metaCache.OY("ROOT", null, null, null);
				lock (rootLock)
				{
					EvdeFen.Sql.SchemaInfo[] array2 = this.source.GetSchemas(catalog);
					lock (metaCache.OG("SCHEMA", null, null, null))
					{
						metaCache.PD(catalog, null, null, "CATALOG", "SCHEMA");
						metaCache.jY(catalog, array2);
					}
					return array2;
				}
			}
			return null;
		}

		/// <summary>
		/// Cache hits are narrowed by column as in GetColumns. After an alz, full Columns metadata
		/// widens the fetch to the whole database. The result is stored only when it is a full or
		/// unfiltered list; a single-table result filtered by column is narrowed and returned
		/// without being stored.
		/// </summary>
		private EvdeFen.Sql.ColumnInfo[] RefreshColumns(string catalog, string schema, string table, string column)
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("COLUMNS", catalog, schema, table);
				lock (lockObject)
				{
					EvdeFen.Sql.ColumnInfo[] array = metaCache.YG(catalog, schema, table);
					if (array != null)
					{
						if (!WnC.mU(column))
						{
							array = this.FilterByColumnName(array, column);
						}
						return array;
					}
				}
			}
			catch (alz)
			{
				bool flag = this.M("Columns");
				if (flag)
				{
					catalog = null;
					schema = null;
					table = null;
				}
				object rootLock = metaCache.OY("ROOT", null, null, null);
				lock (rootLock)
				{
					EvdeFen.Sql.ColumnInfo[] array2 = this.source.GetColumns(catalog, schema, table, column);
					if (flag || WnC.mU(column))
					{
						lock (metaCache.OG("TABLE", null, null, null))
						{
							metaCache.PD(catalog, schema, table, "TABLE", "COLUMNS");
							metaCache.OP(catalog, schema, table, array2);
						}
						if (flag && !WnC.mU(column))
						{
							array2 = this.FilterByColumnName(array2, column);
						}
					}
					else
					{
						array2 = this.FilterByColumnName(array2, column);
					}
					return array2;
				}
			}
			return null;
		}

		private EvdeFen.Sql.IndexInfo[] RefreshIndexes(string catalog, string schema, string table)
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("INDEXES", catalog, schema, table);
				lock (lockObject)
				{
					EvdeFen.Sql.IndexInfo[] array = metaCache.YI(catalog, schema, table);
					if (array != null)
					{
						return array;
					}
				}
			}
			catch (alz)
			{
				object rootLock = metaCache.OY("ROOT", null, null, null);
				lock (rootLock)
				{
					EvdeFen.Sql.IndexInfo[] array2 = this.source.GetIndexes(catalog, schema, table);
					lock (metaCache.OG("TABLE", null, null, null))
					{
						metaCache.PD(catalog, schema, table, "TABLE", "INDEXES");
						metaCache.OO(catalog, schema, table, array2);
					}
					return array2;
				}
			}
			return null;
		}

		/// <summary>
		/// Chooses the fetch keys the same way GetTables does, then fetches and stores while
		/// holding both the ROOT lock and the lock from OG. It returns the source result as
		/// fetched, and GetTables applies any type filter afterwards.
		/// </summary>
		private EvdeFen.Sql.TableInfo[] RefreshTables(string catalog, string schema, string table, string[] tableTypes)
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("TABLE", catalog, schema, table);
				lock (lockObject)
				{
					EvdeFen.Sql.TableInfo[] array = metaCache.Qb(catalog, schema, table, tableTypes);
					if (array != null)
					{
						return array;
					}
				}
			}
			catch (alz)
			{
				string text = catalog;
				string text2 = schema;
				string text3 = null;
				bool configAsBoolean = JRt.v.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMetadataTableExactFilter, false);
				bool flag = JRt.v.GetConfigAsObject(EvdeFen.Sql.DbOptions.PseudoTableProvider) != null;
				if (configAsBoolean || flag)
				{
					text3 = table;
				}
				if (this.ShouldFetchAllTables(tableTypes))
				{
					text = null;
					text2 = null;
					text3 = null;
				}
				object rootLock = metaCache.OY("ROOT", null, null, null);
				EvdeFen.Sql.TableInfo[] result;
				lock (rootLock)
				{
					lock (metaCache.OG("TABLE", null, null, null))
					{
						EvdeFen.Sql.TableInfo[] array2 = this.source.GetTables(text, text2, text3, tableTypes);
						metaCache.PD(text, text2, text3, "SCHEMA", "TABLE");
						metaCache.PE(text, text2, text3, tableTypes, array2);
						result = array2;
					}
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// Same pattern as the other refresh helpers, keyed by catalog, schema and procedure.
		/// </summary>
		private EvdeFen.Sql.SpInfo[] RefreshProcedures(string catalog, string schema, string procedure)
		{
			Wzl metaCache = this.cache;
			try
			{
				object lockObject = metaCache.OY("PROCEDURE", catalog, schema, procedure);
				lock (lockObject)
				{
					EvdeFen.Sql.SpInfo[] array = metaCache.YY(catalog, schema, procedure);
					if (array != null)
					{
						return array;
					}
				}
			}
			catch (alz)
			{
				object rootLock = metaCache.OY("ROOT", null, null, null);
				EvdeFen.Sql.SpInfo[] result;
				lock (rootLock)
				{
					EvdeFen.Sql.SpInfo[] array2 = this.source.GetProcedures(catalog, schema, procedure);
					lock (metaCache.OG("PROCEDURE", null, null, null))
					{
						metaCache.PD(catalog, schema, procedure, "SCHEMA", "PROCEDURE");
						metaCache.Om(catalog, schema, procedure, array2);
					}
					result = array2;
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// Unlike the other helpers, this one takes no lock objects. A null hit returns null; an
		/// alz fetches from the source, calls PD, stores the list with OQ and returns it.
		/// </summary>
		private EvdeFen.Sql.SpParameterInfo[] RefreshProcedureParameters(string catalog, string schema, string procedure)
		{
			Wzl metaCache = this.cache;
			EvdeFen.Sql.SpParameterInfo[] array;
			try
			{
				array = metaCache.YC(catalog, schema, procedure);
				if (array != null)
				{
					return array;
				}
			}
			catch (alz)
			{
				EvdeFen.Sql.SpParameterInfo[] procedureParameters = this.source.GetProcedureParameters(catalog, schema, procedure);
				metaCache.PD(catalog, schema, procedure, "PROCEDURE", "PARAMETERS");
				metaCache.OQ(catalog, schema, procedure, procedureParameters);
				array = procedureParameters;
			}
			return array;
		}

		/// <summary>
		/// Keeps, in their original order, the tables whose GetTableType WnC.Ex matches against
		/// tableTypes, collecting them through aQH.
		/// </summary>
		private EvdeFen.Sql.TableInfo[] FilterByTableType(EvdeFen.Sql.TableInfo[] tables, string[] tableTypes)
		{
			aQH aqH = new aQH();
			for (int i = 0; i < tables.Length; i++)
			{
				EvdeFen.Sql.TableInfo tableInfo = tables[i];
				if (WnC.Ex(tableTypes, tableInfo.GetTableType()))
				{
					aqH.p(tableInfo);
				}
			}
			return aqH.J();
		}

		/// <summary>
		/// Keeps, in their original order, the columns whose name WnC.Ep matches the given column.
		/// </summary>
		private EvdeFen.Sql.ColumnInfo[] FilterByColumnName(EvdeFen.Sql.ColumnInfo[] columns, string column)
		{
			WmB wmB = new WmB();
			for (int i = 0; i < columns.Length; i++)
			{
				EvdeFen.Sql.ColumnInfo columnInfo = columns[i];
				if (WnC.Ep(column, columnInfo.GetColumnName()))
				{
					wmB.p(columnInfo);
				}
			}
			return wmB.q();
		}

		/// <summary>
		/// Decides whether a table fetch drops its filters and loads everything. Tables and Views
		/// together in full metadata give true. With Tables alone every requested type must
		/// classify as T, and with Views alone every type as V. Null types give true, and an empty
		/// array also returns true. Example with only Tables and no extension: {TABLE} gives true,
		/// while {TABLE, VIEW} gives false because K maps VIEW to V.
		/// </summary>
		private bool ShouldFetchAllTables(string[] tableTypes)
		{
			bool flag = this.M("Tables");
			bool flag2 = this.M("Views");
			if (flag && flag2)
			{
				return true;
			}
			if (flag)
			{
				if (tableTypes == null)
				{
					return true;
				}
				for (int i = 0; i < tableTypes.Length; i++)
				{
					if (!WnC.Ep("T", this.K(tableTypes[i])))
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				if (flag2)
				{
					if (tableTypes == null)
					{
						return true;
					}
					for (int i = 0; i < tableTypes.Length; i++)
					{
						if (!WnC.Ep("V", this.K(tableTypes[i])))
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}
		}
	}
}
