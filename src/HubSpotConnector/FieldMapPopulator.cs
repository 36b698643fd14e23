/*
 * Fills the inherited s with five entries, each pairing a table name with a one-element array
 * holding a single column name; two tables share "FormGuid".
 */
using EvdeFen.Sql;
using System;

namespace HubSpotConnector
{
    internal class FieldMapPopulator : FieldMapBase
    {
        public override void Populate()
        {
            this.s.Put("emailsubscriptions", new String[] { "Email" });
            this.s.Put("contactsinlist", new String[] { "ListId" });
            this.s.Put("formfields", new String[] { "FormGuid" });
            this.s.Put("formsubmissions", new String[] { "FormGuid" });
            this.s.Put("crmassociations", new String[] { "FromObjectId" });
        }
    }
}
