/*
 * Sends one batch item request through BatchServiceClient and turns each returned row into an
 * output record. ExecuteBatchItemOperation reads the inputs and fills the request in one of two
 * ways. With itemcount it builds several items from the fieldname inputs and each field's own
 * value input; without it, it builds one item keyed by ID from the name/value pairs. It then runs
 * the request with this object as fallback sink, so rows come back through ResultReceiver.jjP to
 * BuildBatchItemResponse. The itemCount field set during execution decides the shape of each
 * response record.
 */
using System;

namespace SharePointConnector {
internal class BatchItemOperation : ICommand, ResultReceiver {
    
    /// <summary>
    /// Stays -1 in single-item mode and is set from the itemcount input otherwise.
    /// BuildBatchItemResponse uses it to choose between the per-item Success/ErrorMessage record
    /// and the single-item record.
    /// </summary>
    private int itemCount = -1;
    
    public void ExecuteBatchItemOperation(ConnectionContext context) {
        BatchServiceClient batchClient = new BatchServiceClient(this);
        String operationName = context.GetOutput().jlu("operationname");
        // The operation name is read from the output row, not the inputs. Move and rename skip the
        // itemid step below and end with a HandleFault call instead of batchClient.J().
        bool isMoveOrRename = AttributeMatcher.EqualsIgnoreCase(operationName, "spsMoveAttachmentOrDocument") || AttributeMatcher.EqualsIgnoreCase(operationName, "spsRenameAttachmentOrDocument");
        ActionHelper.D(context, batchClient);
        if (AttributeMatcher.f()) {
            AttributeMatcher.yD(context, (string[]) null);
            batchClient.e("UsePlatformHTTPClient=true");
        }
        ActionHelper.h("list", context);
        if (!isMoveOrRename) {
            ActionHelper.h("itemid", context);
        }
        try {
            batchClient.h(context.GetInput("list"));
            // ContinueOnError is forwarded as a client option only when the input is non-empty, so
            // an absent input leaves the client's own setting untouched.
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("continueonerror"))) {
                batchClient.e("ContinueOnError=" + context.GetInput("continueonerror"));
            }
        } catch (SoapException soapError) {
            ActionHelper.D(context, batchClient, soapError);
            ActionHelper.T(context, soapError);
        } catch (ConnectorException error) {
            ActionHelper.D(context, batchClient, error);
            throw;
        }
        int nameCount = context.GetCount("name");
        int valueCount = context.GetCount("value");
        // Names and values are paired by position, so a mismatch is rejected before any item is
        // built, even when itemcount mode will not use them.
        if (nameCount != valueCount) {
            throw SharePointErrorMessages.CreateException("SharePoint Exception", "Your parameter names and values must contain the same number of entries.");
        }
        try {
            int i;
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("itemcount"))) {
                // A non-numeric itemcount falls back to -1, so the loop runs zero times and
                // itemCount stays -1; the responses then take the single-item shape.
                this.itemCount = AttributeMatcher.ParseInt(context.GetInput("itemcount"), -1);
                for (i = 0; i < itemCount; i++) {
                    batchClient.y();
                    // Item i gets one field slot per fieldname input. Field j takes its name from
                    // the j-th fieldname and its value from the i-th entry of that field's own
                    // input.
                    batchClient.f(i, context.GetCount("fieldname"));
                    for (int j = 0; j < batchClient.C(i); j++) {
                        batchClient.o(i, j);
                        String fieldName = context.cd("fieldname", j);
                        batchClient.T(i, fieldName);
                        // When an input named attr_ plus the field name exists, its values are
                        // read instead, e.g. field Title reads attr_Title.
                        if (context.GetInput().GetNames("attr_" + fieldName).Length != 0) {
                            fieldName = "attr_" + fieldName;
                        }
                        String fieldValue = context.cd(fieldName, i);
                        fieldValue = !AttributeMatcher.IsNullOrEmpty(fieldValue) ? AttributeMatcher.Dh(fieldValue) : "";
                        // Each field's format comes from the j-th format input and defaults to
                        // String. Only datetime with a non-empty value and boolean change the
                        // value, compared after ToLower.
                        String format = AttributeMatcher.Coalesce(context.cd("format", j), "String");
                        if (!AttributeMatcher.IsNullOrEmpty(format)) {
                            format = format.ToLower();
                            if (format.Equals("datetime") && !AttributeMatcher.IsNullOrEmpty(fieldValue)) {
                                fieldValue = ActionHelper.y(fieldValue);
                            } else if (format.Equals("boolean")) {
                                // Booleans are sent as 1 or 0. An empty or unparseable value uses
                                // the false default, so "true" becomes 1 and "" becomes 0.
                                fieldValue = AttributeMatcher.ToBoolean(fieldValue, false) ? "1" : "0";
                            }
                        }
                        batchClient.SetFieldValue(i, fieldValue);
                    }
                }
            } else {
                batchClient.y();
                // Single-item layout: slot 0 is ID holding itemid, then each name/value pair sits
                // at k+1, so two pairs give 3 slots. Each value passes through ActionHelper.o with
                // the k-th format, defaulting to String.
                i = batchClient.f() - 1;
                batchClient.f(i, valueCount + 1);
                batchClient.o(i, 0);
                batchClient.T(i, "ID");
                batchClient.SetFieldValue(i, context.GetInput("itemid"));
                for (int k = 0; k < valueCount; k++) {
                    string value = ActionHelper.o(context.cd("value", k), AttributeMatcher.Coalesce(context.cd("format", k), "String"));
                    batchClient.o(i, k + 1);
                    batchClient.T(i, context.cd("name", k));
                    batchClient.SetFieldValue(i, value);
                }
            }
            // Registered before the request runs so that returned rows reach
            // BuildBatchItemResponse.
            batchClient.SetFallbackSink(this);
            if (isMoveOrRename) {
                batchClient.e();
                batchClient.HandleFault(new ParseException("500", "SuccessWithError"));
            } else {
                batchClient.J();
            }
        } catch (SoapException soapError) {
            ActionHelper.D(context, batchClient, soapError);
            // Error 909 is passed to ActionHelper.T only in single-item mode; with itemcount set
            // it is only logged through ActionHelper.D.
            if (AttributeMatcher.IsNullOrEmpty(context.GetInput("itemcount")) || soapError.GetErrorCode() != 909) {
                ActionHelper.T(context, soapError);
            }
        } catch (ConnectorException error) {
            // ConnectorExceptions that Ia matches against [0x00000000] are swallowed without
            // logging; all others are logged and rethrown.
            if (!AttributeMatcher.Ia(AttributeMatcher.GetMessage(error), "[0x00000000]", true)) {
                ActionHelper.D(context, batchClient, error);
                throw;
            }
        }
        ActionHelper.y(context, batchClient);
        return;
    }
    
    public string GetOperationSuffix() {
        return "";
    }

    public void BuildBatchItemResponse(ConnectionContext context) {
        JsonNodeBuilder row = context.GetOutput();
        context.SetOutput("id", context.GetOutput().jlu("ows_id"));
        // Itemcount mode: success is judged per row by whether errortext is empty, and a non-empty
        // text becomes ErrorMessage.
        if (itemCount > -1) {
            if (AttributeMatcher.IsNullOrEmpty(row.jlu("errortext"))) {
                context.SetOutput("Success", "true");
            } else {
                context.SetOutput("Success", "false");
                context.SetOutput("ErrorMessage", row.jlu("errortext"));
            }
        } else {
            context.SetOutput("title", row.jlu("ows_title"));
            context.SetOutput("@affectedrows", "1");
            context.SetOutput("Success", "true");
        }
        context.PushRecord();
    }

    void ICommand.Execute(ConnectionContext context) {
        ExecuteBatchItemOperation(context);
    }

    public string zl() {
        return GetOperationSuffix();
    }

    void ResultReceiver.jjP(ConnectionContext context) {
        BuildBatchItemResponse(context);
    }
}
}
