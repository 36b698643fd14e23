using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace SharePointActions
{
    /// <summary>
    /// Lists.asmx client for lists: create, change a list property, delete, and add, change or
    /// delete fields in one UpdateList call. Field errors SharePoint reports per field are kept
    /// for ThrowOnErrors.
    /// </summary>
    internal class SPListsClient : SPClient
    {
        /// <summary>
        /// The index in this array is the operation code: 0 add, 1 change, 2 delete.
        /// </summary>
        private static readonly string[] FieldSections = { "newFields", "updateFields", "deleteFields" };
        private readonly List<Dictionary<string, string>> fields = new List<Dictionary<string, string>>();
        private readonly List<int> operations = new List<int>();
        private readonly List<string> fieldErrors = new List<string>();

        public SPListsClient(object callback) : base(callback)
        {
        }

        public void CreateList(string list, string description, int template)
        {
            // The rows are the List element's attributes and children.
            ReadRows(CallSoap("Lists.asmx", ListsNamespace, "AddList", Element("listName", list) + Element("description", description)
                + Element("templateID", template.ToString())), "soap:Envelope/soap:Body/AddListResponse/AddListResult/List/");
        }

        public void UpdateList(string list, string property, string value)
        {
            // property becomes the attribute name exactly as given; only the value is escaped.
            CallSoap("Lists.asmx", ListsNamespace, "UpdateList", Element("listName", list)
                + "<listProperties><List " + property + "=\"" + Escape(value) + "\" /></listProperties>");
        }

        public void DeleteList(string list)
        {
            CallSoap("Lists.asmx", ListsNamespace, "DeleteList", Element("listName", list));
        }

        public void AddField()
        {
            fields.Add(new Dictionary<string, string>());
            // A new field starts with operation 0 (add).
            operations.Add(0);
        }

        public int GetFieldCount()
        {
            return fields.Count;
        }

        public void SetFieldName(int field, string name)
        {
            // field must be below GetFieldCount. These setters never extend the list, so an index
            // outside it throws.
            fields[field]["Name"] = name;
        }

        public void SetFieldDisplayName(int field, string name)
        {
            fields[field]["DisplayName"] = name;
        }

        public void SetFieldDefaultValue(int field, string value)
        {
            fields[field]["Default"] = value;
        }

        public void SetFieldType(int field, string type)
        {
            fields[field]["Type"] = type;
        }

        public void SetFieldMaxLength(int field, int length)
        {
            fields[field]["MaxLength"] = length.ToString();
        }

        public void SetFieldPrimaryKey(int field, bool primaryKey)
        {
            fields[field]["PrimaryKey"] = primaryKey ? "TRUE" : "FALSE";
        }

        public void SetFieldReadOnly(int field, bool readOnly)
        {
            fields[field]["ReadOnly"] = readOnly ? "TRUE" : "FALSE";
        }

        public void SetFieldRequired(int field, bool required)
        {
            fields[field]["Required"] = required ? "TRUE" : "FALSE";
        }

        /// <summary>
        /// 0 adds the field, 1 changes it, 2 deletes it.
        /// </summary>
        public void SetFieldOperation(int field, int operation)
        {
            operations[field] = operation;
        }

        /// <summary>
        /// Sends all fields in one UpdateList; each field's result (ErrorCode, ErrorText) is a row.
        /// </summary>
        public void UpdateListFields(string list)
        {
            StringBuilder body = new StringBuilder(Element("listName", list));
            // All three sections are always sent, even when empty. A field whose operation is
            // outside 0 to 2 is never sent.
            for (int operation = 0; operation < FieldSections.Length; operation++)
            {
                body.Append("<").Append(FieldSections[operation]).Append("><Fields>");
                for (int field = 0; field < fields.Count; field++)
                {
                    if (operations[field] != operation)
                    {
                        continue;
                    }
                    // The Method ID is the field's index plus one, so field 0 is sent as ID 1.
                    body.Append("<Method ID=\"").Append(field + 1).Append("\"><Field");
                    foreach (KeyValuePair<string, string> attribute in fields[field])
                    {
                        // Default is written as a child element rather than an attribute.
                        if (attribute.Key != "Default")
                        {
                            body.Append(" ").Append(attribute.Key).Append("=\"").Append(Escape(attribute.Value)).Append("\"");
                        }
                    }
                    body.Append(">");
                    if (fields[field].ContainsKey("Default"))
                    {
                        body.Append(Element("Default", fields[field]["Default"]));
                    }
                    body.Append("</Field></Method>");
                }
                body.Append("</Fields></").Append(FieldSections[operation]).Append(">");
            }
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "UpdateList", body.ToString());
            // The old errors are cleared only once the call has succeeded; a failed call leaves
            // the previous ones.
            fieldErrors.Clear();
            // "*" stands for whichever of the three section elements holds each Method.
            ReadRows(doc, "soap:Envelope/soap:Body/UpdateListResponse/UpdateListResult/Results/*/Method/");
            for (int row = 0; row < Results.GetRowCount(); row++)
            {
                string code = Results.GetRow(row).GetValue("errorcode");
                // "0x00000000" means success, and a row without an error code counts as no error.
                if (!Utils.IsNullOrEmpty(code) && code != "0x00000000")
                {
                    fieldErrors.Add(Results.GetRow(row).GetValue("errortext") + " [" + code + "]");
                }
            }
        }

        /// <summary>
        /// Throws the given error when the last UpdateListFields left a field with an error.
        /// </summary>
        public void ThrowOnErrors(Exception error)
        {
            if (fieldErrors.Count > 0)
            {
                throw error;
            }
        }
    }
}
