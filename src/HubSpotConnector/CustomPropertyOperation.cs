/*
 * Creates, updates or deletes one custom property on a CRM object through a single HTTP request.
 * Execute sets three flags from the operation name, copies the input parameters into a flat JSON
 * payload with AddValue, and builds a URL from the object name and, for update and delete, the
 * property name. The same flags decide how HandleResponse turns the reply into the written result
 * row.
 */
using System;
using System.Linq;

namespace HubSpotConnector
{
    internal class CustomPropertyOperation : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        /// <summary>
        /// At most one is true; when none matches, the request goes out as DELETE.
        /// </summary>
        bool isDelete;
        bool isUpdate;
        bool isCreate;

        /// <summary>
        /// Prepare the request for creating, editing or deleting Custom Properties.
        /// </summary>
        /// <param name="d">Settings containing the configuration for this request.</param>
        public void Execute(IConnectionSettings d)
        {
            isDelete = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "DeleteCustomProperty");
            isUpdate = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "UpdateCustomProperty");
            isCreate = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "CreateCustomProperty");

            LoadSettings(d);

            PayloadBuilder f = new PayloadBuilder();

            // The object name is required for every operation here because it is part of every URL
            // built below.
            string r = ConnectorBase.RequireObjectName(d);
            string w = "";
            if (isUpdate || isDelete)
            {
                // For update and delete the property is named in the URL, so PropertyName is put
                // into the body only on create.
                w = ConnectorBase.RequirePropertyName(d, r);
            }
            else
            {
                AddValue("/name", "PropertyName", f, isCreate, true);
            }

            // Create also requires label, group, type and field type; the fifth argument
            // lower-cases values such as PropertyHidden, turning "True" into "true".
            AddValue("/label", "PropertyLabel", f, isCreate);
            AddValue("/groupName", "PropertyGroupName", f, isCreate);
            AddOptionalValue("/description", "PropertyDescription", f);
            // Options share one index per value: the second PropertyOptionsLabel value goes to
            // /json/options[1]/label, paired with the second PropertyOptionsValue.
            AddOptionalValue("/options[{0}]/label", "PropertyOptionsLabel", f);
            AddOptionalValue("/options[{0}]/value", "PropertyOptionsValue", f);
            AddOptionalValue("/options[{0}]/description", "PropertyOptionsDescription", f);
            AddOptionalValue("/options[{0}]/displayOrder", "PropertyOptionsDisplayOrder", f);
            AddValue("/options[{0}]/hidden", "PropertyOptionsHidden", f, false, true);
            AddOptionalValue("/displayOrder", "PropertyDisplayOrder", f);
            AddValue("/hasUniqueValue", "PropertyHasUniqueValue", f, false, true);
            AddValue("/hidden", "PropertyHidden", f, false, true);
            AddValue("/type", "PropertyType", f, isCreate);
            AddValue("/fieldType", "PropertyFieldType", f, isCreate);
            AddValue("/formField", "FormField", f, false, true);
            string str = "";

            if (isCreate)
                str = "POST";
            else if (isUpdate)
                str = "PATCH";
            else
                str = "DELETE";

            string postData = f.ToString();
            // An update with nothing to change writes a Success false row without calling the API.
            if (isUpdate && StringUtil.IsNullOrEmpty(postData))
            {
                d.SetColumnValue("Success", "false");
                d.WriteRow();
            }
            else
            {
                Parameters.SetValue("requesttype", str);
                Parameters.SetValue("repeatelement", "/json/total");
                // For object "contacts" and property "color" this gives the base URL plus
                // /properties/contacts/color; a create ends at /properties/contacts.
                Parameters.SetValue("url", HubSpotApiHelpers.GetBaseUrl(false) + "/properties/" + r + (StringUtil.IsNullOrEmpty(w) ? "" : "/" + w));

                if (isUpdate || isCreate)
                {
                    Parameters.SetValue("postdata", postData);
                    Parameters.SetValue("repeatelement", "/json");
                }
                try
                {
                    d.ExecuteRequest(new RequestExecutor(), Parameters, this);
                }
                catch (ConnectorException e)
                {
                    // The message checks come before the type check, so a NotFoundException whose
                    // text matches either message is swallowed without writing a row.
                    if (StringUtil.Contains(e.v(), "Unable to infer object type from:", true) || StringUtil.Contains(e.v(), "Couldn't find a Property with the given name", true))
                    {
                        // The object type could not be inferred or the property was not found; the error is ignored.
                    }
                    else if (e is NotFoundException)
                    {
                        d.SetColumnValue("Success", "false");
                        d.WriteRow();
                    }
                    else

                    {
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Values are not split on commas here; each trimmed, non-empty value is written once at
        /// its index aq. A required parameter with no values throws.
        /// </summary>
        private void AddValue(string d, string f, PayloadBuilder r, bool w, bool y = false)
        {
            if (w && Parameters.GetValueCount(f) < 1)
            {
                throw new ConnectorException("500",
                    "At least ObjectFullyQualifiedName or TableName, PropertyName, PropertyLabel, PropertyGroupName, PropertyType and PropertyFieldType are required when creating a Custom Property.");
            }

            for (int aq = 0; aq < Parameters.GetValueCount(f); aq++)
            {
                ConnectorBase.TrimValue(f, Parameters, aq);
                if (!StringUtil.IsNullOrEmpty(Parameters.GetIndexedValue(f, aq)))
                {
                    r.k("/json" + StringUtil.Format(d, aq.ToString()), y ? Parameters.GetIndexedValue(f, aq).ToLower() : Parameters.GetIndexedValue(f, aq), ParamSource<ValueKind>.W);
                }
            }
        }

        private void AddOptionalValue(string d, string f, PayloadBuilder r)
        {
            AddValue(d, f, r, false);
        }

        /// <summary>
        /// This method transforms the response from the API to the result expected by the query processor.
        /// </summary>
        /// <param name="d">Object containing the response from the API.</param>
        public void HandleResponse(IResponse d)
        {
            IResponse f = Context.NewRow();
            f.SetMarked(true);
            Context.GetRow().SetMarked(true);
            if (StringUtil.EqualsIgnoreCase(d.GetValue("status"), "error"))
            {
                f.SetValue("Success", "false");
            }
            else
            {
                if (isCreate || isUpdate)
                {
                    f.SetValue("PropertyName", d.GetValue("name"));
                    f.SetValue("PropertyLabel", d.GetValue("label"));
                    // The text of a C# bool, "True" or "False", depending on whether the reply
                    // includes a name.
                    f.SetValue("Success", "" + !StringUtil.IsNullOrEmpty(d.GetValue("name")));
                }
                else
                {
                    // Delete replies supply their own success value.
                    f.SetValue("Success", d.GetValue("success"));
                }
            }
            Context.GetRow().SetNames(f.GetNames());
            Context.GetRow().SetValues(f.GetValues());
            Context.WriteRow();
        }


        /// <summary>
        /// Returns the callback state. This operation uses none.
        /// </summary>
        public string GetCallbackState()
        {
            // Returns null because no state is carried between calls.
            string d = null;

            return d;
        }


    }
}
