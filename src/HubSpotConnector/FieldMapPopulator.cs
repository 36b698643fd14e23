using EvdeFen.Sql;
using System;

namespace HubSpotConnector
{
    internal class FieldMapPopulator : FieldMapBase
    {
        /// <summary>
        /// Names the key column each lookup table requires, keyed by table name.
        /// </summary>
        public override void Populate()
        {
            this.s.L("emailsubscriptions", new String[] { "Email" });
            this.s.L("contactsinlist", new String[] { "ListId" });
            this.s.L("formfields", new String[] { "FormGuid" });
            this.s.L("formsubmissions", new String[] { "FormGuid" });
            this.s.L("crmassociations", new String[] { "FromObjectId" });
        }
    }
}
