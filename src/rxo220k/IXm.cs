/*
 * Carries out UpdateRow, AppendRow and DeleteRow against a worksheet. FI requires an "operation"
 * value, runs Initialize and refuses a downloaded cloud copy, then takes one of two paths. For a
 * statement that Wfy.EE accepts, RemoteInsertRowAfterSelect fetches rows through the connection's
 * Wfz object and sends their values. Otherwise, InsertRowAfterSelect builds cell#, dataType# and
 * value# entries from the statement itself. Both submit with this object as the receiver, so every
 * response lands in Tlist, which they then read to report affected rows, the new RowId or per-row
 * result information.
 */
using System.Reflection;
using System;
using EvdeFen.Sql;



namespace rxo220k
{
	/// <summary>
    /// This class handle information modification related to worksheet
    /// </summary>
	internal class IXm : IXQ, IXl, IDy
    {

        /// <summary>
        /// Set from the request's "operation" entry at the start of FI and passed on to choose
        /// between UpdateRow, AppendRow and DeleteRow.
        /// </summary>
        private string operationName = null;

        ///<summary>
        /// client schedule caller
        /// </summary>
        public void FI(IDn data)
        {
			this.operationName = data.nO("operation");

            // A null or zero-length operation throws before Initialize, so no file work is done
            // for it.
            if (this.operationName == null || this.operationName.Length <= 0)
            {
                throw Iym.l("ExecuteOperationException", "The operation to execute was not specified.");
            }
            this.ExecuteSubmitData = data;
			IDt dataSchedule = aCz.i();
			this.Initialize(dataSchedule);
            
            // Checked after Initialize, since Initialize is where DownloadFile records
            // TemporaryExcelFile.
            if (!WnC.mU((string)IPB.l(this.ExecuteSubmitData, "TemporaryExcelFile")))
            {
                throw Iym.l("ExecuteOperationException", "The [{0}] operation is not supported for cloud sources.", this.operationName);
            }

			// Process for data modification
			if (Query != null && Wfy.EE(Query.GetStatement()))
            {
				this.RemoteInsertRowAfterSelect(ExecuteSubmitData, operationName, dataSchedule);
			}
			else 
			{
			    this.InsertRowAfterSelect(ExecuteSubmitData, operationName, dataSchedule);
			}

            // Refresh the file if specified.
            if (WnC.Ef(dataSchedule.nk("CloseFile"), false))
            {
                // Initialize sets CloseFile to "true" when BufferChanges is off, so this reopen is
                // tied to unbuffered connections. WnC.Ef is given false for a missing value.
                ExecuteSubmitData.XI(new Iyy(), dataSchedule, (IDy)new IXy());
            }
		 }

		public string FY()
        {
            return "";
        }

        /// <summary>
        /// Fetch a response from the Query Operation Module and store it in the list
        /// </summary>
        /// <param name="response">Response</param>
		public void nP(IDt response)
        {
            // Responses accumulate in Tlist for the lifetime of this object. InsertRowAfterSelect
            // reads its first entry for the RowId, and RemoteInsertRowAfterSelect reads the RowId
            // values it returned.
            Tlist.Add(response);
        }
        
        private Jlf Tlist = new Jlf();

        /// <summary>
        /// Input mode when you insert a row
        /// </summary>
        /// <param name="p">Submit data</param>
        private void SetModeOfAppendingRowInEntityFrameworkStyle(IDt p)
        {
            // Only keys matching RowId or "rows@next" under JIt.o are copied; "table",
            // "@x-http-method", "operation" and all other keys are ignored.
            IDt data = ExecuteSubmitData.nj();
            // Retrieve the array of keys
            string[] key = data.nn();
            for (int i = 0; i < key.Length; i++)
            {
                if (JIt.o(key[i], "table")
                    || JIt.o(key[i], "@x-http-method")
                    || JIt.o(key[i], "operation"))
                {
                    continue;
                }
                else if (JIt.o(key[i], ROW_ID_COLUMNNAME))
                {
                    p.CR(ROW_ID_COLUMNNAME, data.nk(key[i]));
                }
                else if (JIt.o(key[i], "rows@next"))
                {
                    p.CR("rows@next", data.nk(key[i]));
                }
            }
        }

        /// <summary>
        /// Turns the statement's column list into schedule entries; isLookupRowId is true only for
        /// AppendRow. Each column is matched by name in the table's column map, and a read-only
        /// match counts as missing. With the UseInternalName option on, the internal column name
        /// replaces the given one.
        /// </summary>
        private void SetModeOfProceccingRowInEntityFrameworkStyle(IDt p, bool isLookupRowId)
        {
			try
            {
            	SqlStatement stmt = Query.GetStatement();
            	
                SqlTable table = stmt.GetTable();
                WmB oMap = Wfy.V(this.Connection, table.GetCatalog(), table.GetSchema(), table.GetName());
                
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols = stmt.GetColumns();
                
                // 指定した対象カラムのみを更新する
                
				bool internalFlag = JRt.v.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.UseInternalName);

				// Use excel header
				bool useHeader = Connection.OC("Header", true);

                int collen = oMap.p();
                
                // Retrieves the last column.
                bool existStatus = false;
                bool lastColumnFlg = false;
                EvdeFen.Sql.ColumnInfo lastCol = oMap.c(collen - 1);

                for (int i = 0; i < cols.Size(); i++)
                {
                    EvdeFen.Sql.SqlColumn o1 = cols.Get(i);
                    string colname = o1.GetColumnName();
                    // These are the defaults for an unmatched column or a null value: value
                    // aUS.Q.ToString() and type 16, both sent as they are.
                    string value = aUS.Q.ToString();

                    int coltype = 16;

                    existStatus = false;
                    for (int j = 0; j < collen; j++)
                    {
                        EvdeFen.Sql.ColumnInfo jg = oMap.c(j);
                        if (WnC.Ep(colname, jg.GetColumnName()))
                        {
                            existStatus = true;

                            if (internalFlag)
                            {
                                colname = jg.GetExtraInfo("internalcolumnname");
                            }

                            if (jg == null || jg.GetIsReadonly())
                            {
                                existStatus = false;
                                break;
                            }
                            coltype = jg.GetDataType();
                            break;
                        }
                    }

                    // If there are updating columns and that to specify the value
                    if (!o1.IsValueNull())
                    {
                        value = o1.EvaluateValue().GetValueAsString(null);
                    }

                    // The table's last column is noted whether it is named directly or by its
                    // internal name.
                    if (WnC.Ep(colname, lastCol.GetColumnName()) || WnC.Ep(colname, lastCol.GetExtraInfo("internalcolumnname")))
                    {
                        lastColumnFlg = true;
                    }

                    // Output only to specific columns
                    if (isLookupRowId && WnC.Ep(ROW_ID_COLUMNNAME, colname) && value != null)
                    {
                        // In append mode, a non-null RowId value goes to the RowId key instead of
                        // becoming a cell.
                        p.CR(ROW_ID_COLUMNNAME, value);
                    }
                    else if ( existStatus || (isLookupRowId && !useHeader))
                    {
                        // Cells are written for matched writable columns and, in append mode with
                        // Header off, for unmatched ones too, as cell#, dataType# and value#
                        // triples. For example, UPDATE ... SET Name = 'x' with a writable Name
                        // column yields "Name", its data type and "x".
                        p.CR("cell#", colname);
                        p.CR("dataType#", coltype + "");
                        p.CR("value#", value);
                    }

                }

                // When the last column is not among the specified columns
                if (isLookupRowId && (lastColumnFlg == false))
                {
                    // An append that leaves out the table's last column still gets a cell for it
                    // holding the default value, under its internal name when UseInternalName is
                    // on.
                    string lastColAlias = lastCol.GetColumnName();
                    if (internalFlag)
                    {
                        lastColAlias = lastCol.GetExtraInfo("internalcolumnname");
                    }

                    int lastColtype = lastCol.GetDataType();

                    p.CR("cell#", lastColAlias);
                    p.CR("dataType#", lastColtype + "");
                    p.CR("value#", aUS.Q.ToString());
                }

                
                // A RowId that Wfy.J finds in the criteria is evaluated and written after any
                // RowId set in the loop.
                SqlExpression Expr = Wfy.J(stmt.GetCriteria(), ROW_ID_COLUMNNAME, false);
                if (Expr != null)
                {
                    p.CR(ROW_ID_COLUMNNAME, Expr.Evaluate().GetValueAsString(null));
                }
            }
            catch (Exception e)
            {
                throw new IDH("ExcelException", "The retrieving columns operation failed.", e);
            }

        }

        /// <summary>
        /// Used on the remote path. For each statement column, the first writable table column from
        /// Wfy.r whose name matches under WnC.Ep produces cell#, columnname# and dataType#. cell#
        /// holds the internal name when UseInternalName is on and that name is non-empty, otherwise
        /// the display name. A null column array leaves the schedule unchanged.
        /// </summary>
        private void CreateOutputColumns(IDt dataSchedule, EvdeFen.Sql.SqlParser query)
        {
            try
            {
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> targetCols = query.GetStatement().GetColumns();
				EvdeFen.Sql.ColumnInfo[] cols = Wfy.r(this.Connection, query.GetStatement().GetTableName());


				bool internalFlag = JRt.v.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.UseInternalName);

                if (cols == null)
                {
                    return;
                }

                for (int i = 0; i < targetCols.Size(); i++)
                {
                    EvdeFen.Sql.SqlColumn col = targetCols.Get(i);
                    for (int j = 0; j < cols.Length; j++)
                    {
                        EvdeFen.Sql.ColumnInfo tcol = cols[j];
                        if (WnC.Ep(col.GetColumnName(), tcol.GetColumnName()))
                        {
                            if (tcol.GetIsReadonly())
                            {
                                // continue moves on to the next table column rather than the next
                                // statement column, so a later writable column with the same name
                                // can still match.
                                continue;
                            }

                            string outputCol = null;
                            if (internalFlag)
                            {
                                outputCol = tcol.GetExtraInfo("internalcolumnname");
                            }

                            if (WnC.mU(outputCol))
                            {
                                outputCol = tcol.GetColumnName();
                            }

                            dataSchedule.CR("cell#", outputCol);
                            dataSchedule.CR("columnname#", tcol.GetColumnName());
                            int columnType = tcol.GetDataType();
                            dataSchedule.CR("dataType#", columnType + "");
                            break;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                throw new IDH("ExcelException", "The retrieving columns operation failed.", e);
            }
        }

        /// <summary>
        /// Obtained by calling the Query Operation Module to set the contents of the file to the submit data.
        /// </summary>
        /// <param name="Request">Request</param>
        /// <param name="Dataes">All response data that have been obtained</param>
        private void SettingToSubmitData(IDt Request, IDt[] Dataes)
        {
            if (Dataes != null)
            {
                // Each fetched row i gets its own value key: "value" for the first row, then
                // "value1", "value2" and so on. Each key holds one entry per columnname index,
                // with "" for a missing value. RowId# and RowValueAttr# then tie the row's RowId
                // to that key. For example, two rows with columns Name and Age give "value" at
                // indices 0 and 1 and "value1" at indices 0 and 1.
                int length = Request.nn("columnname");
                for (int i = 0; i < Dataes.Length; i++)
                {
                    string key = "value" + (i == 0 ? "" : "" + i);
                    for (int j = 0; j < length; j++)
                    {
                        string Columnkey = Request.CA("columnname", j);
                        string value = Dataes[i].nk(Columnkey);
                        Request.Xs(key, (value == null ? "" : value), j);
                    }
                    Request.CR("RowId#", Dataes[i].nk(ROW_ID_COLUMNNAME));
                    Request.CR("RowValueAttr#", key);
                }
            }
        }
        
		/// <summary>
		/// On the local path, the request's RowId and "rows@next" are copied first, then the
		/// operation-specific cells are added, and the operation is submitted with this object as
		/// the receiver.
		/// </summary>
		private void InsertRowAfterSelect(IDn data, string p_Operation, IDt dataSchedule) {

            // Updating modes, add mode, delete mode is determined for each extension.
            this.SetModeOfAppendingRowInEntityFrameworkStyle(dataSchedule);

            if (JIt.o(p_Operation, "UpdateRow"))
            {
                this.SetModeOfProceccingRowInEntityFrameworkStyle(dataSchedule, false);
                data.XI(new ISt(), dataSchedule, (IDy)this);
            }
            else if (JIt.o(p_Operation, "AppendRow"))
            {
                // Insert: true 
                this.SetModeOfProceccingRowInEntityFrameworkStyle(dataSchedule, true);
                // useFastInsert, false when unset, chooses Iyz over ISB for appends.
                if (this.Connection.OC("useFastInsert", false))
                {
                    data.XI(new Iyz(), dataSchedule, (IDy)this);
                }
                else
                {
                    data.XI(new ISB(), dataSchedule, (IDy)this);
                }
            }
            else if (JIt.o(p_Operation, "DeleteRow"))
            {
                this.SetModeOfProceccingRowInEntityFrameworkStyle(dataSchedule, false);
                dataSchedule.CR("count", "1");
                data.XI(new IyG(), dataSchedule, (IDy)this);
            }
            else
            {
                // An unknown operation throws after the RowId and rows@next entries have been
                // copied but before anything is submitted.
                throw Iym.l("ExcecuteOperationException", "The operation [{0}] is not supported.", p_Operation);
            }
            // "@affectedrows" is "0" when Tlist.N() is below 1 and "1" otherwise, and ns is then
            // called on the request.
            data.CO("@affectedrows", Tlist.N() < 1 ? "0" : "1");
			data.ns();
            if (Tlist.N() > 0) 
			{
				// When there is any response, the RowId of the first one is written back to the
				// request and ns is called again.
				data.CO(ROW_ID_COLUMNNAME, ((IDt)Tlist.y(0)).nk(ROW_ID_COLUMNNAME));
				data.ns();
			}
        }
        
        /// <summary>
        /// Update, insert, delete operations when you specify the remote table.
        /// </summary>
        /// <param name="p_Operation">operation type</param>
        /// <param name="dataSchedule">submit data</param>
        private void RemoteInsertRowAfterSelect(IDn data, string p_Operation, IDt dataSchedule)
        {

            // Get the ROWID from the remote data source, then execute the statement on the sheet.
            string _ID = Wfy.EC(Query.GetStatement());


			// The statement's ID from Wfy.EC is used to fetch rows through the object returned by
			// Connection.IT(). A failure here becomes IDH "ExecuteOperation" with WnC.vp's text.
			Wfz s = Connection.IT();
			IDt[] c;
            try
            {
				c = s.y(_ID);
            }
            catch (Exception e)
            {
                throw new IDH("ExecuteOperation", WnC.vp(e));
            }

            // With no fetched rows, nothing is submitted and no result information is written.
            if (c != null && c.Length > 0)
            {

                if (JIt.o(p_Operation, "UpdateRow"))
                {

                    this.CreateOutputColumns(dataSchedule, Query);
                    this.SettingToSubmitData(dataSchedule, c);
                    data.XI(new ISt(), dataSchedule, (IDy)this);

                }
                else if (JIt.o(p_Operation, "AppendRow"))
                {
                    this.CreateOutputColumns(dataSchedule, Query);
                    this.SettingToSubmitData(dataSchedule, c);
                    if (this.Connection.OC("useFastInsert", false))
                    {
                        // Fast appends on this path also set "batchInsert" to "true", which the
                        // local path does not do.
                        dataSchedule.CR("batchInsert", "true");
                        data.XI(new Iyz(), dataSchedule, (IDy)this);
                    }
                    else
                    {
                        data.XI(new ISB(), dataSchedule, (IDy)this);
                    }
                }
                else if (JIt.o(p_Operation, "DeleteRow"))
                {

                    dataSchedule.CR("count", "1");
                    // Every fetched row passes its RowId to CR under "RowId#".
                    for (int i = 0; i < c.Length; i++)
                    {
                        dataSchedule.CR("RowId#", c[i].nk(ROW_ID_COLUMNNAME));
                    }

                    data.XI(new IyG(), dataSchedule, (IDy)this);

                }
                else
                {
                    throw Iym.l("ExcecuteOperationException", "The operation [{0}] is not supported.", p_Operation);
                }

                try
                {
					// s.d(null) is called once, after the submit and before any result info is
					// written; its failures are rethrown as IDH with atH.u's text.
					s.d(null);
                }
                catch (Exception e)
                {
					throw new IDH("", atH.u(e));
                }

                // Assigns column positions 0 to 5 to Success, ErrorStatusCode, ErrorMessage,
                // ErrorDescription, RowId and AffectedRows. Each result row below adds its values
                // in this same order, so the two lists must change together.
                Jlz header = new Jlz();
                int num = 0;
                header.M("Success", num++);
                header.M("ErrorStatusCode", num++);
                header.M("ErrorMessage", num++);
                header.M("ErrorDescription", num++);
                header.M(ROW_ID_COLUMNNAME, num++);
                header.M("AffectedRows", num++);

                Jlf mstval = new Jlf();
				// mstval gathers every RowId value from the first response, read by index through
				// nn and CA.
				if (Tlist.N() > 0) {
					IDt firstResp = (IDt)Tlist.y(0);
					int first = firstResp.nn(ROW_ID_COLUMNNAME);
					for (int i = 0; i < first; i++) {
						mstval.Add(firstResp.CA(ROW_ID_COLUMNNAME, i));
					}
				}

                for (int i = 0; i < c.Length; i++)
                {
                    IDt item = c[i];
                    IDt resultInfoData = aCz.i();
                    resultInfoData.nD(true);

                    Jlf mst = new Jlf();
                    string rowid = item.nk(ROW_ID_COLUMNNAME);

                    if (JIt.o(p_Operation, "AppendRow"))
                    {
                        mst.Add("true");
                    }
                    else {
                        // For update and delete, Success is bool.ToString of whether the row's
                        // RowId appears in mstval, so it is "True" or "False"; appends always
                        // report "true".
                        mst.Add(mstval.Contains(rowid).ToString() ?? "");
                    }

                    // The three error fields are left empty and AffectedRows is "1" for every row.
                    mst.Add("");
                    mst.Add("");
                    mst.Add("");
                    mst.Add(rowid);
                    mst.Add("1");

                    resultInfoData.nE(header);
                    resultInfoData.nT(mst);

                    try
                    {
						// Each row's result is handed to s.K under "LastResultInfo", one call per
						// fetched row; failures become IDH with atH.u's text.
						s.K("LastResultInfo", resultInfoData);
                    }
                    catch (Exception e)
                    {
						throw new IDH("", atH.u(e));
                    }
                }

            }

        }

    }
}
