/*
 * Creates a worksheet. FI stores the request, lets Initialize resolve the workbook into the
 * schedule data and refuses a downloaded cloud copy. When the parsed query has no CREATE TABLE
 * statement, it forwards the request's own data to an Iyn operation. Otherwise it builds a new Iyn
 * request from the statement, carrying the file, the checked sheet name, comma-separated column
 * names with a matching list of Excel formats chosen by column type, and "overwrite" set to
 * "true". An Iyy reopen follows unless AutoReopenFile is false.
 */
using System;
using EvdeFen.Sql;

namespace rxo220k
{
	/// <summary>
    /// To handle on the class the file's create worksheet operation
    /// </summary>
	internal class IXf : IXQ, IXl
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
			this.ExecuteSubmitData = data;
			IDt dataSchedule = aCz.i();
			this.Initialize(dataSchedule);

            // The creation process is not supported
            if (!WnC.mU((string)IPB.l(this.ExecuteSubmitData, "TemporaryExcelFile")))
            {
                // The check uses the key DownloadFile writes, so a workbook fetched from a remote
                // URI stops here, after Initialize has already run.
                throw Iym.l("ExecuteOperationException", "The [{0}] operation is not supported for cloud sources.", "Create Sheet");
            }

            if (Query.GetCreateTable() == null)
            {
				this.Create(data);
			} 
			else 
			{
				this.Create(dataSchedule, Query.GetCreateTable());
			}

           
            // This runs even when Create returned early because the sheet already existed under IF
            // NOT EXISTS.
            if (Connection.OC("AutoReopenFile", true)) {
                ((aHU)this.ExecuteSubmitData).XI(new Iyy(), dataSchedule, (IDy)new IXy());
            }
			 
        }
        
        /// <summary>
        /// Blank sheet building
        /// </summary>
        /// <param name="data">SubmitData object</param> 
        private void Create(IDn data)
        {
            ((aHU)data).CY(new Iyn(), data.nj());
        }
        
        /// <summary>
        /// worksheet construction
        /// </summary>
        /// <param name="dataSchedule">SubmitData object</param> 
		private void Create(IDt dataSchedule, EvdeFen.Sql.SqlCreateTableStatement statement)
        {

            IDt data1 = aCz.i();

			// Check the name of the worksheets.
			string tableName = statement.GetTableName();

			if (WnC.mU(tableName))
			{

				throw Iym.l("CreateWorksheetException", "Sheet is invalid: {0}", tableName);

			}

			// Check whether the sheet already exists?

			if (IsExistsTable(Connection, tableName))
            {
				// IF NOT EXISTS turns an existing sheet into a silent no-op; without it, an
				// existing sheet raises CreateWorksheetException.
				if (statement.GetCreateIfNotExists())
                {
					return;
				}
                else
                {
                    if (!statement.GetCreateIfNotExists())
                    {
						throw Iym.l("CreateWorksheetException", "The \"{0}\" sheet already exists.", tableName);
					}
				}
            }

			// Set up data
			data1.CR("file", dataSchedule.nk("file"));
            data1.CR("sheet", tableName);

            JWR columns = new JWR();
            JWR columnsFormat = new JWR();

            foreach (EvdeFen.Sql.SqlColumnDefinition t in statement.GetColumnDefinitions()) {
                
                // A separator is added to both builders together, so the Nth name in "columnnames"
                // always lines up with the Nth format in "columnformats".
                if (columns.w() != 0) {
                    columns.zj(",");
                    columnsFormat.zj(",");
                }

                columns.zj(t.ColumnName);

                columnsFormat.zj(PICKDEFAULTFORMAT(t.DataType));
            }

            data1.CR("columnnames", columns.ToString());
            data1.CR("columnformats", columnsFormat.ToString());
			data1.CR("overwrite", "true");

			((aHU)this.ExecuteSubmitData).CY(new Iyn(), data1);

        }


        // デフォルト型の出力に使用するフォーマットを選択する
		
		/// <summary>
		/// 列の型定義からExcel用のフォーマットを選ぶ
		/// </summary>
		/// <param name="coltype">列の型定義</param>
		/// <returns>Excelの書式文字列</returns>
		private string PICKDEFAULTFORMAT(string coltype)
		{
            // Types are matched with WnC.Ep against fixed names. INTEGER, SMALLINT, BIGINT, BIT,
            // DECIMAL, DOUBLE and FLOAT get "#.######", and TIMESTAMP, DATE and TIME get "m/d/yyyy
            // h:mm". Any other type, such as VARCHAR, falls through to "@".
            if (WnC.Ep(coltype, ("INTEGER")))
            {
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("SMALLINT")))
            {
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("BIGINT")))
            {
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("BIT")))
            {
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("DECIMAL")))
			{
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("DOUBLE")))
			{
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("FLOAT")))
			{
				return "#.######";
			}
            else if (WnC.Ep(coltype, ("TIMESTAMP")))
			{
				return "m/d/yyyy h:mm";
			}
            else if (WnC.Ep(coltype, ("DATE")))
			{
				return "m/d/yyyy h:mm";
            }
            else if (WnC.Ep(coltype, ("TIME")))
            {
                return "m/d/yyyy h:mm";
			}
			else
			{
				return "@";
			}
		}

	}
}
