/*
 * Turns create, update and delete requests for custom object schemas into one HTTP call each.
 * Execute reads the operation name into three flags, which then decide the HTTP method, the URL
 * built by BuildUrl and the result fields set by HandleResponse. AddValue copies each named input
 * parameter into a JSON payload under a path template, and the payload text becomes the request
 * body for create and update. ExecuteRequest is given this object, and HandleResponse reads the
 * same flags when turning the reply into the written row, so Execute must set them first.
 */
using System;
using System.Linq;

namespace HubSpotConnector
{
    internal class CustomObjectOperation : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        /// <summary>
        /// Set from the operation name in Execute; at most one is true, and when none is, the
        /// operation is handled as a delete.
        /// </summary>
        bool isDelete;
        bool isUpdate;
        bool isCreate;

        /// <summary>
        /// Prepare the request for creating, editing or deleting Custom Objects.
        /// </summary>
        /// <param name="d">Settings containing the configuration for this request.</param>
        public void Execute(IConnectionSettings d)
        {
            isDelete = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "DeleteCustomObject");
            isUpdate = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "UpdateCustomObject");
            isCreate = StringUtil.EqualsIgnoreCase(d.GetProperty("operationName"), "CreateCustomObject");

            // Must run before any Parameters lookups below, since AddValue and the request settings read
            // from Parameters.
            LoadSettings(d);

            // Stays empty for a create, whose URL carries no object name; update and delete need
            // the name of an existing object.
            string f = "";
            if (isUpdate || isDelete)
            {
                f = ConnectorBase.RequireObjectName(d);
            }
            PayloadBuilder r = new PayloadBuilder();

            // The fourth argument makes the parameter required when creating; the fifth
            // lower-cases each value, so an input of "True" for Restorable is sent as "true".
            AddValue("/name", "ObjectName", r, isCreate);
            AddValue("/labels/singular", "ObjectLabelSingular", r, isCreate);
            AddValue("/labels/plural", "ObjectLabelPlural", r, isCreate);
            AddValue("/primaryDisplayProperty", "PrimaryDisplayProperty", r, isCreate, true);
            // {0} takes the index of each value of a multi-valued parameter, so the second
            // PropertyName value lands at /json/properties[1]/name and lines up with the second
            // PropertyLabel value.
            AddValue("/properties[{0}]/name", "PropertyName", r, isCreate, true);
            AddValue("/properties[{0}]/label", "PropertyLabel", r, isCreate);
            AddOptionalValue("/properties[{0}]/groupName", "PropertyGroupName", r);
            AddOptionalValue("/properties[{0}]/description", "PropertyDescription", r);
            // Option paths carry a second index and each value is split on commas, so a first
            // PropertyOptionsLabel value of "Red, Blue" becomes properties[0]/options[0]/label
            // "Red" and properties[0]/options[1]/label "Blue".
            AddOptionalValue("/properties[{0}]/options[{1}]/label", "PropertyOptionsLabel", r);
            AddOptionalValue("/properties[{0}]/options[{1}]/value", "PropertyOptionsValue", r);
            AddOptionalValue("/properties[{0}]/options[{1}]/description", "PropertyOptionsDescription", r);
            AddOptionalValue("/properties[{0}]/options[{1}]/displayOrder", "PropertyOptionsDisplayOrder", r);
            AddValue("/properties[{0}]/options[{1}]/hidden", "PropertyOptionsHidden", r, false, true);
            AddOptionalValue("/properties[{0}]/displayOrder", "PropertyDisplayOrder", r);
            AddValue("/properties[{0}]/hasUniqueValue", "PropertyHasUniqueValue", r, false, true);
            AddValue("/properties[{0}]/hidden", "PropertyHidden", r, false, true);
            AddOptionalValue("/properties[{0}]/type", "PropertyType", r);
            AddOptionalValue("/properties[{0}]/fieldType", "PropertyFieldType", r);
            AddValue("/requiredProperties[{0}]", "RequiredProperty", r, false, true);
            AddValue("/searchableProperties[{0}]", "SearchableProperty", r, false, true);
            AddValue("/secondaryDisplayProperties[{0}]", "SecondaryDisplayProperty", r, false, true);
            AddOptionalValue("/associatedObjects[{0}]", "AssociatedObject", r);
            AddValue("/restorable", "Restorable", r, false, true);

            string str = "";

            // Any operation that is neither create nor update is sent as DELETE.
            if (isCreate)
                str = "POST";
            else if (isUpdate)
                str = "PATCH";
            else
                str = "DELETE";

            string postData = r.ToString();
            // An update with no fields to change is not sent; a row with Success false is written
            // instead.
            if (isUpdate && StringUtil.IsNullOrEmpty(postData))
            {
                d.SetColumnValue("Success", "false");
                d.WriteRow();
            }
            else
            {
                Parameters.SetValue("requesttype", str);
                // Delete keeps /json/total as the repeat element; create and update switch it to
                // /json below, along with setting the body.
                Parameters.SetValue("repeatelement", "/json/total");
                Parameters.SetValue("url", BuildUrl(f));

                if (isUpdate || isCreate)
                {
                    Parameters.SetValue("postdata", postData);
                    Parameters.SetValue("repeatelement", "/json");
                }

                try
                {
                    // Passing this object lets HandleResponse build the result row from the reply.
                    d.ExecuteRequest(new RequestExecutor(), Parameters, this);
                }
                catch (ConnectorException e)
                {
                    // A not-found error yields a Success false row, the object-type message is
                    // swallowed with no row written, and every other connector error is rethrown.
                    if (e is NotFoundException)
                    {
                        d.SetColumnValue("Success", "false");
                        d.WriteRow();
                    }
                    else if (StringUtil.Contains(e.v(), "Unable to infer object type from:", true))
                    {
                        // The object type could not be inferred; the error is ignored.
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }


        /// <summary>
        /// d is the path template, f the parameter name, w whether it is required on create and y
        /// whether values are lower-cased. A required parameter with no values at all throws before
        /// anything is added.
        /// </summary>
        private void AddValue(string d, string f, PayloadBuilder r, bool w, bool y = false)
        {
            if (w && Parameters.GetValueCount(f) < 1)
            {
                throw new ConnectorException("500", "At least ObjectName, ObjectLabelSingular, ObjectLabelPlural, PropertyName, PropertyLabel and PrimaryDisplayProperty are required when creating a Custom Object.");
            }

            // Each indexed value is trimmed in place and empty ones are skipped, but the loop
            // index still fills {0}, so a blank first value leaves properties[0] unset and the
            // next value goes to properties[1].
            for (int aq = 0; aq < Parameters.GetValueCount(f); aq++)
            {
                ConnectorBase.TrimValue(f, Parameters, aq);
                if (StringUtil.IsNullOrEmpty(Parameters.GetIndexedValue(f, aq)))
                {
                    continue;
                }

                if (StringUtil.Contains(d, "[{1}]", true))
                {
                    // ar counts every comma-separated piece, including empty ones, so "A,,B"
                    // writes options[0] and options[2] and skips the empty middle piece.
                    for (int ar = 0; ar < StringUtil.Split(Parameters.GetIndexedValue(f, aq), ",").Length; ar++)
                    {
                        string @as = StringUtil.Split(Parameters.GetIndexedValue(f, aq), ",")[ar];
                        string ax = StringUtil.Trim(@as);

                        if (!StringUtil.IsNullOrEmpty(ax))
                        {
                            r.k("/json" + StringUtil.Format(d, new string[] { aq.ToString(), ar.ToString() }), y ? ax.ToLower() : ax, ParamSource<ValueKind>.W);
                        }
                    }
                }
                else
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
            // A fresh row gathers the result fields; its names and values are then copied onto the
            // current context row, which is the row that gets written.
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
                    f.SetValue("ObjectName", d.GetValue("name"));
                    f.SetValue("ObjectLabel", d.GetValue("labels.plural"));
                    // Success is the text of a C# bool, "True" or "False", chosen by whether the
                    // reply has a name; a reply with name "car" gives "True".
                    f.SetValue("Success", "" + !StringUtil.IsNullOrEmpty(d.GetValue("name")));
                }
                else
                {
                    // Delete replies pass their own success field through unchanged.
                    f.SetValue("Success", d.GetValue("success"));
                }
            }
            Context.GetRow().SetNames(f.GetNames());
            Context.GetRow().SetValues(f.GetValues());
            Context.WriteRow();
        }

        /// <summary>
        /// Generates the URL to be used for the request for creating, editing or deleting Custom Objects.
        /// </summary>
        /// <param name="d">Identifier of the Custom Object to make the operation on.</param>
        /// <returns>URL to be used for the request for creating, editing or deleting Custom Objects</returns>
        private string BuildUrl(string d)
        {
            UrlBuilder f = new UrlBuilder();

            f.Append(HubSpotApiHelpers.GetBaseUrl(true));

            // Create posts to the schemas collection; update and delete both append the object
            // name, for example /crm-object-schemas/v3/schemas/car.
            if (isCreate)
                f.Append("/crm-object-schemas/v3/schemas");
            else if (isUpdate)
                f.Append("/crm-object-schemas/v3/schemas/" + d);
            else
                f.Append("/crm-object-schemas/v3/schemas/" + d);

            string r = f.ToString();
            return r;
        }

        /// <summary>
        /// Returns the callback state. This operation uses none.
        /// </summary>
        public string GetCallbackState()
        {
            // No callback state is kept between calls, so null is returned.
            string d = null;

            return d;
        }
    }
}
