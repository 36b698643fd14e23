/*
 * Runs a connection test. It builds a protocol argument set from the caller's arguments, adds the
 * operation name and the connection object held by the language service's "_connection" entry, and
 * runs FL on it. It then writes a "success" row if the "file" input is a readable Stream, or if
 * WnC.p accepts either the caller's or the protocol's file value.
 */
using System;
using System.Data.CData.Excel;
using System.IO;
namespace rxo220k {
    using EvdeFen.Sql;
    class IXU : IXQ, IXl {
        public void FI(IDn param) {
            V = param;
            IDt protocol = aCz.K(param.nj());
            protocol.CR("operation", "GetTables");
            IDt connection = ((IDz)param.nI("language.service")).FG("_connection");
            protocol.CR("connectionobject", connection.nk("connectionobject"));
            try {
                FL(protocol);
                if (V.nj("file") is Stream) {
                    if (((Stream)V.nj("file")).CanRead) {
                        param.CO("success", "true");
                        param.ns();
                    }
                    else {
                        throw Iym.l("ExecuteOperationException", "Error loading file: System error: Cannot access a closed file.");
                    }
                }
                else if (WnC.p(V.nO("file")) || WnC.p(protocol.nk("file"))) {
                    param.CO("success", "true");
                    param.ns();
                }
                else {
                    throw Iym.l("ExecuteOperationException",
                      "Excel file does not exist or the driver does not have access to the specified path.");
                }
            }
            catch (Exception ex) {
                // Every failure is rewrapped here, including the two exceptions thrown above, so
                // their text appears inside the "Test connection failed" message.
                throw Iym.l("ExecuteOperationException", "Test connection failed: {0}", atH.u(ex));
            }
        }

        public string FY() {
            return "";
        }
    }
}
