/*
 * Uploads a file to a SharePoint library through SharePointDocumentClient, then reads the uploaded
 * item's properties into the output record. The target is resolved from siteurl, library and name.
 * The content comes from an upload stream object, from filecontent text, or from the file path.
 * After the upload, a second lookup in the list fetches the item's properties.
 */
using System;
using System.IO;

namespace SharePointConnector {
internal class UploadFileOperation : ICommand {
    
    public void ExecuteFileUpload(ConnectionContext context) {
        SharePointDocumentClient documentClient = new SharePointDocumentClient(this);
        ActionHelper.D(context, documentClient);
        if (AttributeMatcher.f()) {
            AttributeMatcher.yD(context, (string[]) null);
			((SharePointOnlineConnection) documentClient).GetOptionValue("UsePlatformHTTPClient=true");
        }
        ActionHelper.h("library", context);
        String file = context.zH("file");
        String fileContent = context.zH("filecontent");
        object uploadStream = context.zR("FileUploadStream");
        StringTriple target = ActionHelper.y(context.zH("siteurl"), context.zH("library"), context.zH("name"));
        // When the resolved target has no value, the name is taken from the file provider for the
        // file input; an IOException there becomes a ProviderException.
        if (AttributeMatcher.DT(target.Value)) {
            IFileProvider fileProvider = AttributeMatcher.fR(context);
            try {
                target.Value = fileProvider.jlW(file);
            } catch (System.IO.IOException ioError) {
                throw new ProviderException(ioError);
            }
        }
        try {
            documentClient.SetSoapAction(target.Name);
            documentClient.GetOptionValue(target.Key);
            // Content source priority: a FileUploadStream of type ByteSource2 first, then
            // non-empty filecontent converted by AttributeMatcher.yl, and only then the file input
            // passed to SetUserName.
            if (uploadStream is ByteSource2) {
                documentClient.SetRequestStream(uploadStream as ByteSource2);
            } else if (!AttributeMatcher.DT(fileContent)) {
                ByteSource2 contentStream = new UploadStream(AttributeMatcher.yl(fileContent));
                documentClient.SetRequestStream(contentStream);
            } else {
                documentClient.SetUserName(file);
            }
            documentClient.SetAttachmentsEnabled(true);
            documentClient.SetDomain(target.Value);
            ActionHelper.y(context, documentClient);
            try {
                // The list lookup uses the name input, or the resolved target value when name is
                // empty.
                StringTriple listTarget = ActionHelper.y(context.zH("siteurl"), context.zH("list"), AttributeMatcher.DT(context.zH("name")) ? target.Value : context.zH("name"));
                documentClient.GetOptionValue(listTarget.Key);
                documentClient.ClearPaths();
                LookupTable<string, string> properties = documentClient.GetDocumentByLinkFilename(listTarget.Value);
                // The current output row is cleared, then each property is written as its own
                // output field.
                context.Ru().Rc().Clear();
                context.Ru().jlF("*");
                IDataValueProvider keys = properties.f();
                while (keys.HasValue()) {
                    string key = (string)keys.GetValue();
                    context.cO(key, properties.D(key));
                }
            } catch (System.Exception readError) {
                // A failure while reading properties is only logged, and the upload still reports
                // Success true.
                ActionHelper.D(context, documentClient, readError);
            }
            ActionHelper.y(context, documentClient);
            context.cO("Success", "true");
            context.RF();
        } catch (System.Exception error) {
            ActionHelper.D(context, documentClient, error);
            ActionHelper.T(context, error);
        }
    }

    public string GetOperationSuffix() {
        return "";
    }

    void ICommand.jlg(ConnectionContext context) {
        ExecuteFileUpload(context);
    }

    string ICommand.zl() {
        return GetOperationSuffix();
    }
}
}
