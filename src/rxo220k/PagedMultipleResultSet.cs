/*
 * Presents pages of rows from a WzX source as a sequence of result sets. Rows with an "@isschema"
 * value describe columns and the others are data, and position walks the current page. Each result
 * set is one run of schema rows followed by data rows. Initialize must be called first; NextResult
 * moves to the next run, and Next reads rows, pulling further pages once a page is used up.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class PagedMultipleResultSet : aKU, EvdeFen.Sql.IMultipleResultSet
	{
		private WzX pageSource;

		/// <summary>
		/// Rows of the page being read; set to null once AdvancePage finds no more pages.
		/// </summary>
		private JIa<IDt> currentPage;

		private EvdeFen.Sql.SQLQuery query;

		/// <summary>
		/// Column metadata of the current run, kept for later pages that continue it without schema
		/// rows.
		/// </summary>
		private WmB metadata;

		private EvdeFen.Sql.SqlTable table;

		/// <summary>
		/// Index of the next unread row in currentPage; it stays -1 until the first page is loaded.
		/// </summary>
		private int position = -1;

		public PagedMultipleResultSet(WvG connection, WzX pageSource, EvdeFen.Sql.SQLQuery query) : base(connection, null)
		{
			this.pageSource = pageSource;
			this.query = query;
		}

		public void Initialize()
		{
			this.AdvancePage();
			// The table must be set before CreateInnerResultSet, which passes it to the builder.
			this.table = PagedMultipleResultSet.GetTargetTable(this.query);
			this._innerRS = this.CreateInnerResultSet();
			if (this._innerRS != null)
			{
				base.o = this._innerRS.GetMetadata();
			}
		}

		/// <summary>
		/// Closes the current inner set, then builds the next one from the rest of the page, or
		/// from a new page once this one is used up. Returns false when the source has no more
		/// pages.
		/// </summary>
		public bool NextResult()
		{
			if (this._innerRS != null)
			{
				this._innerRS.Close();
				this._innerRS = null;
				base.o = null;
			}
			this.AdvancePage();
			if (this.currentPage == null)
			{
				return false;
			}
			this._innerRS = this.CreateInnerResultSet();
			base.o = this._innerRS.GetMetadata();
			return true;
		}

		public bool IsSPResult()
		{
			if (this._innerRS != null && this._innerRS is EvdeFen.Sql.ISPResultSet)
			{
				return true;
			}
			return false;
		}

		public override bool Previous()
		{
			return base.Previous();
		}

		public override bool Next()
		{
			// The inner set is null before Initialize and after the source runs out in a previous
			// call.
			if (this._innerRS == null)
			{
				return false;
			}
			if (this._innerRS.Next())
			{
				return true;
			}
			// Rows still left on the current page start the next result set, which is left for
			// NextResult.
			if (this.currentPage != null && this.position < this.currentPage.XD())
			{
				return false;
			}
			// Reaching here means the page is used up, and empty pages are skipped. A page that
			// opens with a schema row returns false with no inner set, so that NextResult builds
			// the next set from its schema.
			while (true)
			{
				if (!this.pageSource.Eb())
				{
					if (this._innerRS != null)
					{
						this._innerRS.Close();
						this._innerRS = null;
					}
					return false;
				}
				JIa<IDt> page = this.pageSource.Tm();
				if (page.XD() > 0)
				{
					this.SetPage(page);
					if (page.XG(0).nk("@isschema") != null)
					{
						return false;
					}
					// A page that opens with data rows continues the current result set with the
					// metadata and table of the last schema.
					this._innerRS = new aKt(this.s, null).w(this.metadata, this.ReadDataRows(), this.table);
					if (this._innerRS.Next())
					{
						return true;
					}
				}
			}
		}

		public override bool Absolute(int row)
		{
			return base.Absolute(row);
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// The first call takes a page without asking Eb. Later calls move on only when position
		/// has passed the end of the page, and set currentPage to null when Eb returns false.
		/// </summary>
		private void AdvancePage()
		{
			if (this.currentPage == null)
			{
				this.currentPage = this.pageSource.Tm();
				this.position = 0;
				return;
			}
			if (this.position >= this.currentPage.XD())
			{
				if (!this.pageSource.Eb())
				{
					this.currentPage = null;
					return;
				}
				this.currentPage = this.pageSource.Tm();
				this.position = 0;
			}
		}

		/// <summary>
		/// Reads the leading schema rows and then the data rows from position. Without schema rows,
		/// the metadata comes from the source's TQ; if its M() is true, the rows go as they are
		/// into an aKz. Otherwise columns are built from the schema rows and the table name, and
		/// that metadata is kept for later pages.
		/// </summary>
		private EvdeFen.Sql.IResultSet CreateInnerResultSet()
		{
			JIa<IDt> schemaRows = this.ReadSchemaRows();
			JIa<IDt> dataRows = this.ReadDataRows();
			aKt builder = new aKt(this.s, null);
			if (schemaRows == null)
			{
				this.metadata = this.pageSource.TQ();
				if (this.metadata.M())
				{
					aKz rowsResult = new aKz(this.s, null, dataRows);
					rowsResult.J(-1);
					return rowsResult;
				}
				return builder.w(this.metadata, dataRows, this.table);
			}
			EvdeFen.Sql.ColumnInfo[] columns = alP.q((EvdeFen.Sql.IDataConnection)this.s, this.table.GetName(), schemaRows);
			this.metadata = new WmB(columns);
			return builder.l(this.query.GetQuery(), this.metadata, dataRows, this.table);
		}

		/// <summary>
		/// Any error while closing the old inner set is swallowed, and the reference is cleared
		/// either way.
		/// </summary>
		private void SetPage(JIa<IDt> page)
		{
			this.currentPage = page;
			this.position = 0;
			if (this._innerRS != null)
			{
				try
				{
					this._innerRS.Close();
				}
				catch (System.Exception)
				{
				}
				finally
				{
					this._innerRS = null;
				}
			}
		}

		private JIa<IDt> ReadSchemaRows()
		{
			JIa<IDt> schemaRows = null;
			while (this.position < this.currentPage.XD())
			{
				IDt row = this.currentPage.XG(this.position);
				if (row.nk("@isschema") == null)
				{
					break;
				}
				if (schemaRows == null)
				{
					schemaRows = new JIa<IDt>();
				}
				if (row.nk("@start") != null && schemaRows.XD() > 0)
				{
					break;
				}
				schemaRows.Add(row);
				this.position++;
			}
			return schemaRows;
		}

		/// <summary>
		/// Collects rows up to the next schema row or the end of the page; the list may be empty.
		/// </summary>
		private JIa<IDt> ReadDataRows()
		{
			JIa<IDt> dataRows = new JIa<IDt>();
			while (this.position < this.currentPage.XD())
			{
				IDt row = this.currentPage.XG(this.position);
				if (row.nk("@isschema") != null)
				{
					break;
				}
				dataRows.Add(row);
				this.position++;
			}
			return dataRows;
		}

		/// <summary>
		/// Takes the table from the callable or exec part of the parsed query, otherwise from the
		/// "SpName" setting. Any exception while reading that setting falls back to a table named
		/// "DUMMY".
		/// </summary>
		private static EvdeFen.Sql.SqlTable GetTargetTable(EvdeFen.Sql.SQLQuery sqlQuery)
		{
			EvdeFen.Sql.SqlParser parser = sqlQuery.GetQuery();
			if (parser.GetCallable() != null)
			{
				return parser.GetCallable().GetTable();
			}
			if (parser.GetExec() != null)
			{
				return parser.GetExec().GetTable();
			}
			try
			{
				return (EvdeFen.Sql.SqlTable)sqlQuery.GetSettings().q("SpName");
			}
			catch (System.Exception)
			{
			}
			return new EvdeFen.Sql.SqlTable("DUMMY");
		}
	}
}
