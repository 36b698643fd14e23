/*
 * Describes a worksheet's columns by building one record for a RowId key column and one for each
 * sheet column, each giving display name, internal name, data type and key and read-only flags.
 * Names come from a header row or column, then from the headernames input, and finally from the
 * reader's internal names. Depending on typedetectionscheme, types come from column formats, from
 * scanning up to rowScandepth rows, or are all String. Left and NoneVertical headers use the
 * cell-by-cell Qin reader, and other locations use the streaming Qid reader.
 */
using System;

namespace rxo150M
{
    internal class QiP : Qim, Ui
    {
        public string o()
        {
            string a = "<rsb:info desc='Describe the specified Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.' required=true/><input name=sheet desc='The name of the Excel worksheet.' required='true' default='sheet1'/><input name=headerlocation  desc='Location of the column headers, if any.' values = 'TOP,LEFT,BOTTOM,RIGHT,NONE,NONEVERTICAL' default='TOP'/><input name=headernames     desc='Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).'/><input name=recalculate     desc='If true, recalculate the formulas and save the results before returning values.' default='true'/><input name=Ignorecalcerror desc='If ignorecalcerror is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' /><output name=*              desc='Dependent on the content of the sheet and the range specified.'/><output name=meta:row       desc='The index of the row in the excel document.'/></rsb:info>";
            return a;
        }

        public void h(Hm a)
        {
            if (Qim.G(a))
            {
                string sheet = a.us("sheet");
                if (Wo.sE(sheet))
                {
                    throw QiH.Q("GetExceptions", "You must specify a sheet", new object[] { });
                }
                // -1 means types come from column formats through vE; 0 leaves every column
                // String; a positive count scans that many rows. An empty or unrecognized scheme
                // keeps -1, as does rowscan when Wo.A returns its -1 fallback.
                int scanDepth = -1;
                string scheme = a.us("typedetectionscheme");
                if (!Wo.sE(scheme))
                {
                    scheme = scheme.ToLower();
                    if (scheme.Equals("none"))
                    {
                        scanDepth = 0;
                    }
                    else if (scheme.Equals("rowscan"))
                    {
                        scanDepth = Wo.A(a.us("rowScandepth"), -1);
                    }
                    else if (scheme.Equals("columnformat"))
                    {
                        scanDepth = -1;
                    }
                }
                string[] headerNames = new string[0];
                string headerList = a.us("headernames");
                if (!Wo.sE(headerList))
                {
                    headerNames = Wo.LR(headerList, ",");
                }
                Qim.oo headerLocation = J(a);
                QiW reader;
                if (headerLocation == Qim.oo.NoneVertical || headerLocation == Qim.oo.Left)
                {
                    reader = new Qin(a);
                }
                else
                {
                    reader = new Qid(a);
                }
                string[] columnNames = new string[reader.A()];
                Qim.od[] columnTypes = new Qim.od[reader.A()];
                int columnCount = reader.A();
                string[] internalNames = reader.k();
                // Header names are taken only when the first row read sits exactly on the header
                // position, which Y() checks for Top and Left.
                if ((reader.Q() == Qim.oo.Top || reader.Q() == Qim.oo.Left) && reader.vP(true))
                {
                    if (reader.Y())
                    {
                        for (int index = 0; index < columnCount; index++)
                        {
                            columnNames[index] = reader.va(index);
                        }
                    }
                }
                // Explicit headernames override by position, and any name still blank falls back
                // to the internal name, such as a column letter or R1.
                for (int index = 0; index < columnCount; index++)
                {
                    if (index < headerNames.Length)
                    {
                        columnNames[index] = headerNames[index];
                    }
                    if (Wo.sE(columnNames[index]))
                    {
                        columnNames[index] = internalNames[index];
                    }
                    columnTypes[index] = Qim.od.String;
                }
                bool firstRow = true;
                bool[] typed = new bool[columnCount];
                // One vP call comes first, then vE gives each column's type; Qid's vE depends only
                // on the column, while Qin keeps QiW's version, which always returns String.
                if (scanDepth < 0)
                {
                    reader.vP(true);
                    for (int index = 0; index < columnCount; index++)
                    {
                        columnTypes[index] = reader.vE(index);
                    }
                }
                // In a row scan, the first non-empty cell fixes a column's type. A later cell of
                // another type demotes the column to String, and from then on the column is
                // skipped, so Number followed by Date ends as String.
                while (scanDepth > 0 && reader.vP(true))
                {
                    scanDepth--;
                    for (int index = 0; index < columnCount; index++)
                    {
                        if (typed[index] && columnTypes[index] == Qim.od.String)
                        {
                            continue;
                        }
                        if (!Wo.sE(reader.va(index)))
                        {
                            Qim.od cellType = reader.vw(index);
                            if (!typed[index])
                            {
                                columnTypes[index] = cellType;
                                typed[index] = true;
                            }
                            else if (columnTypes[index] != cellType)
                            {
                                columnTypes[index] = Qim.od.String;
                            }
                        }
                    }
                    firstRow = false;
                }
                // reader.va() runs once scanning is done: on Qid it forwards to the sheet reader's
                // J, and on Qin it does nothing.
                reader.va();
                // RowId sits at index 0 of the array handed to k, ahead of the column names, and
                // entries from index 1 are then put back into columnNames.
                string[] allNames = new string[columnNames.Length + 1];
                allNames[0] = "RowId";
                om.x(columnNames, 0, allNames, 1, columnNames.Length);
                allNames = k(allNames);
                om.x(allNames, 1, columnNames, 0, columnNames.Length);
                // The RowId record comes first and is the only one marked as key. The sheet
                // columns report the reader's internal names, not the overridden display names.
                a.uc("ColumnName", "RowId");
                a.uc("InternalColumnName", "RowId");
                a.uc("SystemDataType", "int");
                a.uc("IsKey", "true");
                a.uc("IsReadOnly", "true");
                a.uc("Description", "The auto generated primary key of the table");
                a.vB();
                for (int index = 0; index < columnNames.Length; index++)
                {
                    a.uc("ColumnName", columnNames[index]);
                    a.uc("InternalColumnName", internalNames[index]);
                    a.uc("SystemDataType", p(columnTypes[index]));
                    a.uc("IsKey", "false");
                    a.uc("IsReadOnly", "false");
                    a.uc("Description", "The column is auto generated and mapped to a column in the worksheet");
                    a.vB();
                }
            }
            else
            {
                throw QiH.Q("GetException", "This Excel file version is not supported.", new object[] { });
            }
        }
    }
}
