using System;

namespace SharePointConnector {
internal class BatchItemOperation : ICommand, IResultHandler {
    
    private int itemCount = -1;
    
    public void ExecuteBatchItemOperation(ActionContext context) {
        BatchServiceClient batchClient = new BatchServiceClient(this);
        String operationName = context.Ru().jlu("operationname");
        bool isMoveOrRename = StringUtil.gh(operationName, "spsMoveAttachmentOrDocument") || StringUtil.gh(operationName, "spsRenameAttachmentOrDocument");
        ActionHelper.D(context, batchClient);
        if (StringUtil.f()) {
            StringUtil.yD(context, (string[]) null);
            batchClient.e("UsePlatformHTTPClient=true");
        }
        ActionHelper.h("list", context);
        if (!isMoveOrRename) {
            ActionHelper.h("itemid", context);
        }
        try {
            batchClient.h(context.zH("list"));
            if (!StringUtil.DT(context.zH("continueonerror"))) {
                batchClient.e("ContinueOnError=" + context.zH("continueonerror"));
            }
        } catch (SoapException soapError) {
            ActionHelper.D(context, batchClient, soapError);
            ActionHelper.T(context, soapError);
        } catch (ConnectorException error) {
            ActionHelper.D(context, batchClient, error);
            throw;
        }
        int nameCount = context.zV("name");
        int valueCount = context.zV("value");
        if (nameCount != valueCount) {
            throw ErrorMessages3.CreateException("SharePoint Exception", "Your parameter names and values must contain the same number of entries.");
        }
        try {
            int i;
            if (!StringUtil.DT(context.zH("itemcount"))) {
                this.itemCount = StringUtil.go(context.zH("itemcount"), -1);
                for (i = 0; i < itemCount; i++) {
                    batchClient.y();
                    batchClient.f(i, context.zV("fieldname"));
                    for (int j = 0; j < batchClient.C(i); j++) {
                        batchClient.o(i, j);
                        String fieldName = context.cd("fieldname", j);
                        batchClient.T(i, fieldName);
                        if (context.RI().jlE("attr_" + fieldName).Length != 0) {
                            fieldName = "attr_" + fieldName;
                        }
                        String fieldValue = context.cd(fieldName, i);
                        fieldValue = !StringUtil.DT(fieldValue) ? StringUtil.Dh(fieldValue) : "";
                        String format = StringUtil.gB(context.cd("format", j), "String");
                        if (!StringUtil.DT(format)) {
                            format = format.ToLower();
                            if (format.Equals("datetime") && !StringUtil.DT(fieldValue)) {
                                fieldValue = ActionHelper.y(fieldValue);
                            } else if (format.Equals("boolean")) {
                                fieldValue = StringUtil.gS(fieldValue, false) ? "1" : "0";
                            }
                        }
                        batchClient.K(i, fieldValue);
                    }
                }
            } else {
                batchClient.y();
                i = batchClient.f() - 1;
                batchClient.f(i, valueCount + 1);
                batchClient.o(i, 0);
                batchClient.T(i, "ID");
                batchClient.K(i, context.zH("itemid"));
                for (int k = 0; k < valueCount; k++) {
                    string value = ActionHelper.o(context.cd("value", k), StringUtil.gB(context.cd("format", k), "String"));
                    batchClient.o(i, k + 1);
                    batchClient.T(i, context.cd("name", k));
                    batchClient.K(i, value);
                }
            }
            batchClient.SetFallbackSink(this);
            if (isMoveOrRename) {
                batchClient.e();
                batchClient.HandleFault(new ConnectorException("500", "SuccessWithError"));
            } else {
                batchClient.J();
            }
        } catch (SoapException soapError) {
            ActionHelper.D(context, batchClient, soapError);
            if (StringUtil.DT(context.zH("itemcount")) || soapError.GetErrorCode() != 909) {
                ActionHelper.T(context, soapError);
            }
        } catch (ConnectorException error) {
            if (!StringUtil.Ia(StringUtil.fy(error), "[0x00000000]", true)) {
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

    public void BuildBatchItemResponse(ActionContext context) {
        ConnectionSettings row = context.Ru();
        context.cO("id", context.Ru().jlu("ows_id"));
        if (itemCount > -1) {
            if (StringUtil.DT(row.jlu("errortext"))) {
                context.cO("Success", "true");
            } else {
                context.cO("Success", "false");
                context.cO("ErrorMessage", row.jlu("errortext"));
            }
        } else {
            context.cO("title", row.jlu("ows_title"));
            context.cO("@affectedrows", "1");
            context.cO("Success", "true");
        }
        context.RF();
    }

    void ICommand.jlg(ActionContext context) {
        ExecuteBatchItemOperation(context);
    }

    string ICommand.zl() {
        return GetOperationSuffix();
    }

    void IResultHandler.jjP(ActionContext context) {
        BuildBatchItemResponse(context);
    }
}
}
