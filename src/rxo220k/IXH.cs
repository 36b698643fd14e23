/*
 * Handles DROP for a worksheet. Initialize fills the schedule data with the resolved workbook, and
 * a downloaded cloud copy is refused. The statement's table name must be non-empty and present
 * among the connection's tables. An Iyf operation is then submitted through CY with the file, the
 * sheet and "overwrite" set to "true". Unless AutoReopenFile is turned off, an Iyy operation
 * follows with an IXy receiver.
 */
using System;

namespace rxo220k
{
	/// <summary>
    /// Class that handles a WorkSheet DROP SQL statement
    /// </summary>
	internal class IXH : IXQ, IXl
    {
        ///<summary>
        /// client schedule caller
        /// </summary>
        public String FY()
        {
            return "";
        }
        
        public void FI(IDn data)
        {
			EvdeFen.Sql.SqlParser query = (EvdeFen.Sql.SqlParser)data.nj("query");
			WEK conn = (WEK)data.nj("connection");
			EvdeFen.Sql.SqlDropStatement parse = query.GetDrop();
            this.ExecuteSubmitData = data;
			IDt dataSchedule = aCz.i();
			this.Initialize(dataSchedule);

            // TemporaryExcelFile is the key DownloadFile writes after fetching a remote workbook
            // during Initialize, so a URI-based workbook is rejected here.
            if (!WnC.mU((string)IPB.l(this.ExecuteSubmitData, "TemporaryExcelFile")))
            {
                throw Iym.l("ExecuteOperationException", "The [{0}] operation is not supported for cloud sources.", "Drop Sheet");
            }

			string tableName = parse.GetTableName();

			if (WnC.mU(tableName))
			{
				throw Iym.l("DropWorksheetException", "Sheet is invalid: {0}", tableName);
			}

			// Check whether the sheet already exists?

            if (!IsExistsTable(conn, tableName))
			{
				throw Iym.l("DropWorksheetException", "The \"{0}\" sheet does not exist", tableName);
            }
			// Save values in the submit data

			IDt data1 = aCz.i();
            // The "file" value is the workbook path Initialize resolved into dataSchedule, which
            // is why Initialize must run before this point.
            data1.CR("file", dataSchedule.nk("file"));
			data1.CR("sheet", tableName);
			data1.CR("overwrite", "true");

			((aHU)data).CY(new Iyf(), data1);

            if (Connection.OC("AutoReopenFile", true)) 
            {
				((aHU)this.ExecuteSubmitData).XI(new Iyy(), dataSchedule, (IDy)new IXy());
			}
        }

    }
}
