using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace SharePointActions
{
    /// <summary>
    /// Lists.asmx client for list items: items are built field by field and sent as one
    /// UpdateListItems batch (new items, updates, or moderation when "Moderate" is set), and
    /// attachments are added to an item. Settings: ContinueOnError, Subfolder, Moderate,
    /// ReturnItems, HttpCookies. Field values go into the batch as they are given, so callers
    /// pass them XML-encoded (SPHelper.FormatValue does).
    /// </summary>
    internal class SPSoapClient : SPClient
    {
        private readonly List<List<string[]>> items = new List<List<string[]>>();
        private readonly List<int> selected = new List<int>();
        private string list = "";
        private IInputStream inputStream;

        public SPSoapClient(object callback) : base(callback)
        {
        }

        public void SetList(string list)
        {
            this.list = list ?? "";
        }

        public void SetInputStream(IInputStream stream)
        {
            inputStream = stream;
        }

        public void AddItem()
        {
            items.Add(new List<string[]>());
            selected.Add(0);
        }

        public int GetItemCount()
        {
            return items.Count;
        }

        public void SetFieldCount(int item, int count)
        {
            List<string[]> fields = items[item];
            while (fields.Count < count)
            {
                fields.Add(new string[] { "", "" });
            }
            fields.RemoveRange(count, fields.Count - count);
        }

        public int GetFieldCount(int item)
        {
            return items[item].Count;
        }

        public void SelectField(int item, int field)
        {
            selected[item] = field;
        }

        public void SetFieldName(int item, string name)
        {
            items[item][selected[item]][0] = name ?? "";
        }

        public void SetFieldValue(int item, string value)
        {
            items[item][selected[item]][1] = value ?? "";
        }

        public void AddListItems()
        {
            SendItems("New");
        }

        public void UpdateListItems()
        {
            SendItems(IsSet("Moderate") ? "Moderate" : "Update");
        }

        /// <summary>
        /// Sends the file (or the input stream when one is set) as an attachment of the item; the
        /// response's AddAttachmentResult is the attachment's path.
        /// </summary>
        public void AddAttachment(string itemId, string file)
        {
            if (Utils.IsNullOrEmpty(file))
            {
                throw new EvdeFenSharePointException(908, "The file name you provided is invalid.");
            }
            byte[] content;
            if (inputStream != null)
            {
                MemoryStream buffer = new MemoryStream();
                byte[] chunk = new byte[8192];
                int read;
                while ((read = inputStream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                }
                content = buffer.ToArray();
            }
            else
            {
                content = File.ReadAllBytes(file);
            }
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "AddAttachment", Element("listName", list) + Element("listItemID", itemId)
                + Element("fileName", Path.GetFileName(file)) + Element("attachment", Convert.ToBase64String(content)));
            ReadRows(doc, "soap:Envelope/soap:Body/AddAttachmentResponse/");
        }

        /// <summary>
        /// One batch of the items with the given command. Each item's result is a row; an item
        /// SharePoint refused raises error 909 after all rows are written.
        /// </summary>
        private void SendItems(string command)
        {
            StringBuilder batch = new StringBuilder();
            batch.Append("<Batch OnError=\"").Append(IsSet("ContinueOnError") ? "Continue" : "Return").Append("\"");
            if (!Utils.IsNullOrEmpty(Config("Subfolder")))
            {
                batch.Append(" RootFolder=\"").Append(Escape(Config("Subfolder"))).Append("\"");
            }
            batch.Append(">");
            for (int item = 0; item < items.Count; item++)
            {
                batch.Append("<Method ID=\"").Append(item + 1).Append("\" Cmd=\"").Append(command).Append("\">");
                foreach (string[] field in items[item])
                {
                    batch.Append("<Field Name=\"").Append(Escape(field[0])).Append("\">").Append(field[1]).Append("</Field>");
                }
                batch.Append("</Method>");
            }
            batch.Append("</Batch>");
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "UpdateListItems", Element("listName", list) + "<updates>" + batch + "</updates>");
            ReadRows(doc, "soap:Envelope/soap:Body/UpdateListItemsResponse/UpdateListItemsResult/Results/Result/");
            for (int row = 0; row < Results.GetRowCount(); row++)
            {
                IDataTable result = Results.GetRow(row);
                string code = result.GetValue("errorcode");
                if (callback is IListItemEvents)
                {
                    ((IListItemEvents)callback).OnItem(row, code, result.GetValue("errortext"), result.GetValue("ows_id"));
                }
                if (!Utils.IsNullOrEmpty(code) && code != "0x00000000")
                {
                    throw new EvdeFenSharePointException(909, Utils.DefaultIfNull(result.GetValue("errortext"), "The item was not saved.") + " [" + code + "]");
                }
            }
        }
    }
}
